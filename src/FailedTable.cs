/*
 * Shows a "Mission failed" panel that grows from nothing to full size, then draws its title with a
 * row of buttons beneath. The constructor measures the title and the button row once and keeps the
 * panel size in unscaled units. On the first call after TableProgress is zero, Update adds or
 * removes the Load button depending on whether a saved game exists, picks the matching width, then
 * advances TableProgress. Draw scales the panel by TableProgress and draws the title and buttons
 * only once it reaches 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MissionLib.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using MissionLib.Forms.Controls;

namespace MissionLib
{
    public class FailedTable
    {
        GameData game;
        public float TableProgress;
        /// <summary>
        /// Full panel size before screen scaling: width from the title, height from the title plus
        /// the button row.
        /// </summary>
        Vector2 size;
        public Form frmButtons;
        public Button btnMenu;
        public Button btnRestart;
        public Button btnLoad;
        float buttonsHeight;
        string text;
        SpriteFont font;
        /// <summary>
        /// Panel widths for a two-button row (the title width) and a three-button row (1.4 times
        /// wider); Update chooses between them.
        /// </summary>
        float sizeX2;
        float sizeX3;

        public FailedTable(GameData game)
        {
            this.game = game;
            text = "Mission failed";
            font = game.Sources.Fonts[FontType.MissionResult];
            size = font.MeasureString(text);
            // Adds a quarter of the title height as space before the buttons.
            size.Y = size.Y * 1.25f;
            sizeX2 = size.X;
            sizeX3 = size.X * 1.4f;
            frmButtons = new Form(null, game.Sources);
            frmButtons.ShowBorder = false;
            frmButtons.Font = game.Sources.Fonts[FontType.GUI];
            btnMenu = new Button(game.Sources.TableButton, "Exit") { EnterClicked = true, BorderScale = 0.66f };
            btnRestart = new Button(game.Sources.TableButton, "Try again") { EnterClicked = true, BorderScale = 0.66f };
            btnLoad = new Button(game.Sources.TableButton, "Load") { EnterClicked = true, BorderScale = 0.66f };
            frmButtons.AddControl(btnMenu);
            frmButtons.AddControl(btnRestart);
            frmButtons.CurrentContorl = btnRestart;
            // Two fixed columns keep both buttons on one row; Update switches to three when Load
            // is shown.
            frmButtons.ColumnsMin =  2;
            frmButtons.ColumnsMax = frmButtons.ColumnsMin;
            frmButtons.ColumnSpace = 16;
            frmButtons.LoadContent(game.Sources.SpriteBatch);
            // Row height is the caption text height at the form's text scale, shrunk by 0.66, plus
            // the button texture's border on top and bottom, each scaled by BorderScale and 0.66.
            // Measuring both captions joined gives a height that covers either one.
            buttonsHeight = frmButtons.TextScale * frmButtons.Font.MeasureString(btnMenu.Caption + btnRestart.Caption).Y * 0.66f + (2 * btnMenu.BorderScale * game.Sources.TableButton.Texture.Rect.Height * 0.66f);
            size.Y += buttonsHeight;

            TableProgress = 0;
        }

        public void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            if (TableProgress < 1)
            {
                // Runs once per opening, so the Load button follows the latest saved state each
                // time the panel is shown.
                if (TableProgress == 0)
                {

                    if (game.Saved && !frmButtons.Controls.Contains(btnLoad))
                    {
                        frmButtons.AddControl(btnLoad);
                    }
                    if (!game.Saved && frmButtons.Controls.Contains(btnLoad))
                    {
                        frmButtons.Controls.Remove(btnLoad);
                    }
                    frmButtons.ColumnsMin = game.Saved ? (byte)3 : (byte)2;
                    frmButtons.ColumnsMax = frmButtons.ColumnsMin;
                    // Focus never starts on Load: it is moved to Try again whether Load was just
                    // removed or kept.
                    if(frmButtons.CurrentContorl == btnLoad)
                    {
                        frmButtons.CurrentContorl = btnRestart;
                    }
                    size.X = game.Saved ? sizeX3 : sizeX2;
                }
                // Dividing by 0.3 opens the panel in 0.3 seconds of game time; at 60 frames per
                // second each step adds about 0.056, so it takes about 18 frames.
                TableProgress += (float)gameTime.ElapsedGameTime.TotalSeconds / 0.3f;
            }
            else
            {
                // The last step can pass 1, for example reaching 1.04; this snaps it to exactly 1
                // on the next call.
                TableProgress = 1;
            }
            // Buttons are updated even while the panel is still opening.
            frmButtons.Update(gameTime, keyState, touchs);
        }

        public void Draw(GameTime gameTime, RectangleF view)
        {
            // Width and height are divided by the settings scale and multiplied by TableProgress,
            // so the panel grows from zero. TableBig.Draw returns the scale used for the rest of
            // the layout.
            var scale = game.Sources.TableBig.Draw(game.Sources.SpriteBatch, view, size.X / game.Sources.Settings.Scale * TableProgress, size.Y / game.Sources.Settings.Scale * TableProgress, 0.95f);
            if (TableProgress < 1)
            {
                return;
            }
            // Top-left corner that centres the full-size panel in view.
            float dx = view.X + (view.Width - scale * size.X / game.Sources.Settings.Scale) / 2;
            float dy = view.Y + (view.Height - scale * size.Y / game.Sources.Settings.Scale) / 2;
            var txtSize = scale * size.X / game.Sources.Settings.Scale;
            // The title is centred horizontally within the panel width txtSize.
            var textWidth = font.MeasureString(text).X * scale / game.Sources.Settings.Scale;
            game.Sources.SpriteBatch.DrawString(
                font, text,
                new Vector2(dx + ((txtSize - textWidth) / 2), dy),
                Color.White,
                0,
                Vector2.Zero,
                scale / game.Sources.Settings.Scale,
                SpriteEffects.None,
                0.951f);
            float addWidth = 0;
            // With three buttons, the button area is widened on both sides by a third of the
            // TableBig texture height at the current scale.
            if (frmButtons.Controls.Contains(btnLoad))
            {
                addWidth = game.Sources.TableBig.Texture.Rect.Height * scale * 0.33f;
            }
            // The button area starts buttonsHeight above the panel's bottom edge, below the title.
            frmButtons.Draw(gameTime, new RectangleF(dx - addWidth, dy + ((size.Y - buttonsHeight) * scale / game.Sources.Settings.Scale), (txtSize + (2 * addWidth)), (scale * buttonsHeight / game.Sources.Settings.Scale)));
        }
    }
}
