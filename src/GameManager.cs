/*
 * Hosts every screen of the game and routes updates, drawing, state saving and lifecycle calls to
 * whichever screen `Current` selects. All screens are built in the constructor and share one
 * `SourcesData`, so fonts, textures, settings and scores loaded once here are visible to each of
 * them. A screen requests a change by setting its own `SwitchGame` and `SwitchGameTo`. `Update`
 * then retires that screen, picks the target, discards the keys and touches that caused the
 * switch, restarts the target with the old screen's `ExitParams`, and runs it once in the same
 * frame. Saved state begins with the current screen's name, and loading reads the same sequence
 * back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO;
using MissionLib.Levels;
using MissionLib.Menu;

namespace MissionLib
{
    public class GameManager : GameBase
    {
        private LevelsMenu levels;
        private MainGame mainGame;
        private MainMenu mainMenu;
        private SettingsGame settingsGame;
        private ItemsGame itemsGame;
        private TextScreen creditsGame;
        private SyncGame synchronizeGame;
        private TextScreen scores;
        private TextScreen controls;

        /// <summary>
        /// Selects the active screen; only `Update`, `LoadState` and this class change it.
        /// </summary>
        public GameType Current
        {
            get;
            private set;
        }

        /// <summary>
        /// Maps `Current` to its screen instance. Any value without a case here, such as
        /// `GameType.Exit`, yields null, so `Update`, `Draw`, `Active` and `Deactive` then do
        /// nothing for the screen.
        /// </summary>
        private GameBase CurrentGame
        {
            get
            {
                switch(Current)
                {
                    case GameType.LevelsMenu: return levels;
                    case GameType.MainGame: return mainGame;
                    case GameType.MainMenu: return mainMenu;
                    case GameType.SettimgsGame: return settingsGame;
                    case GameType.Credits: return creditsGame;
                    case GameType.Items: return itemsGame;
                    case GameType.Synchronize: return synchronizeGame;
                    case GameType.Scores: return scores;
                    case GameType.Controls: return controls;
                    default: return null;
                }
            }
        }

        public GameManager()
        {
            // Created before the screens so that each initializer below receives the same shared
            // instance.
            Sources = new SourcesData();

            Current = GameType.MainMenu;

            mainMenu = new MainMenu { Sources = this.Sources };
            mainGame = new MainGame { Sources = Sources };
            levels = new LevelsMenu { Sources = this.Sources };
            settingsGame = new SettingsGame { Sources = this.Sources };
            creditsGame = new TextScreen { Sources = Sources };
            synchronizeGame = new SyncGame { Sources = Sources };
            scores = new TextScreen { Sources = Sources };
            controls = new TextScreen { Sources = Sources };
            itemsGame = new ItemsGame { Sources = Sources };
        }

        public override void Initialize()
        {
            mainMenu.Initialize();
            levels.Initialize();
            mainGame.Initialize();
            settingsGame.Initialize();
            creditsGame.Initialize();
            synchronizeGame.Initialize();
            itemsGame.Initialize();
            scores.Initialize();
            controls.Initialize();
        }

        public override void LoadContent()
        {
            // Settings are loaded before any screen loads content, so screens can read them during
            // their own `LoadContent`.
            Sources.Scores.LoadSettings(Sources.Settings);

            // Fonts, textures and sounds must be in `Sources` before the screens load, because
            // `TextScreen.LoadContent` reads `Sources.Fonts`.
            Loader.LoadDataTextures(Sources, "menu", "textures");
            Loader.LoadAllFonts(Sources, "fonts", "fonts");
            Loader.LoadSounds(Sources, "sounds", "sounds");

            Sources.Scores.LoadApplicationRate();

            mainGame.LoadContent();
            mainMenu.LoadContent();
            levels.LoadContent();
            itemsGame.LoadContent();

            // Must follow `mainGame.LoadContent`, since the form is read from data that `mainGame`
            // fills while loading.
            settingsGame.SettingsForm = mainGame.gameData.Forms.SettingsForm;
            settingsGame.LoadContent();

            // `Text` is set before `LoadContent` because `TextScreen.LoadContent` parses the
            // `{...}` tokens in it and rewrites it.
            creditsGame.Header = "About Mission game";
            creditsGame.Text = Sources.LoadText("texts", "About");
            creditsGame.LoadContent();

            synchronizeGame.Header = "Synchronize";
            synchronizeGame.Text = Sources.LoadText("texts", "Synchronize");
            synchronizeGame.LoadContent();

            scores.Header = "Scores";
            scores.Text = Sources.LoadText("texts", "Scores");
            // Shrinks the text below the `TextScreen` default of 0.4, giving 0.4 × 0.9 = 0.36 for
            // these two longer pages.
            scores.FontScale *= 0.9f;
            scores.LoadContent();

            controls.Header = "Controls";
            controls.Text = Sources.LoadText("texts", "Controls");
            controls.FontScale *= 0.9f;
            controls.LoadContent();
        }

        public override void UnloadContent()
        {
            mainMenu.UnloadContent();
            levels.UnloadContent();
            mainGame.UnloadContent();
            settingsGame.UnloadContent();
            creditsGame.UnloadContent();
            synchronizeGame.UnloadContent();
            itemsGame.UnloadContent();
            scores.UnloadContent();
            controls.UnloadContent();
        }

        /// <summary>
        /// These flags record whether the key was already down on the previous frame. They let a
        /// held key pass through as pressed only on its first frame.
        /// </summary>
        private bool exitPressed = false;
        private bool enterPressed = false;
        private bool spacePressed = false;

        /// <summary>
        /// The last screen size that was propagated. `Update` compares against it to detect a
        /// change without an explicit event.
        /// </summary>
        private int lastViewWidth;
        private int lastViewHeight;

        public override void ResolutionChanged()
        {
            // Recorded first so that the comparison in `Update` stops firing once the change has
            // been handled.
            lastViewWidth = Sources.ScreenWidth;
            lastViewHeight = Sources.ScreenHeight;
            base.ResolutionChanged();

            mainMenu.ResolutionChanged();
            levels.ResolutionChanged();
            mainGame.ResolutionChanged();
            settingsGame.ResolutionChanged();
            creditsGame.ResolutionChanged();
            synchronizeGame.ResolutionChanged();
            itemsGame.ResolutionChanged();
            scores.ResolutionChanged();
            controls.ResolutionChanged();
        }

        public override void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            // Applies a switch requested on the manager itself, as opposed to one requested by a
            // child screen, which is handled further down.
            if (SwitchGame)
            {
                Current = SwitchGameTo;
                SwitchGame = false;
            }

            if (Sources.ScreenWidth != lastViewWidth || Sources.ScreenHeight != lastViewHeight)
            {
                ResolutionChanged();
            }

            // Edge detection: if Exit is held for three frames, the first frame passes `Exit` as
            // true and sets `exitPressed`. The next two frames clear it, and releasing the key
            // resets the flag. Enter and Space below work the same way.
            if(keyState.Exit)
            {
                if (exitPressed)
                    keyState.Exit = false;
                exitPressed = true;
            }
            else
                exitPressed = false;
            if (keyState.Enter)
            {
                if (enterPressed)
                    keyState.Enter = false;
                enterPressed = true;
            }
            else
                enterPressed = false;
            if (keyState.Space)
            {
                if (spacePressed)
                    keyState.Space = false;
                spacePressed = true;
            }
            else
                spacePressed = false;

            base.Update(gameTime, keyState, touchs);

            if(CurrentGame != null)
            {
                CurrentGame.Update(gameTime, keyState, touchs);

                // The flag is cleared before anything else so the switch is handled once.
                // `ExitParams` is read before `ExitGame` in case exiting alters it.
                if(CurrentGame.SwitchGame)
                {
                    CurrentGame.SwitchGame = false;

                    object param = CurrentGame.ExitParams;
                    CurrentGame.ExitGame();

                    // After this assignment `CurrentGame` refers to the new screen. When the
                    // target is Exit, no restart occurs and the now-null screen is skipped from
                    // then on.
                    Current = CurrentGame.SwitchGameTo;
                    if (Current != GameType.Exit)
                    {
                        // Consumes the input that triggered the switch and marks those keys as
                        // held. This stops the new screen from reacting to the same press in its
                        // extra update below, and the held-flag keeps it from firing again on the
                        // next frames.
                        if(keyState.Exit)
                        {
                            keyState.Exit = false;
                            exitPressed = true;
                        }
                        if(keyState.Enter)
                        {
                            keyState.Enter = false;
                            enterPressed = true;
                        }
                        if(keyState.Space)
                        {
                            keyState.Space = false;
                            spacePressed = true;
                        }
                        if(touchs.BackButton)
                        {
                            touchs.BackButton = false;
                        }
                        touchs.Touchs.Clear();

                        // The new screen is restarted with the old screen's exit parameters and
                        // updated immediately, so it is current and laid out before the next
                        // `Draw`.
                        CurrentGame.RestartGame(param);

                        CurrentGame.Update(gameTime, keyState, touchs);
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (CurrentGame != null)
                CurrentGame.Draw(gameTime);
        }

        public override void SaveState(StreamWriter stream)
        {
            // Nothing is saved after exit, so a later `LoadState` sees an empty stream and keeps
            // the default main menu.
            if (Current == GameType.Exit) return;

            // Writes the enum name, which `LoadState` parses back case-insensitively.
            stream.WriteLine(Current);

            // The main menu's state is written separately only when it is not itself current;
            // otherwise the final `CurrentGame.SaveState` covers it.
            if (Current != GameType.MainMenu)
                mainMenu.SaveState(stream);

            // The levels menu's state is kept while a level is being played, so returning to it
            // restores its position.
            if (Current == GameType.LevelsMenu || Current == GameType.MainGame)
                levels.SaveState(stream);

            CurrentGame.SaveState(stream);
        }

        /// <summary>
        /// Reads the exact sequence `SaveState` writes, with the same conditions in the same order.
        /// Changing one method without the other misaligns the stream.
        /// </summary>
        public override void LoadState(StreamReader stream)
        {
            if (stream.EndOfStream) return;

            Current = (GameType)Enum.Parse(typeof(GameType), stream.ReadLine(), true);

            if (Current != GameType.MainMenu)
                mainMenu.LoadState(stream);

            if (Current == GameType.LevelsMenu || Current == GameType.MainGame)
                levels.LoadState(stream);

            CurrentGame.LoadState(stream);
        }

        public override void Active()
        {
            base.Active();

            if (CurrentGame != null)
                CurrentGame.Active();
        }

        public override void Deactive()
        {
            base.Deactive();

            if (CurrentGame != null)
                CurrentGame.Deactive();
        }
    }
}
