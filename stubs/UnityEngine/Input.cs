// Stand-in for UnityEngine (Unity engine): Input of a phone touch screen, fed by StandIn.Touchscreen.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_Touches = new List<Touch>();
        static Vector3 s_MousePosition;

        public static int touchCount { get { return s_Touches.Count; } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Count) throw new System.ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        // The mouse mirrors the first touch, as on a phone.
        public static Vector3 mousePosition { get { return s_MousePosition; } }

        // Frame start: held fingers turn Stationary, lifted ones go, then one queued event per finger applies.
        internal static void BeginFrame()
        {
            for (int i = s_Touches.Count - 1; i >= 0; i--)
            {
                var t = s_Touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) { s_Touches.RemoveAt(i); continue; }
                t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero;
                s_Touches[i] = t;
            }
            var applied = new HashSet<int>();
            var queue = StandIn.Touchscreen.s_Queue;
            for (int q = 0; q < queue.Count; q++)
            {
                var e = queue[q];
                if (applied.Contains(e.finger)) continue;
                applied.Add(e.finger);
                queue.RemoveAt(q--);
                int idx = s_Touches.FindIndex(x => x.fingerId == e.finger);
                var t = idx >= 0 ? s_Touches[idx] : new Touch { fingerId = e.finger, position = e.point };
                t.deltaPosition = e.phase == TouchPhase.Began ? Vector2.zero : e.point - t.position;
                t.position = e.point; t.phase = e.phase;
                if (idx >= 0) s_Touches[idx] = t; else s_Touches.Add(t);
            }
            if (s_Touches.Count > 0) s_MousePosition = new Vector3(s_Touches[0].position.x, s_Touches[0].position.y, 0f);
        }

        internal static void Reset() { s_Touches.Clear(); StandIn.Touchscreen.s_Queue.Clear(); s_MousePosition = Vector3.zero; }
    }
}

namespace StandIn
{
    // The device's touch screen: queue touches that Input shows from the next frame on.
    public static class Touchscreen
    {
        internal struct Event { public TouchPhase phase; public Vector2 point; public int finger; }
        internal static readonly List<Event> s_Queue = new List<Event>();

        public static void Touch(TouchPhase phase, Vector2 screenPoint) { Touch(phase, screenPoint, 0); }
        public static void Touch(TouchPhase phase, Vector2 screenPoint, int fingerId)
        {
            s_Queue.Add(new Event { phase = phase, point = screenPoint, finger = fingerId });
        }

        // A tap: Began in one frame, Ended in the next.
        public static void Tap(Vector2 screenPoint)
        {
            Touch(TouchPhase.Began, screenPoint);
            Touch(TouchPhase.Ended, screenPoint);
        }
    }
}
