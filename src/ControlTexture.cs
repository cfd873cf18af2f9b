/*
 * Holds a texture together with a rectangle and has no behaviour of its own.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MissionLib
{
    public class ControlTexture
    {
        public Texture2D Texture;
        public Rectangle Rect;
    }
}
