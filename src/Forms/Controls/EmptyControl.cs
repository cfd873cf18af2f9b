using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib.Forms.Controls
{
    /// <summary>
    /// A blank cell that closes its row, so the controls after it start on a new row.
    /// </summary>
    public class EmptyControl : Control
    {
        public EmptyControl()
        {
            Caption = string.Empty;
        }

        internal override bool Focusable { get { return false; } }

        internal override Vector2 Measure(Form form, float zoom)
        {
            return Vector2.Zero;
        }

        internal override void Draw(Form form, SpriteBatch spriteBatch, RectangleF area, float scale, float zoom, bool focused, float layerDepth)
        {
            LastArea = area;
        }
    }
}
