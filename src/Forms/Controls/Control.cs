using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib.Forms.Controls
{
    /// <summary>
    /// One cell of a Form. The form measures, places and draws it, and hands it the keys and taps
    /// it receives while focused.
    /// </summary>
    public abstract class Control
    {
        public string Caption { get; protected set; }

        /// <summary>
        /// Where the control was drawn last, in the view's units; taps are tested against it, and
        /// it stays Empty until the first Draw.
        /// </summary>
        public RectangleF LastArea { get; internal set; }

        /// <summary>
        /// Whether the focus can rest on the control.
        /// </summary>
        internal virtual bool Focusable { get { return true; } }

        /// <summary>
        /// Size at the form's natural scale, before the form shrinks its grid to fit the view;
        /// zoom is the game's view zoom, which screen-sized parts are divided by.
        /// </summary>
        internal abstract Vector2 Measure(Form form, float zoom);

        /// <summary>
        /// scale is the form's shrink factor (at most 1) applied on top of Measure's sizes.
        /// </summary>
        internal abstract void Draw(Form form, SpriteBatch spriteBatch, RectangleF area, float scale, float zoom, bool focused, float layerDepth);

        /// <summary>
        /// Takes the control's value from the edited object.
        /// </summary>
        internal virtual void ReadValue(IUpdatableObject editedObject) { }

        /// <summary>
        /// Left or right while focused; false when the control has no value, so the arrow moves
        /// the focus instead.
        /// </summary>
        internal virtual bool ChangeValue(Form form, int direction) { return false; }

        /// <summary>
        /// A tap at point (view units) inside LastArea.
        /// </summary>
        internal virtual void Tap(Form form, Vector2 point) { }

        /// <summary>
        /// A value control's caption, left in its area; returns the caption's drawn size.
        /// </summary>
        internal Vector2 DrawCaption(Form form, SpriteBatch spriteBatch, RectangleF area, float scale, float zoom, bool focused, float layerDepth)
        {
            LastArea = area;
            float textScale = form.TextScale * scale / zoom;
            Vector2 text = form.Font.MeasureString(Caption) * textScale;
            spriteBatch.DrawString(form.Font, Caption, new Vector2(area.X, area.Y + (area.Height - text.Y) / 2),
                TextColor(focused), 0, Vector2.Zero, textScale, SpriteEffects.None, layerDepth + 0.002f);
            return text;
        }

        /// <summary>
        /// The caption's colour: the focused control is marked like the current level tile.
        /// </summary>
        internal static Color TextColor(bool focused)
        {
            return focused ? GameColors.TileCurrent : Color.White;
        }
    }
}
