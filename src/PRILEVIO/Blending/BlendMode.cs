namespace PRILEVIO.Blending
{
    /// <summary>
    /// How a colour overlay is combined with what lies below it.
    /// </summary>
    public enum BlendMode
    {
        Normal,
        Multiply,
        Screen,
        Overlay
    }
}
