/// <summary>
/// Gives Facebook components empty Init, OnLogin and OnLogout hooks, which FacebookManager calls.
/// </summary>
public abstract class FbComponent
{
    protected FbComponent()
    {
    }

    public virtual void Init()
    {
    }

    public virtual void OnLogin()
    {
    }

    public virtual void OnLogout()
    {
    }
}
