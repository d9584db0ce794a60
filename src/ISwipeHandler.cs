/// <summary>
/// Something that turns swipes into menu switches; while disabled, swipes are ignored.
/// </summary>
public interface ISwipeHandler
{
    bool IsEnabled { get; set; }
}
