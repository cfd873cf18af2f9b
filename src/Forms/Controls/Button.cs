using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib.Forms.Controls
{
    /// <summary>
    /// A framed caption. The form sets Clicked for the one update in which the button is
    /// activated by Enter, Esc/Back or a tap.
    /// </summary>
    public class Button : Control
    {
        private Table table;

        /// <summary>
        /// Enter clicks this button when the focus is on a control that is not a button.
        /// </summary>
        public bool EnterClicked;

        /// <summary>
        /// Esc or Back clicks this button wherever the focus is; the first such button wins.
        /// </summary>
        public bool EscClicked;

        public bool PlaySound = true;

        /// <summary>
        /// Scales the frame and the caption together.
        /// </summary>
        public float BorderScale = 1f;

        public bool Clicked { get; internal set; }

        public Button(Table frame, string caption)
        {
            table = frame;
            Caption = caption;
        }

        internal override Vector2 Measure(Form form, float zoom)
        {
            Vector2 text = form.Font.MeasureString(Caption) * form.TextScale * BorderScale / zoom;
            float border = BorderScale * (table.Texture.Rect.Height - 2) / zoom;
            // The frame's inside is 75% of the text height, as in Table.DrawString, so the text
            // reaches a little into the border; half a line of room is kept beside the caption.
            return new Vector2(text.X + 0.5f * text.Y + 2 * border, 0.75f * text.Y + 2 * border);
        }

        internal override void Draw(Form form, SpriteBatch spriteBatch, RectangleF area, float scale, float zoom, bool focused, float layerDepth)
        {
            LastArea = area;
            float border = BorderScale * scale * (table.Texture.Rect.Height - 2) / zoom;
            // The table gets a view a pixel larger on each side, so rounding never makes it shrink
            // the frame; it divides the border scale by its own Settings.Scale, as zoom does here.
            table.Draw(spriteBatch, new RectangleF(area.X - 1, area.Y - 1, area.Width + 2, area.Height + 2),
                area.Width - 2 * border, area.Height - 2 * border, layerDepth, BorderScale * scale);

            float textScale = form.TextScale * BorderScale * scale / zoom;
            Vector2 text = form.Font.MeasureString(Caption) * textScale;
            spriteBatch.DrawString(form.Font, Caption, new Vector2(area.X + (area.Width - text.X) / 2, area.Y + (area.Height - text.Y) / 2),
                TextColor(focused), 0, Vector2.Zero, textScale, SpriteEffects.None, layerDepth + 0.002f);
        }

        internal override void Tap(Form form, Vector2 point)
        {
            form.Click(this);
        }
    }
}
