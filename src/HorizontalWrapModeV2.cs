/// <summary>
/// How TextV2 wraps lines that are too wide. The first two values match the engine's
/// HorizontalWrapMode, so they can be cast to it.
/// </summary>
public enum HorizontalWrapModeV2
{
    Wrap = 0,
    Overflow = 1,
    /// <summary>Cuts the text to the width and ends it with "...".</summary>
    TruncateAndAddDots = 2
}
