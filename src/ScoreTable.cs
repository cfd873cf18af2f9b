/*
 * Builds and draws the end-of-level score panel. The constructor derives each bonus from the game
 * state, measures every text row and sums the rows into the panel size. CreateButtonsForm must be
 * called before Update or Draw, because both use the buttons form and that method enlarges the
 * panel to hold the buttons. Update opens the panel over about 0.3 seconds and only then passes
 * input to the buttons. Draw scales the panel by that progress and draws the rows and buttons only
 * once it is fully open.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionGameLib.MissionLib.Types;
using MissionLib.Forms;
using MissionLib.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MissionLib
{
    public class ScoreTable
    {
        private GameData game;
        private List<TextRow> TextRows;

        private int diamonds, time, move, penalties, total;
        public int Score { get { return total; } }
        private Vector2 size;

        private float tableProgress;
        private  Form frmButtons;
        public Button btnMenu;
        public Button btnRestart;
        public Button btnNext;
        public Button btnSubmit;
        private float buttonsHeight;

        public ScoreTable(GameData game)
        {
            this.game = game;

            var font = game.Sources.Fonts[FontType.Score];

            TextRows = new List<TextRow>();
            diamonds = (game.Property.Diamond - game.Level.Diamonds) * 10;
            // The time and move bonuses are floored at zero. For example, TimeLimit 120 s and
            // elapsed 95.4 s give (int)24.6 = 24, and running over the limit gives 0.
            time = MathHelper.Max((int)(game.Level.TimeLimit.TotalSeconds - game.Time.TotalSeconds), 0);
            move = MathHelper.Max(game.Level.MoveLimit - game.Moves, 0);
            total = diamonds + time + move;
            // When the level was not user-loaded, a tenth of the subtotal is added, rounded by
            // Math.Round's default to-even rule: 245 gives 24.5, which rounds to 24.
            penalties = (game.Sources.IsUserLoaded) ? 0 : (int) Math.Round(total * 0.1);
            total += penalties;

            // Int32.MinValue marks a heading row that has no value column, and the heading is
            // drawn at 0.67 or 0.6 of its font size.
            AddText("Mission accomplished", Int32.MinValue, game.Sources.Fonts[FontType.MissionResult], Color.White, (game.Sources.IsUserLoaded) ? 0.67f : 0.6f);
            AddText("Diamond bonus", diamonds, font, Color.Silver, 1.0f);
            AddText("Time bonus", time, font, Color.Silver, 1.0f);
            AddText("Move bonus", move, font, Color.Silver, 1.0f);
            // The row is left out when the amount is zero, which covers user-loaded levels and
            // subtotals small enough to round to 0.
            if (penalties != 0)
            {
                AddText("No-load bonus", penalties, font, Color.Silver, 1.0f);
            }
            AddText("Total score", total, game.Sources.Fonts[FontType.Score], Color.Yellow, 1.0f);

            // Width is the widest label plus its value, both scaled. Height sums the row heights,
            // giving rows scaled below 1 an extra 25% of line height. Draw advances y with the
            // same formula, so the two must stay in step.
            float tableMaxWidth = TextRows.Max(f => (f.SizeText.X + f.SizeValue.X) * f.Scale);
            float sumHeight = TextRows.Sum(f => MathHelper.Max(f.SizeText.Y * f.Scale * ((f.Scale < 1.0f) ? 1.25f : 1.0f), f.SizeValue.Y * f.Scale));
            size = new Vector2(tableMaxWidth, sumHeight);

            tableProgress = 0.0f;
        }

        /// <summary>
        /// With Submit there are two columns, giving two rows of two buttons; without it there are
        /// three columns in one row. Submit or Next gets the first focus.
        /// </summary>
        public void CreateButtonsForm(bool canSubmit)
        {
            frmButtons = new Form(null, game.Sources);
            frmButtons.ShowBorder = false;
            frmButtons.Font = game.Sources.Fonts[FontType.GUI];
            btnMenu = new Button(game.Sources.TableButton, "Exit") { EnterClicked = true, BorderScale = 0.66f };
            btnRestart = new Button(game.Sources.TableButton, "Again") { EnterClicked = true, BorderScale = 0.66f };
            btnNext = new Button(game.Sources.TableButton, "Next") { EnterClicked = true, BorderScale = 0.66f };
            if (canSubmit)
            {
                btnSubmit = new Button(game.Sources.TableButton, "Submit") { EnterClicked = true, BorderScale = 0.66f };
            }

            frmButtons.AddControl(btnMenu);
            frmButtons.AddControl(btnRestart);
            frmButtons.AddControl(btnNext);
            if (canSubmit)
            {
                frmButtons.AddControl(btnSubmit);
            }

            frmButtons.CurrentContorl = (canSubmit) ? btnSubmit : btnNext;
            frmButtons.ColumnsMin = (byte)((canSubmit) ? 2 : 3);
            frmButtons.ColumnsMax = frmButtons.ColumnsMin;
            frmButtons.ColumnSpace = 16;
            frmButtons.LoadContent(game.Sources.SpriteBatch);

            // Each button row adds its caption height times 0.66 plus two border thicknesses times
            // 0.66. With Submit there are two rows and one Form.Space between them.
            buttonsHeight = (((canSubmit) ? 2 : 1) * frmButtons.TextScale * frmButtons.Font.MeasureString(btnMenu.Caption + btnRestart.Caption + btnNext.Caption).Y * 0.66f + ((canSubmit) ? 4 : 2) * btnMenu.BorderScale * game.Sources.TableButton.Texture.Rect.Height * 0.66f) + ((canSubmit) ? frmButtons.Space : 0);
            // Adds half the last row's height as a gap, then the buttons, minus 0.66 of the panel
            // texture height. size.Y is not reset, so every call adds to it again.
            size.Y += TextRows.Last().SizeText.Y * TextRows.Last().Scale * 0.5f + buttonsHeight - 0.66f * game.Sources.TableBig.Texture.Rect.Height;
        }

        public void RemoveSubmit()
        {
            // Four controls means Submit is present; otherwise a call changes nothing.
            if (frmButtons.Controls.Count != 4) return;
            frmButtons.Controls.Remove(btnSubmit);
            frmButtons.ColumnsMin = 3;
            frmButtons.ColumnsMax = 3;
            frmButtons.CurrentContorl = btnNext;
            btnSubmit = null;
            size.Y -= buttonsHeight;
            // The one-row height uses the same formula as CreateButtonsForm without Submit.
            buttonsHeight = frmButtons.TextScale * frmButtons.Font.MeasureString(btnMenu.Caption + btnRestart.Caption + btnNext.Caption).Y * 0.66f + 2 * btnMenu.BorderScale * game.Sources.TableButton.Texture.Rect.Height * 0.66f;
            size.Y += buttonsHeight;
        }

        public void Update(GameTime gameTime, KeysState keyState,TouchData touchs)
        {
            // Input reaches the buttons only once the panel is fully open. The frame that pushes
            // progress past 1 does not yet update them.
            if (tableProgress >= 1.0f)
            {
                tableProgress = 1.0f;
                frmButtons.Update(gameTime, keyState, touchs);
                return;
            }

            // Progress rises by elapsed seconds divided by 0.3. At 60 frames per second each step
            // is about 0.056, so the panel opens in about 18 frames.
            tableProgress += (float)(gameTime.ElapsedGameTime.TotalSeconds) / 0.3f;
        }

        public void Draw(GameTime gameTime,RectangleF view)
        {
            // Table.Draw returns the uniform scale it shrank by to fit the view, or 1. Sizes are
            // divided by Settings.Scale throughout.
            float scale = game.Sources.TableBig.Draw(game.Sources.SpriteBatch, view, size.X / game.Sources.Settings.Scale * tableProgress, size.Y / game.Sources.Settings.Scale * tableProgress, 0.95f);
            if (tableProgress < 1.0f)
            {
                return;
            }
            // Content is centered in the view, then raised by a third of the panel texture height.
            float x = view.X + (view.Width - scale * size.X / game.Sources.Settings.Scale) / 2;
            float y = view.Y + (view.Height - scale * size.Y / game.Sources.Settings.Scale) / 2 - (scale * 0.33f * game.Sources.TableBig.Texture.Rect.Height / game.Sources.Settings.Scale);
            foreach (var row in TextRows)
            {
                game.Sources.SpriteBatch.DrawString(row.Font, row.Text, new Vector2(x, y), row.FontColor, 0.0f, new Vector2(0, 0), row.Scale / game.Sources.Settings.Scale * scale, SpriteEffects.None, 0.951f);
                // Values are right-aligned to the panel's right edge, one layer step above their
                // label.
                if (row.Value > Int32.MinValue)
                {
                    game.Sources.SpriteBatch.DrawString(row.Font, row.ValueAsText, new Vector2(x + scale * size.X / game.Sources.Settings.Scale - scale * row.SizeValue.X / game.Sources.Settings.Scale, y), row.FontColor, 0.0f, new Vector2(0, 0), row.Scale / game.Sources.Settings.Scale * scale, SpriteEffects.None, 0.952f);
                }
                y += MathHelper.Max(row.SizeText.Y * row.Scale * ((row.Scale < 1.0f) ? 1.25f : 1.0f) * scale / game.Sources.Settings.Scale, row.SizeValue.Y * row.Scale * scale / game.Sources.Settings.Scale);
            }

            // Buttons start half a row height below the last row and span the panel width.
            frmButtons.Draw(gameTime, new RectangleF(x, y + scale * TextRows.Last().SizeText.Y * TextRows.Last().Scale * 0.5f / game.Sources.Settings.Scale, scale * size.X / game.Sources.Settings.Scale, scale * buttonsHeight / game.Sources.Settings.Scale));
        }

        /// <summary>
        /// Sizes are measured at the font's native size; the row's Scale is applied later, during
        /// layout and drawing.
        /// </summary>
        private void AddText(string text, int value, SpriteFont font, Color color, float scale)
        {
            TextRow row = new TextRow();
            row.Text = text;
            row.Value = value;
            row.Font = font;
            row.FontColor = color;
            row.Scale = scale;
            row.SizeText = font.MeasureString(text);
            if (row.Value > Int32.MinValue)
            {
                row.ValueAsText = value.ToString("N0");
                row.SizeValue = font.MeasureString(row.ValueAsText);
            }
            else
            {
                row.SizeValue = Vector2.Zero;
            }
            TextRows.Add(row);
        }
    }

    /// <summary>
    /// Holds one measured score line. For heading rows SizeValue is zero and ValueAsText stays
    /// null.
    /// </summary>
    class TextRow
    {
        public string Text;
        public int Value;           // Integer.MinValue is nerender.
        public string ValueAsText;
        public Vector2 SizeText;
        public Vector2 SizeValue;
        public SpriteFont Font;
        public Color FontColor;
        public float Scale;         // 1.0f is base surface
    }
}
