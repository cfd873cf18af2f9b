/*
 * A float rectangle with value equality and a point test. The menu code compares it against Empty
 * to tell whether an area has been set yet.
 */
using Microsoft.Xna.Framework;

namespace MissionLib
{
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        /// <summary>
        /// A new all-zero rectangle on each call.
        /// </summary>
        public static RectangleF Empty { get { return new RectangleF(0, 0, 0, 0); } }

        public RectangleF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
        public RectangleF(Rectangle rectangle) { X = rectangle.X; Y = rectangle.Y; Width = rectangle.Width; Height = rectangle.Height; }

        /// <summary>
        /// Both edges count as inside, unlike Position.IsInRect, which excludes the far edge.
        /// </summary>
        public bool Contains(float x, float y)
        {
            return x >= X && y >= Y && x <= X + Width && y <= Y + Height;
        }

        /// <summary>
        /// Compares exact float values, with no tolerance.
        /// </summary>
        public static bool operator ==(RectangleF r1, RectangleF r2)
        {
            return r1.X == r2.X && r1.Y == r2.Y && r1.Width == r2.Width && r1.Height == r2.Height;
        }
        public static bool operator !=(RectangleF r1, RectangleF r2)
        {
            return r1.X != r2.X || r1.Y != r2.Y || r1.Width != r2.Width || r1.Height != r2.Height;
        }

        public Vector2 Size()
        {
            return new Vector2(Width, Height);
        }
    }
}
