/// <summary>
/// Which part of the map the map viewer emphasises. In overview mode no single tile is singled
/// out: the whole map is shown as it is, which is how the map comes up once its opening animation
/// has finished.
/// </summary>
public class MapHighlighter
{
    public enum Mode
    {
        None,
        Overview
    }

    public Mode CurrentMode { get; private set; }

    public void SwitchToOverviewMode()
    {
        CurrentMode = Mode.Overview;
    }
}
