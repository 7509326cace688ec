// Stand-in for UnityEngine.Event (IMGUI events): the key downs and ups and the wheel's turn of the frame, from the keyboard
// and mouse stand-in (Input). The frame loop sends OnGUI once for each, with it as Event.current (otherwise the Layout
// event); PopEvent hands the frame's events out in turn, apart from OnGUI.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Layout = 8
    }

    public class Event
    {
        static readonly Event layout = new Event { type = EventType.Layout };
        static List<Event> frame = new List<Event>();
        static int popped;
        static Event sending;

        public static Event current { get { return sending ?? layout; } }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public Vector2 delta { get; set; }
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }

        public static int GetEventCount() { return frame.Count - popped; }

        public static bool PopEvent(Event outEvent)
        {
            if (popped >= frame.Count)
                return false;
            Event next = frame[popped++];
            outEvent.type = next.type;
            outEvent.keyCode = next.keyCode;
            outEvent.delta = next.delta;
            return true;
        }

        internal static void NewFrame(List<Event> events)
        {
            frame = events;
            popped = 0;
        }

        // Calls onGUI once for each event of the frame, with that event as current.
        internal static void Send(Action onGUI)
        {
            try
            {
                foreach (Event e in frame)
                {
                    sending = e;
                    onGUI();
                }
            }
            finally
            {
                sending = null;
            }
        }
    }
}
