/*
 * Draws a bordered panel from one strip of square tiles (a corner, an edge and a fill), optionally
 * with text on top. Draw fits the requested inner size into a view, shrinking it uniformly when
 * needed, and centers it. It then draws four corners, four stretched edges and the fill, records
 * the outer rectangle in LastTableRect and returns the scale it used. DrawString sizes the panel
 * to its text, while DrawStringToRect fills the whole view and fits the text inside.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionGameLib.MissionLib.Types;

namespace MissionLib
{
    public class Table : IDisposable
    {
        private ControlTexture texture;
        private Vector2 origin;
        private short size;
        private Rectangle conner;
        private Rectangle border;
        private Rectangle fill;
        
        public ControlTexture Texture { get { return texture; } }
        public Color BackgroundColor; //!< drawing color of background. default is white
        public GameSettings Settings; // if you want scaling graph, you must no this.
        public float DefaultLayerDepth; //!< you can set default layer depth

        public RectangleF LastTableRect { get; private set; }

        /// <param name="texture">textùra ktorú používate, tabuľka musí mať rovnakú šírku a výšku, štvorce, medzi jednotlivymi kockami musia byť 2 pixle</param>
        public Table(ControlTexture texture)
        {
            this.texture = texture;
            // Tiles are size pixels square, with a 1-pixel margin and 2-pixel gaps. For example,
            // Rect.Height 34 gives size 32 and tile x offsets of 1, 35 and 69.
            size = (short)(texture.Rect.Height - 2);
            // The tile center, used as the rotation pivot for the bottom-right corner.
            origin = new Vector2(size / 2f, size / 2f);
            conner = new Rectangle(texture.Rect.X + 1, texture.Rect.Y + 1, size, size);
            border = new Rectangle(texture.Rect.X + size + 3, texture.Rect.Y + 1, size, size);
            fill = new Rectangle(texture.Rect.X + 2 * size + 5, texture.Rect.Y + 1, size, size);
            BackgroundColor = Color.White;
            DefaultLayerDepth = 0.95f;
        }

        public float Draw(SpriteBatch spriteBatch,RectangleF view, float width, float height)
        {
            return Draw(spriteBatch, view, width, height, DefaultLayerDepth);
        }

        public float Draw(SpriteBatch spriteBatch, RectangleF view, float width, float height, float layerDepth)
        {
            return Draw(spriteBatch, view, width, height, layerDepth, 1.0f);
        }

        public float Draw(SpriteBatch spriteBatch, RectangleF view, float width, float height, float layerDepth, float borderScale)
        {            
            // Negative sizes are clamped to zero, which gives a frame with no fill.
            if(height < 0.0f) height = 0.0f;
            if(width < 0.0f) width = 0.0f;
            
            float scale = 1.0f;
            float bScale = borderScale;
            // Border thickness is borderScale divided by Settings.Scale when Settings is set. The
            // fit scale does not change it.
            if (Settings != null)
            {
                bScale = bScale / Settings.Scale;
            }

            float borderScaleSize = size * bScale;
            // If the content plus both borders is wider than the view, scale = (view.Width − 2b) /
            // (width + 8). For example, view 400, b 16 and width 500 give 368/508 ≈ 0.72.
            if (width + 2 * borderScaleSize > view.Width && width > 0.0f) //borderSize * 2 is for margins of right and left for table
            {                
                scale = (view.Width - 2 * borderScaleSize) / (width + 4 * 2) ;
            }
            // The height test uses the width-adjusted scale. When it triggers, its result,
            // computed from height alone, replaces that scale.
            if (height * scale + 2 * borderScaleSize > view.Height && height > 0.0f)
            {
                scale = (view.Height - 2 * borderScaleSize) / (height +2*2);
            }
            width *= scale;
            height *= scale;

            // The inner area is centered in the view, and LastTableRect includes the borders.
            Vector2 start = new Vector2(view.X + (view.Width - width) / 2, view.Y + (view.Height - height) / 2);
            LastTableRect = new RectangleF(start.X - borderScaleSize, start.Y - borderScaleSize, width + 2 * borderScaleSize, height + 2 * borderScaleSize);

            //Border - conners
            spriteBatch.Draw(texture.Texture, new Vector2(start.X - borderScaleSize, start.Y - borderScaleSize), conner, BackgroundColor, 0, Vector2.Zero, bScale, SpriteEffects.None, layerDepth);
            // The other corners reuse the same tile: top-right is flipped horizontally and
            // bottom-left vertically.
            spriteBatch.Draw(texture.Texture, new Vector2(start.X + width, start.Y - borderScaleSize), conner, BackgroundColor, 0, Vector2.Zero, bScale, SpriteEffects.FlipHorizontally, layerDepth);
            spriteBatch.Draw(texture.Texture, new Vector2(start.X - borderScaleSize, start.Y + height), conner, BackgroundColor, 0, Vector2.Zero, bScale, SpriteEffects.FlipVertically, layerDepth);
            // Bottom-right is rotated by π about the tile center, so its position is shifted by
            // origin*bScale to land on the corner.
            spriteBatch.Draw(texture.Texture, new Vector2(start.X + width, start.Y + height) + origin * bScale, conner, BackgroundColor, MathHelper.Pi * 2 / 2, origin, bScale, SpriteEffects.None, layerDepth);

            //Border - Top && Bottom
            spriteBatch.Draw(texture.Texture, new Vector2(start.X, start.Y - borderScaleSize), border, BackgroundColor, 0, Vector2.Zero, new Vector2(width / size, bScale), SpriteEffects.None, layerDepth);
            // The top and bottom edges stretch the edge tile by width/size horizontally and keep
            // the border thickness vertically. The bottom edge is flipped.
            spriteBatch.Draw(texture.Texture, new Vector2(start.X, start.Y + height), border, BackgroundColor, 0, Vector2.Zero, new Vector2(width / size, bScale), SpriteEffects.FlipVertically, layerDepth);

            //Border - Left && Right
            spriteBatch.Draw(texture.Texture, new Vector2(start.X - borderScaleSize, start.Y + height), border, BackgroundColor, 90 * MathHelper.Pi * 2 / 360 * -1, Vector2.Zero, new Vector2(height / size, bScale), SpriteEffects.None, layerDepth);

            // Both side edges are the edge tile rotated by −90° from the bottom, so stretching by
            // height/size runs upward. The right edge is also flipped.
            spriteBatch.Draw(texture.Texture, new Vector2(start.X + width, start.Y + height), border, BackgroundColor, 90 * MathHelper.Pi * 2 / 360 * -1, Vector2.Zero, new Vector2(height / size, bScale), SpriteEffects.FlipVertically, layerDepth);

            //Fill
            if (height > 0.2f && width > 0.2f)
            {
                // The fill is skipped for sizes of 0.2 or less, so a zero-size panel draws only
                // its frame.
                spriteBatch.Draw(texture.Texture, start - new Vector2(0, 0), fill, BackgroundColor, 0, Vector2.Zero, new Vector2(((width + 0) / size), ((height + 0f) / size)), SpriteEffects.None, layerDepth);
            }

            return scale;
        }

        #region Text
        public void DrawString(string text,SpriteBatch spriteBatch, SpriteFont font, RectangleF view, float textScale)
        {
            DrawString(text, spriteBatch, font, view, Color.White, textScale);
        }

        public void DrawString(string text, SpriteBatch spriteBatch, SpriteFont font, RectangleF view)
        {
            DrawString(text, spriteBatch, font, view, Color.White);
        }

        public void DrawString(string text, SpriteBatch spriteBatch, SpriteFont font, RectangleF view, Color color)
        {
            DrawString(text, spriteBatch, font, view, color, 1f);
        }

        public void DrawString(string text, SpriteBatch spriteBatch, SpriteFont font, RectangleF view, Color color, float textScale)
        {
            // A '|' in the text is an optional break. It becomes a space if the text fits the view
            // width at textScale, and a newline otherwise.
            char splitter = ' ';
            Vector2 textSize = font.MeasureString(text.Replace('|', splitter)) * textScale;
            if (textSize.X > view.Width)
            {
                splitter = '\n';
                textSize = font.MeasureString(text.Replace('|', splitter)) * textScale;
            }
            // The panel's inner height is 75% of the text height. The returned fit scale shrinks
            // the text and the panel alike.
            float scale = Draw(spriteBatch, view, textSize.X, 0.75f * textSize.Y); //75% is text length down the rectangle
            Vector2 textPos = new Vector2(view.X + (view.Width - textSize.X * scale) / 2, view.Y + (view.Height - textSize.Y * scale) / 2);
            spriteBatch.DrawString(font, text.Replace('|', splitter), textPos, color, 0, Vector2.Zero, scale * textScale, SpriteEffects.None, DefaultLayerDepth + 0.001f);
        }

        public void DrawStringToRect(string text, SpriteBatch spriteBatch, SpriteFont font, RectangleF view, Color textColor, float borderScale)
        {
            DrawStringToRect(text, spriteBatch, font, view, textColor, borderScale, Vector2.Zero);
        }

        public void DrawStringToRect(string text, SpriteBatch spriteBatch, SpriteFont font, RectangleF view, Color textColor, float borderScale, Vector2 textToBorder)
        {
            var measure = font.MeasureString(text);
            
            float s = borderScale;
            if (Settings != null)
            {
                s = borderScale / Settings.Scale;
            }
            float borderScaleSize = size * s;

            // The inner size is the view minus both borders, so the outer panel fills the view. It
            // is drawn one step above the default depth.
            Draw(spriteBatch, view, view.Width - borderScaleSize * 2, view.Height - borderScaleSize * 2, DefaultLayerDepth + 0.001f, borderScale);
            // textToBorder lets the text area reach into the border: 0 keeps it inside, and 1
            // reaches the view edge. Two pixels and 4% of the height are kept as margin.
            var tc = MonoUtils.ScaleToArea(font, text, new Vector2(view.Width - borderScaleSize * 2 * (1.0f - textToBorder.X) - (2.0f), view.Height * 0.96f - borderScaleSize * 2 * (1.0f - textToBorder.Y) - (2.0f)), MonoUtils.TextAlign.Center, MonoUtils.TextAlign.Center);
            var scale = tc.Scale;
            
            // The offset from ScaleToArea is added to the text-area corner, plus 1 pixel and 2% of
            // the view height to match those margins.
            Vector2 textPos = new Vector2(view.X + borderScaleSize* (1.0f-textToBorder.X) + tc.Add.X+1, view.Y + borderScaleSize * (1.0f - textToBorder.Y) + tc.Add.Y+1 + view.Height*0.02f);
            spriteBatch.DrawString(font, text, textPos, textColor, 0.0f, Vector2.Zero, scale, SpriteEffects.None, DefaultLayerDepth + 0.002f);
        }
#endregion
        /// <summary>
        /// Releases nothing; the texture given to the constructor is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
