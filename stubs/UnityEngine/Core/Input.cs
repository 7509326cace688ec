// Stand-in for UnityEngine.Input: the keyboard and the mouse (devices), as stubs/SDL2 stands in for the pads. No key or
// mouse button is held, nothing is typed and the pointer stays at zero unless a test's own call (InputStandIn) sets it.
// What a test sets becomes the state of the next frame: GetKeyDown/GetKeyUp and the mouse buttons' down/up answer for
// the frame in which the state changed, and the typed text (inputString) and the wheel (mouseScrollDelta) for that
// frame alone, as Unity's do. There is no touch screen; the input manager's axes and buttons (GetAxisRaw, GetButton) are
// project settings that are not here, and stay at rest.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // Unity's key code of the first mouse button (Mouse0): the mouse buttons are kept with the keys from there.
        internal const int Mouse0 = 323;

        static HashSet<int> previous = new HashSet<int>();
        static HashSet<int> current = new HashSet<int>();
        static Vector3 pointer;
        static Vector2 scroll;
        static string typed = "";
        // ResetInputAxes: nothing is held for the rest of the frame.
        static bool reset;

        public static Vector3 mousePosition { get { return pointer; } }
        public static Vector2 mouseScrollDelta { get { return reset ? Vector2.zero : scroll; } }
        public static string inputString { get { return reset ? "" : typed; } }
        public static int touchCount { get { return 0; } }

        public static float GetAxisRaw(string axisName) { return 0f; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetKey(KeyCode key) { return Held(current, (int)key); }
        public static bool GetKeyDown(KeyCode key) { return Held(current, (int)key) && !previous.Contains((int)key); }
        public static bool GetKeyUp(KeyCode key) { return Held(previous, (int)key) && !current.Contains((int)key); }
        public static bool GetMouseButton(int button) { return GetKey((KeyCode)(Mouse0 + button)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown((KeyCode)(Mouse0 + button)); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp((KeyCode)(Mouse0 + button)); }
        public static void ResetInputAxes() { reset = true; }

        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

        static bool Held(HashSet<int> state, int key)
        {
            return !reset && state.Contains(key);
        }

        // The frame loop, as a frame starts: what the test has set is this frame's state, and the key downs and ups
        // and the wheel's turn are the frame's GUI events.
        internal static void NextFrame()
        {
            previous = current;
            current = new HashSet<int>(InputStandIn.Held);
            pointer = InputStandIn.MousePosition;
            scroll = InputStandIn.Scrolled;
            typed = InputStandIn.Typed;
            InputStandIn.Scrolled = Vector2.zero;
            InputStandIn.Typed = "";
            reset = false;
            List<Event> events = new List<Event>();
            foreach (int key in current)
                if (key < Mouse0 && !previous.Contains(key))
                    events.Add(new Event { type = EventType.KeyDown, keyCode = (KeyCode)key });
            foreach (int key in previous)
                if (key < Mouse0 && !current.Contains(key))
                    events.Add(new Event { type = EventType.KeyUp, keyCode = (KeyCode)key });
            if (scroll != Vector2.zero)
                events.Add(new Event { type = EventType.ScrollWheel, delta = new Vector2(scroll.x, -scroll.y) });
            Event.NewFrame(events);
        }

        internal static void Reset()
        {
            InputStandIn.Held.Clear();
            InputStandIn.MousePosition = Vector3.zero;
            InputStandIn.Scrolled = Vector2.zero;
            InputStandIn.Typed = "";
            previous.Clear();
            current.Clear();
            NextFrame();
        }
    }

    /// <summary>
    /// The keyboard and the mouse, for tests: the keys and buttons held, the pointer, and what is typed or turned on the
    /// wheel; each takes effect with the next frame.
    /// </summary>
    public static class InputStandIn
    {
        internal static readonly HashSet<int> Held = new HashSet<int>();
        internal static string Typed = "";
        internal static Vector2 Scrolled;

        public static Vector3 MousePosition { get; set; }

        public static void SetKey(KeyCode key, bool down)
        {
            Set((int)key, down);
        }

        public static void SetMouseButton(int button, bool down)
        {
            Set(Input.Mouse0 + button, down);
        }

        /// <summary>
        /// The text typed in the next frame (Input.inputString).
        /// </summary>
        public static void Type(string text)
        {
            Typed += text;
        }

        /// <summary>
        /// The wheel's turn in the next frame (Input.mouseScrollDelta: y up is positive).
        /// </summary>
        public static void Scroll(Vector2 delta)
        {
            Scrolled += delta;
        }

        static void Set(int key, bool down)
        {
            if (down)
                Held.Add(key);
            else
                Held.Remove(key);
        }
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    // Unity's numeric values, since bindings store key codes as numbers.
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308
    }
}
