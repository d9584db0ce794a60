// Stand-in for the Unity engine (UnityEngine.Input): one finger (or the left mouse button) whose state the host sets
// between frames with SetPointer; no keyboard, only the device's keys that the host presses with PressKey (the back key).
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        static Vector3 s_Position;
        static bool s_Held, s_Down, s_Up, s_Moved;
        static KeyCode? s_KeyDown;

        /// The host's part: the pointer is at position, pressed or not, from the next frame on. A press or a
        /// release shows in GetMouseButtonDown/Up and the touch's phase for that one frame.
        public static void SetPointer(Vector2 position, bool pressed)
        {
            s_Moved |= (Vector2)s_Position != position;
            if (pressed && !s_Held) s_Down = true;
            if (!pressed && s_Held) s_Up = true;
            s_Held = pressed;
            s_Position = position;
        }

        /// The host's part: the key is pressed and released in the next frame (GetKeyDown answers it then).
        public static void PressKey(KeyCode key) { s_KeyDown = key; }

        internal static void EndFrame() { s_Down = s_Up = s_Moved = false; s_KeyDown = null; }
        internal static void Reset() { EndFrame(); s_Held = false; s_Position = Vector3.zero; }

        public static bool touchSupported { get { return true; } }
        public static bool mousePresent { get { return false; } }
        public static int touchCount { get { return s_Held || s_Up ? 1 : 0; } }
        public static Touch[] touches { get { return touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) }; } }
        public static Vector3 mousePosition { get { return s_Position; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static bool anyKey { get { return s_Held; } }
        public static bool anyKeyDown { get { return s_Down; } }
        public static string inputString { get { return ""; } }

        public static Touch GetTouch(int index)
        {
            if (index != 0 || touchCount == 0) throw new UnityException("Index out of bounds.");
            var phase = s_Down ? TouchPhase.Began : s_Up ? TouchPhase.Ended : s_Moved ? TouchPhase.Moved : TouchPhase.Stationary;
            return new Touch { position = s_Position, rawPosition = s_Position, phase = phase, tapCount = 1, pressure = 1f, maximumPossiblePressure = 1f };
        }
        public static bool GetMouseButton(int button) { return button == 0 && s_Held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Up; }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKey(string name) { return false; }
        public static bool GetKeyDown(KeyCode key) { return s_KeyDown == key; }
        public static bool GetKeyDown(string name) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKeyUp(string name) { return false; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static float GetAxisRaw(string axisName) { return 0f; }
        public static void ResetInputAxes() { }
    }
}
