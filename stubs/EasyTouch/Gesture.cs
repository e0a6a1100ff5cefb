// Stand-in for HedgehogTeam's EasyTouch Gesture: what an EasyTouch event reports about the touch.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public EasyTouch.EvtType type;
        public Vector2 position;
        public int fingerIndex;
        public bool isOverGui;
    }
}
