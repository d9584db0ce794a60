// Stand-in for the Unity engine (UnityEngine.TouchScreenKeyboard): there is no on-screen keyboard here; an opened
// keyboard holds its text and stays active until closed (active = false), which ends it as Done. The host types
// into the open one (Opened) as a player does on the device's keyboard.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5,
        NamePhonePad = 6, EmailAddress = 7, NintendoNetworkAccount = 8, Social = 9, Search = 10, DecimalPad = 11
    }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

        Status m_Status = Status.Visible;

        TouchScreenKeyboard(string text, TouchScreenKeyboardType type)
        {
            this.text = text ?? "";
            this.type = type;
        }

        /// <summary>
        /// Fixed at false on every platform, whereas Unity reports true where an on-screen keyboard
        /// exists.
        /// </summary>
        public static bool isSupported { get { return false; } }
        public static bool hideInput { get; set; }
        public static bool visible { get; private set; }
        public static Rect area { get { return new Rect(0f, 0f, 0f, 0f); } }

        public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default, true, false, false, false, ""); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return Open(text, keyboardType, true, false, false, false, ""); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection) { return Open(text, keyboardType, autocorrection, false, false, false, ""); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline) { return Open(text, keyboardType, autocorrection, multiline, false, false, ""); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) { return Open(text, keyboardType, autocorrection, multiline, secure, false, ""); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert) { return Open(text, keyboardType, autocorrection, multiline, secure, alert, ""); }
        /// <summary>
        /// Only text and keyboardType are kept; autocorrection, multiline, secure, alert and
        /// textPlaceholder are ignored, whereas Unity hands them to the device keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            visible = true;
            return s_Opened = new TouchScreenKeyboard(text, keyboardType);
        }

        static TouchScreenKeyboard s_Opened;

        /// The keyboard last opened while it is still active, else null.
        public static TouchScreenKeyboard Opened { get { return s_Opened != null && s_Opened.active ? s_Opened : null; } }

        public string text { get; set; }
        public TouchScreenKeyboardType type { get; private set; }
        public int characterLimit { get; set; }
        public bool canGetSelection { get { return false; } }
        public bool canSetSelection { get { return false; } }

        public bool active
        {
            get { return m_Status == Status.Visible; }
            set
            {
                if (value) { m_Status = Status.Visible; visible = true; }
                else if (m_Status == Status.Visible) { m_Status = Status.Done; visible = false; }
            }
        }

        public Status status { get { return m_Status; } }
        public bool done { get { return m_Status == Status.Done; } }
        public bool wasCanceled { get { return m_Status == Status.Canceled; } }
    }
}
