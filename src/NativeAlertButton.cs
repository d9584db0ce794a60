/// <summary>
/// Button of a native alert: the positive one (index 0) or the negative one. Ok and Yes name the
/// positive button too.
/// </summary>
public enum NativeAlertButton
{
    OK = 0,
    Cancel = 1,
    Ok = OK,
    Yes = OK,
}

public delegate void NativeAlertCallback(NativeAlertButton button);

/// <summary>
/// Called by the native dialog with the index of the pressed button, 0 for the positive one.
/// </summary>
public delegate void NativeAlertCallbackButtonClicked(int buttonIndex);
