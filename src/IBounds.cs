/// <summary>
/// An axis-aligned box on the battle ground: Left and Right along x, Front and Back along z
/// (Front is the smaller z).
/// </summary>
public interface IBounds
{
    float Left { get; }
    float Right { get; }
    float Front { get; }
    float Back { get; }
}
