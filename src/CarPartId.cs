/// <summary>
/// Bus parts, saved by name. The value says the category (CarPartsManager.GetCategory: below 100
/// Pipe, then Window, Step, below 600 TopPipe, below 700 BusWheels), and each category's parts are
/// followed by its ...End marker, which CarPartsPacker uses to split categories. Every part that
/// is not None or a marker needs a "carpart_&lt;name&gt;" entry in the config.
/// </summary>
public enum CarPartId
{
    None = 0,
    /// <summary>
    /// Other names of None: no part / a part name that did not parse.
    /// </summary>
    none = None,
    NOT_FOUND = None,

    Pipe1 = 1,
    PipeEnd = 99,

    Window1 = 100,
    Window2 = 101,
    WindowEnd = 199,

    Step1 = 200,
    StepEnd = 299,

    TopPipe1 = 300,
    TopPipeEnd = 599,

    BusWheels1 = 600,
    BusWheelsEnd = 699
}
