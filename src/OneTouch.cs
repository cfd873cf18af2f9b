/*
 * A single touch or mouse input record; Empty is the preset value meaning no gesture.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    public struct OneTouch
    {
        public static OneTouch Empty = new OneTouch() { Gesture = GestType.None };
        public GestType Gesture;
        public Vector2 Position;
        public bool ByMouse;
    }
}
