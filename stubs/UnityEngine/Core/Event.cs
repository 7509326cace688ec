// Stand-in for UnityEngine.Event (IMGUI events): no devices, so the queue is always empty.
namespace UnityEngine
{
    public enum EventType
    {
        KeyUp = 5,
        ScrollWheel = 6,
        Layout = 8
    }

    public class Event
    {
        static readonly Event layout = new Event { type = EventType.Layout };

        public static Event current { get { return layout; } }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public Vector2 delta { get; set; }
        public bool isKey { get { return type == EventType.KeyUp; } }

        public static int GetEventCount() { return 0; }
        public static bool PopEvent(Event outEvent) { return false; }
    }
}
