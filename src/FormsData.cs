/*
 * Runs the in-game pause menu and its settings dialog. Both forms and their button fields are
 * built lazily the first time MenuForm or SettingsForm is read. Update opens the menu on Exit or
 * back, passes input to currentForm, and turns clicks into either a FromResutl value or a switch
 * between forms. The settings controls edit gameData.Sources.Settings directly, so a copy is taken
 * on entry to let Cancel restore it, and OK persists the settings. FromResutl is reset at the
 * start of each Update, so callers read it after calling Update in the same frame.
 */
using System;
using Microsoft.Xna.Framework;
using MissionLib.Forms;
using MissionLib.Forms.Controls;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    public class FormsData
    {
        //forms data
        private Form menuForm, settingsForm, ScoreForm;
        /// <summary>
        /// The form being updated and drawn. It is null when no form is open, and Update forces it
        /// to null whenever FormShowed is false.
        /// </summary>
        public Form currentForm;

        GameData gameData;

        /// <summary>
        /// The menu buttons are assigned only inside CreateMenuForm, so they stay null until this
        /// getter has run once.
        /// </summary>
        Form MenuForm
        {
            get
            {
                if (menuForm == null)
                    CreateMenuForm();
                return menuForm;
            }
        }
        public Form SettingsForm
        {
            get
            {
                if (settingsForm == null)
                    CreateSettingsForm();
                return settingsForm;
            }
        }

        public FormsData(GameData gameData)
        {
            this.gameData = gameData;
        }

        public void Initialize() { }
        public void LoadContent(string contentFolder) { }
        public void UnloadContent() { }

        /// <summary>
        /// Seconds since ShowGameMenu. Resume is ignored until this passes 0.3. Resume is built
        /// with EscClicked, and Esc is also the key that opens the menu.
        /// </summary>
        float menuShowTime;
        /// <summary>
        /// Snapshot of the settings taken when the settings form opens. Cancel copies it back.
        /// </summary>
        GameSettings oldSettings;
        Button btnMenuResume, btnMenuSave, btnMenuLoad, btnMenuSettings, btnMenuRestart, btnMenuExit;
        Button btnSettingsOk, btnSettingsCancel, btnSettingsDefault;
        /// <summary>
        /// Set by ShowGameMenu and cleared when a menu button closes the menu.
        /// </summary>
        public bool FormShowed { get; private set; }
        /// <summary>
        /// Outcome of the latest Update. It is Restart, Exit, Save or Load only on the frame the
        /// menu closes with that button. Resume leaves it at None.
        /// </summary>
        public FromResutl FromResutl { get; private set; }

        public void ShowGameMenu()
        {
            this.currentForm = MenuForm;
            // Reading MenuForm on the previous line has already built the buttons. Each opening
            // moves focus to Exit, overriding the Resume focus set at creation.
            MenuForm.CurrentContorl = btnMenuExit;
            this.FormShowed = true;
            this.menuShowTime = 0;
        }

        public void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            //Showing Top Form
            if (currentForm == null)
            {
                // The menu opens only while the level is unfinished and the player is alive.
                if (keyState.Exit || touchs.BackButton)
                {
                    if (!gameData.Finish && !gameData.Player.IsDeath)
                    {
                        ShowGameMenu();
                        // Clearing the flags stops the press that opened the menu from also
                        // reaching the menu's own Update further down in this call.
                        keyState.Exit = false;
                        touchs.BackButton = false;
                    }
                }
            }

            //Processing forms
            if (!FormShowed)
                currentForm = null;

            FromResutl = FromResutl.None;
            if (currentForm != null)
            {
                // The form updates its controls first, so the Clicked flags checked below reflect
                // this frame's input.
                currentForm.Update(gameTime, keyState, touchs);

                //Game menu form
                if (currentForm == MenuForm)
                {
                    menuShowTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    //Resume /Exit / Restart
                    if (((btnMenuResume.Clicked && menuShowTime > 0.3f) || btnMenuRestart.Clicked || btnMenuExit.Clicked || btnMenuSave.Clicked || btnMenuLoad.Clicked))
                    {
                        if (btnMenuRestart.Clicked)
                            FromResutl = FromResutl.Restart;
                        if (btnMenuExit.Clicked)
                            FromResutl = FromResutl.Exit;
                        if (btnMenuSave.Clicked)
                            FromResutl = FromResutl.Save;
                        if (btnMenuLoad.Clicked)
                            FromResutl = FromResutl.Load;
                        // Closing clears the input flags and returns early, so the settings branch
                        // below is not reached with this frame's clicks.
                        currentForm = null;
                        FormShowed = false;
                        if (keyState.Exit) keyState.Exit = false;
                        if (keyState.Enter) keyState.Enter = false;
                        if (touchs.BackButton) touchs.BackButton = false;
                        return;
                    }

                    //Settings
                    else if (btnMenuSettings.Clicked)
                    {
                        // After switching, Update returns early. This keeps the settings form from
                        // handling the same click in this frame.
                        currentForm = SettingsForm;
                        SettingsForm.CurrentContorl = btnSettingsOk;
                        // CreateCopy gives a separate snapshot, so later edits to the live
                        // settings do not change oldSettings.
                        oldSettings = gameData.Sources.Settings.CreateCopy();
                        if (keyState.Enter) keyState.Enter = false;
                        currentForm.Showed();
                        return;
                    }
                }

                //Settings form
                if (currentForm == SettingsForm)
                {
                    //Defalut
                    if (btnSettingsDefault.Clicked)
                    {
                        // CopyFrom resets the values in place. The live settings object stays the
                        // one the form edits.
                        gameData.Sources.Settings.CopyFrom(new GameSettings());
                        currentForm.Showed();
                    }

                    //Back
                    if (btnSettingsOk.Clicked || btnSettingsCancel.Clicked)
                    {
                        // Cancel restores the snapshot, while OK keeps the edited values and saves
                        // them before returning to the menu.
                        if (btnSettingsCancel.Clicked)
                            gameData.Sources.Settings.CopyFrom(oldSettings);
                        currentForm = MenuForm;
                        if (keyState.Exit) keyState.Exit = false;
                        if (keyState.Enter) keyState.Enter = false;
                        if (touchs.BackButton) touchs.BackButton = false;
                        if (btnSettingsOk.Clicked)
                            gameData.Sources.Scores.SaveSettings(gameData.Sources.Settings);
                        currentForm.Showed();
                    }
                }
            }
        }
        public void Draw(GameTime gameTime, RectangleF view)
        {
            if (currentForm != null)
                currentForm.Draw(gameTime, view);
        }

        /// <summary>
        /// Builds a two-column menu of six buttons, focuses Resume, and calls LoadContent only
        /// after all controls have been added.
        /// </summary>
        private void CreateMenuForm()
        {
            menuForm = new Form(gameData.Sources.TableBorder, gameData.Sources);
            menuForm.ShowBorder = true;
            menuForm.ColumnsMax = 2;
            menuForm.Font = gameData.Sources.Fonts[FontType.GUI];

            btnMenuResume = new Button(gameData.Sources.TableButton, "Resume game") { EscClicked = true };
            btnMenuSave = new Button(gameData.Sources.TableButton, "Save");
            btnMenuLoad = new Button(gameData.Sources.TableButton, "Load");
            btnMenuSettings = new Button(gameData.Sources.TableButton, "Settings");
            btnMenuRestart = new Button(gameData.Sources.TableButton, "Restart mission");
            btnMenuExit = new Button(gameData.Sources.TableButton, "Exit");
            menuForm.AddControl(btnMenuResume);
            menuForm.AddControl(btnMenuSave);
            menuForm.AddControl(btnMenuLoad);
            menuForm.AddControl(btnMenuSettings);
            menuForm.AddControl(btnMenuRestart);
            menuForm.AddControl(btnMenuExit);

            menuForm.CurrentContorl = btnMenuResume;
            menuForm.LoadContent(gameData.Sources.SpriteBatch);
        }
        private void CreateSettingsForm()
        {
            settingsForm = new Form(gameData.Sources.TableBorder, gameData.Sources);
            settingsForm.ShowBorder = true;
            settingsForm.Font = gameData.Sources.Fonts[FontType.GUI];
            // The form edits the live settings object. The second string passed to each Trackbar
            // and Checkbox matches a settings member name, such as Speed, which
            // GameData.SpeedSecondsPerCell reads.
            settingsForm.EditedObject = gameData.Sources.Settings;

            settingsForm.AddControl(new Trackbar("Speed", "Speed", gameData.Sources.DataTextures[DataTexture.Trackbar], 0.2f, 3, 140));
            settingsForm.AddControl(new Checkbox("Show menu", "ShowItemsMenu", gameData.Sources.DataTextures[DataTexture.Checkbox]) { Origin = new Vector2(42, 76) });
            settingsForm.AddControl(new Checkbox("Menu position", "ItemsMenuIsDown", gameData.Sources.DataTextures[DataTexture.CheckboxArrow]) { Rotation = (float)(Math.PI), EffectChecked = SpriteEffects.FlipVertically });
            settingsForm.AddControl(new Trackbar("Menu size", "ItemsMenuScale", gameData.Sources.DataTextures[DataTexture.Trackbar], 0.2f, 1, 80));

            settingsForm.AddControl(new Checkbox("Sound", "Sound", gameData.Sources.DataTextures[DataTexture.Checkbox]) { Origin = new Vector2(42, 76) });
            settingsForm.AddControl(new Trackbar("Volume", "SoundVolume", gameData.Sources.DataTextures[DataTexture.Trackbar], 0f, 1, 100));
            
            settingsForm.AddControl(new Trackbar("Size", "Scale", gameData.Sources.DataTextures[DataTexture.Trackbar], 0.4f, 2, 80));

            settingsForm.AddControl(new Checkbox("Touch controls", "ShowTouchControls", gameData.Sources.DataTextures[DataTexture.Checkbox]) { Origin = new Vector2(42, 76) });
            settingsForm.AddControl(new Checkbox("Joystick side", "JoistickIsRight", gameData.Sources.DataTextures[DataTexture.CheckboxArrow]) { Rotation = (float)(Math.PI / 2), EffectChecked = SpriteEffects.FlipVertically });
            settingsForm.AddControl(new Trackbar("Joy. size", "JoystickScale", gameData.Sources.DataTextures[DataTexture.Trackbar], 0.1f, 1, 180));
            
            // An EmptyControl takes a slot in the control list ahead of the OK, Cancel and Default
            // buttons.
            settingsForm.AddControl(new EmptyControl());
            
            btnSettingsOk = new Button(gameData.Sources.TableButton, "OK") { EnterClicked = true, BorderScale = 0.66f };
            btnSettingsCancel = new Button(gameData.Sources.TableButton, "Cancel") { EscClicked = true, BorderScale = 0.66f };
            btnSettingsDefault = new Button(gameData.Sources.TableButton, "Default") { EscClicked = true, BorderScale = 0.66f };
            settingsForm.AddControl(btnSettingsOk);
            settingsForm.AddControl(btnSettingsCancel);
            settingsForm.AddControl(btnSettingsDefault);

            settingsForm.CurrentContorl = btnSettingsOk;
            
            settingsForm.ColumnsMax = 2;

            // Content loads last, after every control has been added.
            settingsForm.LoadContent(gameData.Sources.SpriteBatch);
        }
    }
}
