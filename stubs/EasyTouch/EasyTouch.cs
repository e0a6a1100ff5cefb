// Stand-in for HedgehogTeam's EasyTouch: turns the first touch of UnityEngine.Input into touch, tap and swipe events each frame.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class EasyTouch : MonoBehaviour
    {
        public enum EvtType
        {
            None,
            On_TouchStart,
            On_TouchUp,
            On_SimpleTap,
            On_SwipeStart,
            On_Swipe,
            On_SwipeEnd
        }

        public delegate void GestureHandler(Gesture gesture);

        // Movement in pixels after which a touch counts as a swipe, and the longest press that still taps.
        const float SwipeTolerance = 10f;
        const float MaxTapTime = 1f;

        static EasyTouch s_instance;
        static GestureHandler s_touchStart, s_touchUp, s_simpleTap, s_swipeStart, s_swipe, s_swipeEnd;

        public static Gesture current = new Gesture();

        public static event GestureHandler On_TouchStart { add { CheckInstance(); s_touchStart += value; } remove { s_touchStart -= value; } }
        public static event GestureHandler On_TouchUp { add { CheckInstance(); s_touchUp += value; } remove { s_touchUp -= value; } }
        public static event GestureHandler On_SimpleTap { add { CheckInstance(); s_simpleTap += value; } remove { s_simpleTap -= value; } }
        public static event GestureHandler On_SwipeStart { add { CheckInstance(); s_swipeStart += value; } remove { s_swipeStart -= value; } }
        public static event GestureHandler On_Swipe { add { CheckInstance(); s_swipe += value; } remove { s_swipe -= value; } }
        public static event GestureHandler On_SwipeEnd { add { CheckInstance(); s_swipeEnd += value; } remove { s_swipeEnd -= value; } }

        bool m_touching;
        bool m_swiping;
        bool m_overGui;
        int m_fingerIndex;
        Vector2 m_startPosition;
        float m_startTime;

        // The scene's EasyTouch object: made when the first handler subscribes, unless one exists.
        static void CheckInstance()
        {
            if (s_instance == null)
            {
                s_instance = new GameObject("EasyTouch").AddComponent<EasyTouch>();
                DontDestroyOnLoad(s_instance.gameObject);
            }
        }

        void Awake()
        {
            if (s_instance == null)
            {
                s_instance = this;
            }
        }

        void Update()
        {
            if (s_instance != this)
            {
                return;
            }
            if (Input.touchCount == 0)
            {
                m_touching = false;
                current = new Gesture();
                return;
            }
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began || !m_touching)
            {
                m_touching = true;
                m_swiping = false;
                m_fingerIndex = touch.fingerId;
                m_startPosition = touch.position;
                m_startTime = Time.realtimeSinceStartup;
                m_overGui = UICamera.Raycast(touch.position) != null;
                Raise(s_touchStart, EvtType.On_TouchStart, touch.position);
            }
            bool ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            if (!m_swiping && Vector2.Distance(touch.position, m_startPosition) >= SwipeTolerance)
            {
                m_swiping = true;
                Raise(s_swipeStart, EvtType.On_SwipeStart, touch.position);
            }
            if (m_swiping && touch.phase == TouchPhase.Moved)
            {
                Raise(s_swipe, EvtType.On_Swipe, touch.position);
            }
            if (ended)
            {
                if (m_swiping)
                {
                    Raise(s_swipeEnd, EvtType.On_SwipeEnd, touch.position);
                }
                else if (touch.phase == TouchPhase.Ended && Time.realtimeSinceStartup - m_startTime <= MaxTapTime)
                {
                    Raise(s_simpleTap, EvtType.On_SimpleTap, touch.position);
                }
                Raise(s_touchUp, EvtType.On_TouchUp, touch.position);
                m_touching = false;
            }
        }

        void Raise(GestureHandler handler, EvtType type, Vector2 position)
        {
            current = new Gesture { type = type, position = position, fingerIndex = m_fingerIndex, isOverGui = m_overGui };
            if (handler != null)
            {
                handler(current);
            }
        }
    }
}
