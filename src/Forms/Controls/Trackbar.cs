using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib.Forms.Controls
{
    /// <summary>
    /// A caption and a bar for a float property of the form's EditedObject, from min to max in
    /// n equal steps.
    /// </summary>
    public class Trackbar : Control
    {
        private string propertyName;
        private ControlTexture texture;
        private float min;
        private float max;
        private int steps;

        /// <summary>
        /// Where the bar was drawn last, as tall as the whole control so a tap need not hit the
        /// thin bar itself.
        /// </summary>
        private RectangleF barArea;

        internal float Value;

        public Trackbar(string caption, string propertyName, ControlTexture texture, float min, float max, int n)
        {
            Caption = caption;
            this.propertyName = propertyName;
            this.texture = texture;
            this.min = min;
            this.max = max;
            steps = Math.Max(n, 1);
            Value = min;
        }

        internal override Vector2 Measure(Form form, float zoom)
        {
            Vector2 text = form.Font.MeasureString(Caption) * form.TextScale / zoom;
            // The bar is four lines long, half a line away from the caption.
            return new Vector2(text.X + 4.5f * text.Y, text.Y);
        }

        internal override void Draw(Form form, SpriteBatch spriteBatch, RectangleF area, float scale, float zoom, bool focused, float layerDepth)
        {
            Vector2 text = DrawCaption(form, spriteBatch, area, scale, zoom, focused, layerDepth);

            float width = 4 * text.Y;
            float height = 0.4f * text.Y;
            barArea = new RectangleF(area.X + area.Width - width, area.Y, width, area.Height);
            Vector2 position = new Vector2(barArea.X, area.Y + (area.Height - height) / 2);
            Vector2 stretch = new Vector2(width / texture.Rect.Width, height / texture.Rect.Height);
            float part = MathHelper.Clamp((Value - min) / (max - min), 0, 1);
            // The whole bar dimmed, and over it the part up to the value, cut from the same image.
            spriteBatch.Draw(texture.Texture, position, texture.Rect, Color.DimGray, 0, Vector2.Zero, stretch, SpriteEffects.None, layerDepth + 0.002f);
            Rectangle filled = new Rectangle(texture.Rect.X, texture.Rect.Y, (int)Math.Round(texture.Rect.Width * part), texture.Rect.Height);
            spriteBatch.Draw(texture.Texture, position, filled, TextColor(focused), 0, Vector2.Zero, stretch, SpriteEffects.None, layerDepth + 0.004f);
        }

        internal override void ReadValue(IUpdatableObject editedObject)
        {
            object value = editedObject.GetPropertyValue(propertyName);
            if (value is float)
                Value = (float)value;
        }

        internal override bool ChangeValue(Form form, int direction)
        {
            // A value read between two steps snaps to the nearer one before it moves.
            SetStep(form, (int)Math.Round((Value - min) / (max - min) * steps) + direction);
            return true;
        }

        internal override void Tap(Form form, Vector2 point)
        {
            // A tap on the caption only focuses the control.
            if (point.X >= barArea.X && point.X <= barArea.X + barArea.Width)
                SetStep(form, (int)Math.Round((point.X - barArea.X) / barArea.Width * steps));
        }

        private void SetStep(Form form, int step)
        {
            step = Math.Min(Math.Max(step, 0), steps);
            float value = min + (max - min) * step / steps;
            if (value == Value)
                return;
            Value = value;
            // Boxed as float: GameSettings.SetProperty casts it back with (float).
            if (form.EditedObject != null)
                form.EditedObject.SetProperty(propertyName, Value);
        }
    }
}
