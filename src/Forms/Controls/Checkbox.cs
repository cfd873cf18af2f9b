using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib.Forms.Controls
{
    /// <summary>
    /// A caption and an image for a bool property of the form's EditedObject; the checked state
    /// is shown by drawing the image with EffectChecked.
    /// </summary>
    public class Checkbox : Control
    {
        private string propertyName;
        private ControlTexture texture;

        /// <summary>
        /// The image's centre by default, so a rotated image stays in its place.
        /// </summary>
        public Vector2 Origin;
        public float Rotation;
        public SpriteEffects EffectChecked = SpriteEffects.FlipVertically;

        internal bool Checked;

        public Checkbox(string caption, string propertyName, ControlTexture texture)
        {
            Caption = caption;
            this.propertyName = propertyName;
            this.texture = texture;
            Origin = new Vector2(texture.Rect.Width / 2f, texture.Rect.Height / 2f);
        }

        /// <summary>
        /// The image's size as drawn: a quarter turn swaps width and height.
        /// </summary>
        private Vector2 ImageSize
        {
            get
            {
                if (Math.Abs(Math.Sin(Rotation)) > 0.7)
                    return new Vector2(texture.Rect.Height, texture.Rect.Width);
                return new Vector2(texture.Rect.Width, texture.Rect.Height);
            }
        }

        internal override Vector2 Measure(Form form, float zoom)
        {
            Vector2 text = form.Font.MeasureString(Caption) * form.TextScale / zoom;
            // The image is as tall as the caption line, half a line away from it.
            float imageWidth = ImageSize.X * text.Y / ImageSize.Y;
            return new Vector2(text.X + 0.5f * text.Y + imageWidth, text.Y);
        }

        internal override void Draw(Form form, SpriteBatch spriteBatch, RectangleF area, float scale, float zoom, bool focused, float layerDepth)
        {
            Vector2 text = DrawCaption(form, spriteBatch, area, scale, zoom, focused, layerDepth);

            float imageScale = text.Y / ImageSize.Y;
            Vector2 center = new Vector2(area.X + area.Width - ImageSize.X * imageScale / 2, area.Y + area.Height / 2);
            spriteBatch.Draw(texture.Texture, center, texture.Rect, Color.White, Rotation, Origin, imageScale,
                Checked ? EffectChecked : SpriteEffects.None, layerDepth + 0.002f);
        }

        internal override void ReadValue(IUpdatableObject editedObject)
        {
            object value = editedObject.GetPropertyValue(propertyName);
            if (value is bool)
                Checked = (bool)value;
        }

        internal override bool ChangeValue(Form form, int direction)
        {
            SetChecked(form, !Checked);
            return true;
        }

        internal override void Tap(Form form, Vector2 point)
        {
            SetChecked(form, !Checked);
        }

        private void SetChecked(Form form, bool value)
        {
            Checked = value;
            // Boxed as bool: GameSettings.SetProperty casts it back with (bool).
            if (form.EditedObject != null)
                form.EditedObject.SetProperty(propertyName, Checked);
        }
    }
}
