using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionLib;
using MissionLib.Levels;

namespace MissionGameLib.MissionLib.Tiles
{
    /// <summary>
    /// One level's square in the levels menu: the tile in the level's state colour, its number
    /// and the stars the score server gave it. LevelLoader sets Size and Position.
    /// </summary>
    public class LevelTile
    {
        private ControlTexture tileTexture;
        private ControlTexture starTexture;
        private LevelInfo level;
        private SpriteFont font;

        /// <summary>
        /// Edge of the square, in the menu's units.
        /// </summary>
        public float Size;

        /// <summary>
        /// Top-left corner; touches are tested against Position and Size.
        /// </summary>
        public Vector2 Position;

        public LevelTile(ControlTexture tileTexture, LevelInfo level, SpriteFont font, ControlTexture starTexture)
        {
            this.tileTexture = tileTexture;
            this.level = level;
            this.font = font;
            this.starTexture = starTexture;
        }

        public void Draw(SpriteBatch spriteBatch, bool isCurrent)
        {
            Vector2 tileScale = new Vector2(Size / tileTexture.Rect.Width, Size / tileTexture.Rect.Height);
            spriteBatch.Draw(tileTexture.Texture, Position, tileTexture.Rect, level.BackColor, 0, Vector2.Zero, tileScale, SpriteEffects.None, 0.4f);
            if (isCurrent)
            {
                // The current tile keeps its state colour and gets a larger copy behind it in the
                // current colour, which shows as a frame.
                float frame = Size * 0.06f;
                spriteBatch.Draw(tileTexture.Texture, Position - new Vector2(frame), tileTexture.Rect, GameColors.TileCurrent, 0, Vector2.Zero,
                    tileScale * (Size + 2 * frame) / Size, SpriteEffects.None, 0.39f);
            }

            // The number takes the upper part of the tile, leaving the lower quarter to the stars.
            string number = level.Number.ToString();
            Vector2 numberSize = font.MeasureString(number);
            float numberScale = Math.Min(Size * 0.5f / numberSize.Y, Size * 0.8f / numberSize.X);
            Vector2 numberPos = Position + new Vector2((Size - numberSize.X * numberScale) / 2, Size * 0.4f - numberSize.Y * numberScale / 2);
            spriteBatch.DrawString(font, number, numberPos, Color.White, 0, Vector2.Zero, numberScale, SpriteEffects.None, 0.41f);

            int stars = level.UserData != null ? level.UserData.Stars : 0;
            if (stars > 0)
            {
                float starSize = Size * 0.2f;
                float starScale = starSize / Math.Max(starTexture.Rect.Width, starTexture.Rect.Height);
                float gap = starSize * 0.1f;
                float x = Position.X + (Size - stars * starSize - (stars - 1) * gap) / 2;
                float y = Position.Y + Size * 0.92f - starSize;
                for (int i = 0; i < stars; i++)
                {
                    spriteBatch.Draw(starTexture.Texture, new Vector2(x, y), starTexture.Rect, Color.White, 0, Vector2.Zero, starScale, SpriteEffects.None, 0.41f);
                    x += starSize + gap;
                }
            }
        }
    }
}
