/*
 * Settings screen that edits a copy of the live settings. RestartGame takes the form's settings
 * object, copies it into editedSettings, sets the live Scale to 1 and points the form at the copy.
 * Ok copies the edits back and saves them, Cancel restores the old scale, and Default refills the
 * copy from new GameSettings; both Ok and Cancel return the form to the live object and switch to
 * the main menu. Draw renders the form with a rotated title to its left.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using MissionLib.Forms;
using MissionLib.Forms.Controls;

namespace MissionLib
{
    public class SettingsGame : GameMenuBase
    {
        /// <summary>
        /// Assigned outside this class; it must hold buttons captioned ok, cancel and default in
        /// any letter case, which LoadContent finds by lower-cased caption.
        /// </summary>
        public Form SettingsForm;

        Button btnSettingsOk;
        Button btnSettingsCancel;
        Button btnSettingsDefault;

        /// <summary>
        /// Restored on Cancel, because RestartGame sets the live Scale to 1 while the screen is
        /// open; on Ok the copy's Scale, taken before that change, overwrites it.
        /// </summary>
        float oldScale;
        GameSettings editedSettings;
        GameSettings gameSettings;

        public override void Initialize()
        {
            editedSettings = new GameSettings();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            btnSettingsOk = SettingsForm.Controls.FirstOrDefault(f =>
                f is Button && f.Caption.ToLower() == "ok") as Button;
            btnSettingsCancel = SettingsForm.Controls.FirstOrDefault(f =>
                f is Button && f.Caption.ToLower() == "cancel") as Button;
            btnSettingsDefault = SettingsForm.Controls.FirstOrDefault(f =>
                f is Button && f.Caption.ToLower() == "default") as Button;
        }

        public override void UnloadContent()
        {
        }

        public override void RestartGame(object parameters)
        {
            base.RestartGame(parameters);
            gameSettings = (GameSettings)SettingsForm.EditedObject;
            oldScale = gameSettings.Scale;
            // The copy is taken before Scale is set to 1, so it keeps the real scale.
            editedSettings.CopyFrom(gameSettings);
            gameSettings.Scale = 1f;
            SettingsForm.EditedObject = editedSettings;
            SettingsForm.Showed();

            SettingsForm.CurrentContorl = btnSettingsOk;
        }

        public override void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            base.Update(gameTime, keyState, touchs);
            SettingsForm.Update(gameTime, keyState, touchs);

            // Resets only the copy; Showed refreshes the form to the default values.
            if (btnSettingsDefault.Clicked)
            {
                editedSettings.CopyFrom(new GameSettings());
                SettingsForm.Showed();
            }

            if (btnSettingsOk.Clicked || btnSettingsCancel.Clicked)
            {
                if (btnSettingsCancel.Clicked)
                    gameSettings.Scale = oldScale;
                if (btnSettingsOk.Clicked)
                    gameSettings.CopyFrom(editedSettings);

                SettingsForm.EditedObject = gameSettings;

                // Cleared so the press that closed the form is not acted on again after the
                // switch.
                if (keyState.Exit) keyState.Exit = false;
                if (keyState.Enter) keyState.Enter = false;

                if (btnSettingsOk.Clicked)
                    Sources.Scores.SaveSettings(Sources.Settings);

                SwitchGameTo = GameType.MainMenu;
                SwitchGame = true;
                return;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Sources.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend,
                SamplerState.PointClamp, null, null, null, TransformationMatrix);

            Sources.Graphics.GraphicsDevice.Clear(Color.Black);
            #region Data

            string dataText = "Settings";
            var dataSize = GuiFont.MeasureString(dataText);

            // The title height is fitted to DataMargin; e.g. DataMargin 70 and text height 40 give
            // scale 2.5 and offset 2.5*40*0.75+35=110.
            float dataScale = DataMargin * 5f / 7f / (dataSize.Y / 2f);
            float dataPos = dataScale * dataSize.Y * 3f / 4f + DataMargin / 2f;

            #endregion Data

            var view = ViewRect;

            SettingsForm.Draw(gameTime, new RectangleF(view.X + view.Width / 100f,
                view.Y, 
                view.Width / 100f * 98f, view.Height));

            // If the form leaves less room on its left than that offset, the title shrinks to fit
            // the gap.
            if (SettingsForm.LastFormRect.X < dataPos)
            {
                dataScale = SettingsForm.LastFormRect.X / dataSize.Y;
                dataPos = SettingsForm.LastFormRect.X;
            }

            // Rotated a quarter turn counter-clockwise and placed at the bottom of DataRect, left
            // of the form.
            Sources.SpriteBatch.DrawString(GuiFont, dataText,
                new Vector2(SettingsForm.LastFormRect.X - dataPos,
                DataRect.Y + DataRect.Height),
                Color.White, -(float)Math.PI / 2f, Vector2.Zero, dataScale,
                SpriteEffects.None, 1F);

            Sources.SpriteBatch.End();
        }

        public override void SaveState(System.IO.StreamWriter stream)
        {
            SettingsForm.SaveState(stream);
        }

        public override void LoadState(System.IO.StreamReader stream)
        {
            // A load that lands here from another screen skips the switch's RestartGame, which
            // puts the form on the copy; on this screen the form is on it already.
            if (SettingsForm.EditedObject != editedSettings)
                RestartGame(null);
            // Runs after the form points at the copy, so loaded values go into the copy.
            SettingsForm.LoadState(stream);
        }
    }
}
