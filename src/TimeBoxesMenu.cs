/// <summary>
/// Window with the time boxes. Showing it counts as viewing them: TimeBoxes clears its "new"
/// state and runs the first-show tutorial step.
/// </summary>
public class TimeBoxesMenu : WindowMenu
{
    public void Init()
    {
        TimeBoxes.Instance.TimeBoxesMenuShowed();
    }
}
