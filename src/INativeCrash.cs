/// <summary>
/// Forces a crash in the platform's native code, to test crash reporting.
/// </summary>
public interface INativeCrash
{
    void Crash();
}
