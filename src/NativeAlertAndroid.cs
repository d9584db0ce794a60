/// <summary>
/// Android AlertDialog: the device shows the alert over the game until a button is pressed, then
/// calls back with the pressed button's index.
/// </summary>
public class NativeAlertAndroid : INativeAlert
{
    public void ShowAlert(string message, string positiveButtonText, string negativeButtonText,
        NativeAlertCallbackButtonClicked onButtonClicked, bool highlightNegativeButton)
    {
        NativeDialog.AlertDialog.Show(message, positiveButtonText, negativeButtonText, index => onButtonClicked(index));
    }
}
