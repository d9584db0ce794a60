// Stand-in for the device's native alert dialog (Android's AlertDialog) behind the game's NativeAlertAndroid: the
// dialog stays open, over the game, until its player presses one of its buttons; the press closes it and calls back
// with the button's index (0 the positive one, 1 the negative one). The host shows it and takes the press.
using System;

namespace NativeDialog
{
    public sealed class AlertDialog
    {
        public readonly string Message;
        /// The buttons' texts by index; a button not shown has none.
        public readonly string[] Buttons;
        readonly Action<int> m_OnButtonClicked;

        AlertDialog(string message, string[] buttons, Action<int> onButtonClicked)
        {
            Message = message;
            Buttons = buttons;
            m_OnButtonClicked = onButtonClicked;
        }

        /// The open dialog, or null.
        public static AlertDialog Current { get; private set; }

        /// Opens the dialog with its positive button and, where negativeButtonText is not empty, its negative one.
        public static void Show(string message, string positiveButtonText, string negativeButtonText, Action<int> onButtonClicked)
        {
            Current = new AlertDialog(message, new[] { positiveButtonText, string.IsNullOrEmpty(negativeButtonText) ? null : negativeButtonText }, onButtonClicked);
        }

        /// The press of the button of that index: the dialog closes, then the callback gets the index.
        public void Click(int index)
        {
            if (Current == this) Current = null;
            if (m_OnButtonClicked != null) m_OnButtonClicked(index);
        }
    }
}
