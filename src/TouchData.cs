using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MissionLib
{
    /// <summary>
    /// A pointer held down in this frame (a touch or the left mouse button).
    /// </summary>
    public class MultiTouch
    {
        public Vector2 Position;
    }

    /// <summary>
    /// One frame's touch and mouse input. Screens set Offset and Scale so that screen points map
    /// into their own space as point / Scale + Offset.
    /// </summary>
    public class TouchData
    {
        public List<OneTouch> Touchs = new List<OneTouch>();
        public List<MultiTouch> MultiTouchs = new List<MultiTouch>();
        public Vector2 Offset;
        public float Scale = 1;

        public bool BackButton { get; set; }

        public bool ShowCursor { get; set; }

        /// <summary>
        /// The ratio of the distance between the two touch points now to the distance before
        /// this pinch step (positions minus deltas).
        /// </summary>
        public static float PinchScaleFactor(Vector2 position1, Vector2 position2, Vector2 delta1, Vector2 delta2)
        {
            float before = Vector2.Distance(position1 - delta1, position2 - delta2);
            if (before <= 0)
            {
                return 1;
            }
            return Vector2.Distance(position1, position2) / before;
        }

        public Vector2 Map(Vector2 screenPoint)
        {
            return screenPoint / Scale + Offset;
        }

        /// <summary>
        /// The gesture of the first tap-like touch inside the area, else None. Flick and pinch
        /// carry no point, and the wheel is no point on the screen, so they never hit.
        /// </summary>
        public GestType IsTouched(RectangleF area)
        {
            foreach (OneTouch touch in Touchs)
            {
                if (touch.Gesture == GestType.Flick || touch.Gesture == GestType.Pinch || touch.Gesture == GestType.PinchComplete)
                {
                    continue;
                }
                Vector2 p = Map(touch.Position);
                if (area.Contains(p.X, p.Y))
                {
                    return touch.Gesture;
                }
            }
            return GestType.None;
        }

        public GestType IsTouched(Vector2 position, float size)
        {
            return IsTouched(new RectangleF(position.X, position.Y, size, size));
        }

        public GestType IsTouched(Vector2 position, float width, float height)
        {
            return IsTouched(new RectangleF(position.X, position.Y, width, height));
        }

        /// <summary>
        /// Held pointers are tested in screen coordinates.
        /// </summary>
        public bool IsMultiTouched(Vector2 position, float width, float height)
        {
            return GetMultiTouchInArea(new RectangleF(position.X, position.Y, width, height), false) != Vector2.Zero;
        }

        /// <summary>
        /// The first held pointer inside the area, or Vector2.Zero; mapped tests and returns it
        /// in the caller's space instead of the screen's.
        /// </summary>
        public Vector2 GetMultiTouchInArea(RectangleF area, bool mapped)
        {
            foreach (MultiTouch touch in MultiTouchs)
            {
                Vector2 p = mapped ? Map(touch.Position) : touch.Position;
                if (area.Contains(p.X, p.Y))
                {
                    return p;
                }
            }
            return Vector2.Zero;
        }

        public bool IsGestureTouched(GestType gesture)
        {
            return Touchs.Exists(t => t.Gesture == gesture);
        }

        public OneTouch GetTouchByGesture(GestType gesture)
        {
            foreach (OneTouch touch in Touchs)
            {
                if (touch.Gesture == gesture)
                {
                    return touch;
                }
            }
            return OneTouch.Empty;
        }
    }
}
