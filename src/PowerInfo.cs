/*
 * Formats a five-line debug readout (frame rate, two player positions, view origin and move count)
 * and draws it in white, unscaled, at the top-left corner of the given view.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace MissionLib
{
    public class PowerInfo
    {
        public static void Draw(GameData game, RectangleF view)
        {
            StringBuilder str = new StringBuilder();
            // A frame rate of zero is shown as a question mark instead of 0.
            str.AppendLine("FPS: " + ((game.FPS == 0) ? "?" : game.FPS.ToString("N0")));
            str.AppendLine(string.Format("Position: {0:N0}, {1:N0}", game.Player.Pos.X, game.Player.Pos.Y));
            str.AppendLine(string.Format("Real position: {0:N0}, {1:N0}", game.Player.CurrentPos.X, game.Player.CurrentPos.Y));
            str.AppendLine(string.Format("View: {0:N0}, {1:N0}", view.X, view.Y));
            str.AppendLine(string.Format("Moves: {0:N0}", game.Moves));

            SpriteFont font = game.Sources.Fonts[FontType.PowerInfo];
            game.Sources.SpriteBatch.DrawString(font, str.ToString(), new Vector2(view.X, view.Y), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.9f);
        }
    }
}
