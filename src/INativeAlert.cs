/// <summary>
/// A platform's modal alert with one or two buttons.
/// </summary>
public interface INativeAlert
{
    /// <summary>
    /// A null or empty negativeButtonText shows only the positive button.
    /// </summary>
    void ShowAlert(string message, string positiveButtonText, string negativeButtonText,
        NativeAlertCallbackButtonClicked onButtonClicked, bool highlightNegativeButton);
}
