// Stand-in for Unity's Input: keys, the accelerometer, and one pointer seen as a touch and as the left mouse
// button. Player queues the events; each frame takes the next one.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal struct PointerEvent
        {
            public KeyCode key;
            public TouchPhase phase;
            public Vector2 position;
        }

        static readonly Queue<PointerEvent> s_queue = new Queue<PointerEvent>();
        static KeyCode s_keyDown, s_keyUp;
        static bool s_touching;
        static Touch s_touch;
        static Vector2 s_position;

        public static Vector3 acceleration { get { return Player.Acceleration; } }

        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && s_keyDown == key; }
        public static bool GetKeyUp(KeyCode key) { return key != KeyCode.None && s_keyUp == key; }

        public static int touchCount { get { return s_touching ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (!s_touching || index != 0) throw new System.ArgumentException("Index out of bounds.");
            return s_touch;
        }

        public static Vector3 mousePosition { get { return s_position; } }

        public static bool GetMouseButtonDown(int button) { return button == 0 && s_touching && s_touch.phase == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_touching && s_touch.phase == TouchPhase.Ended; }
        public static bool GetMouseButton(int button) { return button == 0 && s_touching && s_touch.phase != TouchPhase.Ended; }

        internal static void Enqueue(PointerEvent e) { s_queue.Enqueue(e); }

        internal static void Reset()
        {
            s_queue.Clear();
            s_keyDown = s_keyUp = KeyCode.None;
            s_touching = false;
            s_touch = default(Touch);
            s_position = Vector2.zero;
        }

        internal static void NextFrame()
        {
            s_keyUp = s_keyDown;
            s_keyDown = KeyCode.None;
            if (s_touching)
            {
                if (s_touch.phase == TouchPhase.Ended) s_touching = false;
                else s_touch.phase = TouchPhase.Stationary;
                s_touch.deltaPosition = Vector2.zero;
            }
            if (s_queue.Count == 0) return;
            PointerEvent e = s_queue.Dequeue();
            if (e.key != KeyCode.None)
            {
                s_keyDown = e.key;
                return;
            }
            if (e.phase == TouchPhase.Began)
            {
                s_touching = true;
                s_touch = new Touch { fingerId = 0, phase = TouchPhase.Began, position = e.position };
            }
            else if (s_touching)
            {
                s_touch.phase = e.phase;
                s_touch.deltaPosition = e.position - s_touch.position;
                s_touch.position = e.position;
            }
            s_position = e.position;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }
}
