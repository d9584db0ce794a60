/// <summary>
/// What the loading screen reports back to its presenter.
/// </summary>
public interface ILoadScreenPresenter
{
    void OnButtonClicked();
}
