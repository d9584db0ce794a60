/// <summary>
/// Kinds of bus parts; CarPartsManager.GetCategory gives a part's kind from its CarPartId range.
/// </summary>
public enum CarPartCategory
{
    Pipe = 0,
    Window = 1,
    Step = 2,
    TopPipe = 3,
    BusWheels = 4
}
