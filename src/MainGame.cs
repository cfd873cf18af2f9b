/*
 * Runs one level of play. LoadContent loads textures, items and forms once, and RestartGame or
 * LoadState loads a level from a file. Each Update first handles forms, then pause, then the
 * finish and death tables, and only then advances the player, sprites, growth transformations and
 * looping item sounds, so a shown form or pause freezes the world before anything moves. Draw
 * builds a camera matrix that follows the player, keeps level edges on screen under four screen
 * rotations, and fills the view rectangle that Update reuses for touch offsets. SaveState and
 * LoadState write and read the same fields in the same order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    public class MainGame : GameBase
    {
        /// <summary>
        /// Shared state of the running level; Initialize links it and Sources to each other, so
        /// code holding either one can reach the other.
        /// </summary>
        internal GameData gameData;
        /// <summary>
        /// Set from the RestartGame parameter or read back by LoadState; LoadLevel always reloads
        /// from it, so every restart after death or finish replays the same file.
        /// </summary>
        string LevelFile = null;

        Joystick joystick;
        FailedTable failedTable;
        /// <summary>
        /// firstGameUpdate is set by every LoadLevel, and firstGameUpdateTotal only by RestartGame;
        /// both are cleared only when an Update runs to its end, so early returns keep them set for
        /// the next frame.
        /// </summary>
        bool firstGameUpdate = false, firstGameUpdateTotal = false;

        /// <summary>
        /// scoreSaved makes a finish record its score once; canSubmit decides whether the submit
        /// button is offered; submitting stays true while an upload result is awaited across
        /// frames.
        /// </summary>
        bool scoreSaved = false;
        bool canSubmit = false;
        bool submitting = false;

        bool Pause = false;
        /// <summary>
        /// Last seen state of the pause key, so a held key toggles Pause once, on the frame the key
        /// goes down.
        /// </summary>
        bool pausePressed = false;

        ScoreTable scoreTable;

        /// <summary>
        /// gameData must exist and be linked to Sources before the forms are initialized.
        /// </summary>
        public override void Initialize()
        {
            gameData = new GameData();
            Sources.GameData = gameData;
            gameData.Sources = Sources;
            gameData.Forms.Initialize();
        }

        /// <summary>
        /// Textures load before the items that use them; the three tables and every sound take the
        /// shared settings, and the failed table and message dialog are built after the form
        /// content is loaded.
        /// </summary>
        public override void LoadContent()
        {
            Loader.LoadItemsTextures(Sources, "textures", "textures");
            Loader.LoadItems(gameData, "items", "items");
            gameData.ItemsMenu = new ItemsMenu(gameData);

            joystick = new Joystick(Sources);
            
            Sources.TableBig = new Table(Sources.DataTextures[DataTexture.TableBig]);
            Sources.TableBorder = new Table(Sources.DataTextures[DataTexture.FormBorder]);
            Sources.TableButton = new Table(Sources.DataTextures[DataTexture.ButtonBorder]);

            foreach (var sound in Sources.Sounds.Values)
                sound.Settings = Sources.Settings;

            gameData.Forms.LoadContent(ContentFolder);            

            failedTable = new FailedTable(gameData);
            Sources.MessageDialog = new MsgDialog(gameData);
        }

        /// <summary>
        /// The parameter must be the level file path as a string, or the cast throws. The tables
        /// get their settings back here because ExitGame clears them.
        /// </summary>
        public override void RestartGame(object parameters)
        {
            base.RestartGame(parameters);
            LevelFile = (string)parameters;

            Sources.TableBig.Settings = Sources.Settings;
            Sources.TableBorder.Settings = Sources.Settings;
            Sources.TableButton.Settings = Sources.Settings;
            LoadLevel(false);
            gameData.ResetStartSignsOfAllSounds();
            firstGameUpdateTotal = true;
        }

        /// <summary>
        /// Resets everything a level run counts, so restart, reload and first start all begin from
        /// the same state; isLoadState is passed straight to the loader.
        /// </summary>
        private void LoadLevel(bool isLoadState)
        {
            firstGameUpdate = true;
            // Reset before the loader runs so each load starts this counter from zero.
            gameData.UuidGenerator = 0;
            
            Loader.LoadItems(gameData);
            Loader.LoadLevel(gameData, LevelFile, isLoadState);

            gameData.Moves = 0;
            gameData.Time = TimeSpan.Zero;
            gameData.Property = new PlayerProperty();
            gameData.Finish = false;
            gameData.Saved = false;
            // A text still showing from the level left would hold this one.
            gameData.CurrentText = null;
            // Dropped so the finish branch of Update builds a fresh table for the new run.
            scoreTable = null;

            failedTable.TableProgress = 0f;

            scoreSaved = false;
            canSubmit = false;
            submitting = false;
            Pause = false;

            // LoadState sets this again from the stream after LoadLevel returns.
            Sources.IsUserLoaded = false;
        }

        /// <summary>
        /// Drops the level's references; RestartGame and LoadState reattach the table settings
        /// before the next run.
        /// </summary>
        public override void ExitGame()
        {
            gameData.GrowthItems.Clear();
            gameData.Map = null;
            gameData.Player = null;
            gameData.Property = null;
            gameData.Sprites.Clear();
            Sources.TableBig.Settings = null;
            Sources.TableBorder.Settings = null;
            Sources.TableButton.Settings = null;
            submitting = false;
        }

        /// <summary>
        /// Pauses only a run still in play, so a finished level or dead player keeps showing its
        /// table instead of the pause text.
        /// </summary>
        public override void Deactive()
        {
            base.Deactive();
            StopAllSounds();
            if (!gameData.Finish && !gameData.Player.IsDeath)
                Pause = true;
        }

        public override void UnloadContent()
        {
            StopAllSounds();
            gameData.Forms.UnloadContent();
        }

        /// <summary>
        /// Stored in gameData, so the level state and this screen read one value.
        /// </summary>
        public override int FPS
        {
            get { return gameData.FPS; }
            protected set { gameData.FPS = value; }
        }

        public override void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            base.Update(gameTime, keyState, touchs);

            // The cursor is shown only while a form or the finish table needs pointing.
            touchs.ShowCursor = gameData.Forms.FormShowed || gameData.Finish;

            // The last argument enables joystick input only while the player can act: no form
            // shown, player alive, level not finished.
            joystick.Update(gameTime, keyState, touchs,
                !gameData.Forms.FormShowed && !gameData.Player.IsDeath && !gameData.Finish);

            if (touchs.Touchs.Count > 0 ||
                touchs.MultiTouchs.Count > 0)
            {
                // view holds the world rectangle from the last Draw, so touch positions are mapped
                // with the camera the player saw.
                touchs.Offset.X = view.X;
                touchs.Offset.Y = view.Y;
                touchs.Scale = Sources.Settings.Scale;
            }

            if (Sources.Settings.ShowItemsMenu)
            {
                // An odd Rotation means the screen is turned a quarter turn, so the menu's width
                // comes from the screen height; for example Rotation 1 or 3 uses ScreenHeight.
                if (Rotation % 2 == 1)
                    gameData.ItemsMenu.viewWidth = Sources.ScreenHeight;
                else
                    gameData.ItemsMenu.viewWidth = Sources.ScreenWidth;
                gameData.ItemsMenu.Update(gameTime);
            }

            // Forms update before anything else so their result is known on this frame.
            gameData.Forms.Update(gameTime, keyState, touchs);

            // While a form is up it replaces the pause overlay, sounds stop and the world does not
            // advance.
            if (gameData.Forms.FormShowed)
            {
                Pause = false;
                StopAllSounds();
                return;
            }

            // After a form closes, Restart reloads the level, Save and Load go through Scores, and
            // Exit leaves for the level menu with ExitParams null; Continue falls through to
            // normal play.
            if (gameData.Forms.FromResutl != FromResutl.Continue)
            {
                if (gameData.Forms.FromResutl == FromResutl.Restart)
                {
                    LoadLevel(false);
                    return;
                }
                else if (gameData.Forms.FromResutl == FromResutl.Save)
                {
                    Sources.Scores.SaveGame(true);
                    return;
                }
                else if (gameData.Forms.FromResutl == FromResutl.Load)
                {
                    Sources.Scores.LoadGame(true);
                    return;
                }
                else if (gameData.Forms.FromResutl == FromResutl.Exit)
                {
                    ExitParams = null;
                    SwitchGameTo = GameType.LevelsMenu;
                    SwitchGame = true;
                    return;
                }
            }

            // Pause toggles on the pause key's press; while paused any other key resumes, and if
            // that key is Exit the frame ends so the same press does not reach the kill below.
            if (!gameData.Finish && !gameData.Player.IsDeath)
            {
                if (pausePressed != keyState.Pause)
                {
                    pausePressed = keyState.Pause;
                    if (keyState.Pause)
                        Pause = !Pause;
                }
                else
                    if (Pause && keyState.AnyKeyPressedWithoutPause())
                    {
                        Pause = false;
                        if (keyState.Exit)
                            return;
                    }
            }

            // Texts are checked even while paused, before the pause return.
            gameData.CheckTexts(gameTime, keyState, touchs, firstGameUpdate, firstGameUpdateTotal);

            // A pausing text freezes the world, except on the first frame after a load.
            if (gameData.CurrentText != null &&
                gameData.CurrentText.Pause &&
                firstGameUpdate == false)
                return;

            if (Pause == true)
            {
                StopAllSounds();
                return;
            }

            // Pinch zoom multiplies the scale by the gesture's Position.X and clamps it to 0.4–2;
            // for example scale 1.5 times 1.5 gives 2.25, kept at 2. Skipped while keys are held
            // or quick save is pressed.
            if (touchs.IsGestureTouched(GestType.Pinch) && 
                keyState.AnyKeyPressed() == false && 
                Sources.QuickSavePressed == false)
            {
                Sources.Settings.Scale =
                    MathHelper.Clamp(
                        Sources.Settings.Scale *
                        touchs.GetTouchByGesture(GestType.Pinch).Position.X,
                        0.4f, 2f);
            }

            // The level clock runs only while the run is live, so the finish score and time limit
            // use play time only.
            if (!gameData.Player.IsDeath && !gameData.Finish)
                gameData.Time += gameTime.ElapsedGameTime;

            if (gameData.Finish == true)
            {
                if (scoreTable == null)
                    scoreTable = new ScoreTable(gameData);

                // Runs once per finish; canSubmit needs ChangeScore to return true and a positive
                // score, and the table's buttons are built to match.
                if (scoreSaved == false)
                {
                    scoreSaved = true;
                    canSubmit = Sources.Scores.ChangeScore(gameData.Level.Uuid, scoreTable.Score) && scoreTable.Score > 0;
                    scoreTable.CreateButtonsForm(canSubmit);
                }

                // With no upload in progress, the table takes input and a submit click starts the
                // upload.
                if (submitting == false)
                {
                    scoreTable.Update(gameTime, keyState, touchs);
                    if (canSubmit && scoreTable.btnSubmit != null &&
                        scoreTable.btnSubmit.Clicked)
                    {
                        submitting = true;
                        Sources.Scores.SubmitScore(gameData.Level.Uuid, scoreTable.Score);
                    }
                }
                else
                {
                    // NickCancelled returns to the table with the submit button kept; None drops
                    // submitting and the button; SendingOk shows the success dialog once, guarded
                    // by Showed, and removes the button; SendingError shows the error text and
                    // leaves canSubmit as it was.
                    if (Sources.Scores.Submiting == SubmitState.NickCancelled)
                        submitting = false;
                    else if(Sources.Scores.Submiting == SubmitState.None)
                    {
                        submitting = false;
                        canSubmit = false;
                        scoreTable.RemoveSubmit();
                        scoreTable.Update(gameTime, keyState, touchs);
                    }
                    else if (Sources.Scores.Submiting == SubmitState.SendingOk && !Sources.MessageDialog.Showed)
                    {
                        Sources.MessageDialog.Show("Sending success", "Your score has been submitted successfully");
                        canSubmit = false;
                        scoreTable.RemoveSubmit();
                        scoreTable.Update(gameTime, keyState, touchs);
                    }
                    else if (Sources.Scores.Submiting == SubmitState.SendingError)
                        Sources.MessageDialog.Show("Sending failed", Sources.Scores.SubmitErrorMessage);

                    // Closing the dialog after a send result ends the upload wait, so the table
                    // takes input again.
                    if (Sources.MessageDialog.Showed)
                    {
                        Sources.MessageDialog.Update(gameTime, keyState, touchs);
                        if (!Sources.MessageDialog.Showed)
                            if (Sources.Scores.Submiting == SubmitState.SendingOk ||
                                Sources.Scores.Submiting == SubmitState.SendingError)
                                submitting = false;
                    }
                }
            }

            if (gameData.Player.IsDeath == true && !gameData.Finish)
            {
                if (gameData.Forms.FormShowed == false)
                    failedTable.Update(gameTime, keyState, touchs);
            }

            // The load button acts only when a save exists for this run.
            if (gameData.Player.IsDeath == true && !gameData.Finish &&
                gameData.Forms.FormShowed == false && gameData.Saved == true &&
                failedTable.btnLoad.Clicked)
            {
                Sources.Scores.LoadGame(true);
                return;
            }            

            // Restart from either table reloads the same LevelFile.
            if ((gameData.Finish == true && scoreTable != null && scoreTable.btnRestart.Clicked) ||
                (gameData.Player.IsDeath == true && failedTable.btnRestart.Clicked))
            {
                LoadLevel(false);
                return;
            }

            if (((keyState.Exit || touchs.BackButton) &&
                (gameData.Finish == true || gameData.Player.IsDeath == true)) ||
                (gameData.Finish == true && scoreTable != null &&
                (scoreTable.btnMenu.Clicked || scoreTable.btnNext.Clicked)) ||
                (gameData.Player.IsDeath == true && failedTable.btnMenu.Clicked))
            {
                StopAllSounds();

                // On finish, Next passes the level Uuid and Menu passes an empty string; after
                // death, or with no score table, ExitParams is null.
                if (gameData.Finish == true && scoreTable != null)
                    if (scoreTable.btnNext.Clicked)
                        ExitParams = gameData.Level.Uuid;
                    else
                        ExitParams = "";
                else
                    ExitParams = null;

                SwitchGameTo = GameType.LevelsMenu;
                SwitchGame = true;
                return;
            }

            // Exit during live play kills the player instead of leaving; leaving then goes through
            // the Exit check above on a later frame.
            if (keyState.Exit)
                gameData.Player.Kill(true);

            // The limit is passed only when Time is strictly greater than TimeLimit.
            if (gameData.Level.TimeIsLimited && 
                gameData.Time > gameData.Level.TimeLimit)
                gameData.Player.Kill(true);

            //to step (0,1 sec) thats player has minimal a chance to pause game by death
            gameData.ChancePause -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Growth entries are reset before the player and sprites update, so the transformation
            // pass below reads what this frame set.
            foreach (var growthItem in gameData.GrowthItems.Values)
                growthItem.Reset();

            // Every stay-sound entry is set to Position.Zero; updates below write positions back
            // for sounds still active, and entries left at zero are stopped later. Indexing by
            // Keys.ElementAt changes values without a foreach over the dictionary.
            for (int i = 0; i < gameData.StaySoundPlayers.Keys.Count; i++)
                gameData.StaySoundPlayers[gameData.StaySoundPlayers.Keys.ElementAt(i)] = Position.Zero;

            // The player updates before the sprites.
            gameData.Player.Update(gameTime, keyState);
            
            // Dead sprites are removed before or right after their update; i-- makes the loop
            // revisit the index the next sprite shifted into.
            for (int i = 0; i < gameData.Sprites.Count; i++)
            {
                if (gameData.Sprites[i].IsDeath == true)
                    gameData.Sprites.RemoveAt(i--);
                else
                {
                    gameData.Sprites[i].Update(gameTime);
                    if (gameData.Sprites[i].IsDeath == true)
                        gameData.Sprites.RemoveAt(i--);
                }
            }

            // create new sprites from transformatins
            var transCollected = "";
            // A closed transformation fires when growth can't continue; a growing one fires when
            // Count reaches the maximum, e.g. maximum 3 and Count 3. Each matching sprite is
            // destroyed and replaced by the target item at its position, read before RemoveAt.
            // Entries with Count 0 are gathered into a comma list and removed after the loop,
            // because the dictionary can't change while enumerated.
            foreach (var kGr in gameData.GrowthItems)
            {
                if (kGr.Value.Count > 0)
                {
                    ItemData newItem = Sources.Items[kGr.Key];
                    if (newItem.Properties.Growth_Transformation_Closed == true && 
                        kGr.Value.CanGrowth == false)
                    {
                        for (int i = 0; i < gameData.Sprites.Count; i++)
                            if (gameData.Sprites[i].Item.Id == kGr.Key)
                            {
                                gameData.Sprites[i].Destroy();
                                gameData.CreateSprite(newItem.Properties.Growth_Transformation_Closed_To, gameData.Sprites[i].Pos);
                                gameData.Sprites.RemoveAt(i--);
                            }

                    }
                    else
                        if (newItem.Properties.Growth_Transformation_Grows == true &&
                            newItem.Properties.Growth_Transformation_Grows_Maximum <= kGr.Value.Count)
                        {
                            for (int i = 0; i < gameData.Sprites.Count; i++)
                                if (gameData.Sprites[i].Item.Id == kGr.Key)
                                {
                                    gameData.Sprites[i].Destroy();
                                    gameData.CreateSprite(newItem.Properties.Growth_Transformation_Grows_To, gameData.Sprites[i].Pos);
                                    gameData.Sprites.RemoveAt(i--);
                                }

                        }
                }
                else
                    transCollected += kGr.Key + ",";
            }
            if (!String.IsNullOrEmpty(transCollected))
            {
                foreach (var itemId in transCollected.Split(','))
                    if (!string.IsNullOrEmpty(itemId))
                        gameData.GrowthItems.Remove(itemId);
            }

            //stop stay sounds of items that are no longer activated
            if (gameData.StaySoundPlayers.Count > 0)
            {
                // Active stay sounds play from the item's stored position relative to the player;
                // stale ones are collected, then stopped and removed after the loop.
                var transCollectedSounds = "";
                foreach (var kSt in gameData.StaySoundPlayers)
                {
                    if (kSt.Value == Position.Zero)
                        transCollectedSounds += kSt.Key + ",";
                    else
                        Sources.Items[kSt.Key].Sounds.PlaySound(SoundAction.Stay, gameData.Player.Pos, kSt.Value);
                }
                if (!String.IsNullOrEmpty(transCollectedSounds))
                {
                    foreach (var itemId in transCollectedSounds.Split(','))
                        if (!string.IsNullOrEmpty(itemId))
                        {
                            Sources.Items[itemId].Sounds.Sounds[SoundAction.Stay].Stop();
                            gameData.StaySoundPlayers.Remove(itemId);
                        }

                }
            }
            gameData.PlayAndResetAllDelayedSounds();
            // ChancePause falls by elapsed milliseconds each frame and refills to 100 once at or
            // below zero; at 16 ms frames it reaches -12 on the seventh frame and refills.
            if (gameData.ChancePause <= 0f)
                gameData.ChancePause = 100f;

            // Reached only by a frame that ran to the end.
            firstGameUpdate = false;
            firstGameUpdateTotal = false;
        }

        /// <summary>
        /// Stops stay sounds but keeps their entries, so sounds still active resume on the next
        /// full Update.
        /// </summary>
        private void StopAllSounds()
        {
            if (gameData.StaySoundPlayers != null)
                foreach (var itemId in gameData.StaySoundPlayers.Keys)
                    Sources.Items[itemId].Sounds.Sounds[SoundAction.Stay].Stop();
        }

        /// <summary>
        /// World rectangle on screen, set by Draw and used by Update for touch offsets and by every
        /// overlay.
        /// </summary>
        RectangleF view;
        /// <summary>
        /// viewPos is the screen point where the player is drawn; it starts at the screen centre
        /// and is moved so no level edge leaves a gap, and a level smaller than the screen is
        /// centred.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            float scale = Sources.Settings.Scale;
            Vector2 screen = new Vector2(Sources.ScreenWidth / 2f, Sources.ScreenHeight / 2f);
            Vector3 playerPos = new Vector3(gameData.Player.CurrentPos, 0f);
            Vector3 viewPos = new Vector3(screen, 0f);

            // Unrotated, e.g. 800 wide screen, scale 1, level 1280 wide: a player at x 100 gives
            // viewPos.X 100 and view.X 0; at x 1200, 1200-400+800 exceeds 1280, so viewPos.X is
            // 800-80=720 and view spans 480 to 1280. With a 640 wide level and player at 600,
            // viewPos.X becomes 760-80=680, centring it.
            if (Rotation % 4 == 0)
            {
                if (playerPos.X * scale < viewPos.X)
                    viewPos.X = playerPos.X * scale;
                if (playerPos.Y * scale < viewPos.Y)
                    viewPos.Y = playerPos.Y * scale;

                if (playerPos.X * scale - viewPos.X + 2 * screen.X > gameData.Level.Width * gameData.Level.CellSize * scale)
                {
                    viewPos.X = 2 * screen.X - (gameData.Level.Width * gameData.Level.CellSize * scale - playerPos.X * scale);
                    if (playerPos.X * scale < viewPos.X)
                        viewPos.X += (gameData.Level.Width * gameData.Level.CellSize * scale - 2 * screen.X) / 2;
                }

                if (playerPos.Y * scale - viewPos.Y + 2 * screen.Y > gameData.Level.Height * gameData.Level.CellSize * scale)
                {
                    viewPos.Y = 2 * screen.Y - (gameData.Level.Height * gameData.Level.CellSize * scale - playerPos.Y * scale);
                    if (playerPos.Y * scale < viewPos.Y)
                        viewPos.Y += (gameData.Level.Height * gameData.Level.CellSize * scale - 2 * screen.Y) / 2;
                }
                view = new RectangleF(playerPos.X - viewPos.X / scale,
                    playerPos.Y - viewPos.Y / scale,
                    Sources.ScreenWidth / scale,
                    Sources.ScreenHeight / scale);
            }
            else if (Rotation % 4 == 2)
            {
                if (playerPos.X * scale < viewPos.X)
                    viewPos.X = 2 * screen.X - playerPos.X * scale;
                if (playerPos.Y * scale < viewPos.Y)
                    viewPos.Y = 2 * screen.Y - playerPos.Y * scale;

                if (playerPos.X * scale + viewPos.X > gameData.Level.Width * gameData.Level.CellSize * scale)
                {
                    viewPos.X = gameData.Level.Width * gameData.Level.CellSize * scale - playerPos.X * scale;
                    if (playerPos.X + viewPos.X < 2 * screen.X)
                        viewPos.X -= (gameData.Level.Width * gameData.Level.CellSize * scale - 2 * screen.X) / 2;
                }

                if (playerPos.Y * scale + viewPos.Y > gameData.Level.Height * gameData.Level.CellSize * scale)
                {
                    viewPos.Y = gameData.Level.Height * gameData.Level.CellSize * scale - playerPos.Y * scale;
                    if (playerPos.Y + viewPos.Y < 2 * screen.Y)
                        viewPos.Y -= (gameData.Level.Height * gameData.Level.CellSize * scale - 2 * screen.Y) / 2;
                }
                view = new RectangleF(playerPos.X + viewPos.X / scale - 2 * screen.X / scale,
                    playerPos.Y + viewPos.Y / scale - 2 * screen.Y / scale,
                    Sources.ScreenWidth / scale,
                    Sources.ScreenHeight / scale);
            }
            else
                if (Rotation % 4 == 1)
                {
                    if (playerPos.X * scale < viewPos.Y)
                        viewPos.Y = playerPos.X * scale;
                    if (playerPos.Y * scale < viewPos.X)
                        viewPos.X = 2 * screen.X - playerPos.Y * scale;

                    if (playerPos.X * scale - viewPos.Y + 2 * screen.Y > gameData.Level.Width * gameData.Level.CellSize * scale)
                    {
                        viewPos.Y = 2 * screen.Y - (gameData.Level.Width * gameData.Level.CellSize * scale - playerPos.X * scale);
                        if (playerPos.X * scale < viewPos.Y)
                            viewPos.Y += (gameData.Level.Width * gameData.Level.CellSize * scale - 2 * screen.Y) / 2;
                    }

                    if (playerPos.Y * scale + viewPos.X > gameData.Level.Height * gameData.Level.CellSize * scale)
                    {
                        viewPos.X = gameData.Level.Height * gameData.Level.CellSize * scale - playerPos.Y * scale;
                        if (playerPos.Y + viewPos.X < 2 * screen.X)
                            viewPos.X -= (gameData.Level.Height * gameData.Level.CellSize * scale - 2 * screen.X) / 2;
                    }
                    view = new RectangleF(playerPos.X - viewPos.Y / scale,
                        playerPos.Y + viewPos.X / scale - 2 * screen.X / scale,
                        Sources.ScreenHeight / scale,
                        Sources.ScreenWidth / scale);
                }
                else
                    if (Rotation % 4 == 3)
                    {
                        if (playerPos.X * scale < viewPos.Y)
                            viewPos.Y = 2 * screen.Y - playerPos.X * scale;
                        if (playerPos.Y * scale < viewPos.X)
                            viewPos.X = playerPos.Y * scale;

                        if (playerPos.X * scale + viewPos.Y > gameData.Level.Width * gameData.Level.CellSize * scale)
                        {
                            viewPos.Y = gameData.Level.Width * gameData.Level.CellSize * scale - playerPos.X * scale;
                            if (playerPos.X + viewPos.Y < 2 * screen.Y)
                                viewPos.Y -= (gameData.Level.Width * gameData.Level.CellSize * scale - 2 * screen.Y) / 2;
                        }

                        if (playerPos.Y * scale - viewPos.X + 2 * screen.X > gameData.Level.Height * gameData.Level.CellSize * scale)
                        {
                            viewPos.X = 2 * screen.X - (gameData.Level.Height * gameData.Level.CellSize * scale - playerPos.Y * scale);
                            if (playerPos.Y * scale < viewPos.X)
                                viewPos.X += (gameData.Level.Height * gameData.Level.CellSize * scale - 2 * screen.X) / 2;
                        }
                        view = new RectangleF(playerPos.X + viewPos.Y / scale - 2 * screen.Y / scale,
                            playerPos.Y - viewPos.X / scale,
                            Sources.ScreenHeight / scale,
                            Sources.ScreenWidth / scale);
                    }

            // Moves the player to the origin, zooms, rotates by Rotation quarter turns, then moves
            // the player to viewPos.
            var transformation =
                Matrix.CreateTranslation(-playerPos) *
                Matrix.CreateScale(scale, scale, 1) *
                Matrix.CreateRotationZ(Rotation * (float)(Math.PI / 2)) *
                Matrix.CreateTranslation(viewPos);

            // View grown by one scaled cell on each side, so sprites whose position is just off
            // screen still draw.
            var outView = new Rectangle((int)(view.X - gameData.Level.CellSize * scale),
                (int)(view.Y - gameData.Level.CellSize * scale),
                (int)(view.Width + 2 * gameData.Level.CellSize * scale),
                (int)(view.Height + 2 * gameData.Level.CellSize * scale));

            // FrontToBack lets layer depth, not call order, decide what covers what.
            Sources.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend,
                null, null, null, null, transformation);

            Sources.Graphics.GraphicsDevice.Clear(gameData.Level.BackgroundColor);

            foreach (var item in gameData.Sprites)
                if (item.IsDeath == false && outView.Contains((int)item.CurrentPos.X, (int)item.CurrentPos.Y))
                    item.Draw(Sources.SpriteBatch);

            gameData.Player.Draw(Sources.SpriteBatch);

            if (Sources.Settings.ShowItemsMenu)
                gameData.ItemsMenu.Draw(view);

            if (Pause && !gameData.Forms.FormShowed)
                Sources.TableBig.DrawString("Pause...",
                        Sources.SpriteBatch, Sources.Fonts[FontType.Pause], view);

            if (!Pause && !gameData.Forms.FormShowed && gameData.CurrentText != null)
            {
                // Top, Bottom and ItemsMenu texts take half the view height, Up and Down a
                // quarter, and Center the full height.
                float textRectHeightCorrector = 1;
                switch (gameData.CurrentText.TextPosition)
                {
                    case TextPos.Top:
                    case TextPos.Bottom:
                    case TextPos.ItemsMenu:
                        textRectHeightCorrector = 2;
                        break;
                    case TextPos.Up:
                    case TextPos.Down:
                        textRectHeightCorrector = 4;
                        break;
                    default:
                        break;
                }

                // Lower positions start at the bottom of the view; e.g. height 480 with Bottom
                // gives a 240 tall box at 240, and with Down a 120 tall box at 360. ItemsMenu
                // follows the menu's side.
                float textY = 0;
                switch (gameData.CurrentText.TextPosition)
                {
                    case TextPos.ItemsMenu:
                        textY = gameData.Sources.Settings.ItemsMenuIsDown ?
                            view.Height - view.Height / textRectHeightCorrector : 0;
                        break;
                    case TextPos.Down:
                    case TextPos.Bottom:
                        textY = view.Height - view.Height / textRectHeightCorrector;
                        break;
                    case TextPos.Up:
                    case TextPos.Top:
                    case TextPos.Center:
                    default:
                        break;
                }

                var textAssembly = new RectangleF(view.X, view.Y + textY,
                    view.Width, view.Height / textRectHeightCorrector);

                // 0.6 divided by Scale keeps text the same size on screen at any zoom; Scale 2
                // gives 0.3.
                Sources.TableBorder.DrawString(gameData.CurrentText.Text, 
                    Sources.SpriteBatch, Sources.Fonts[FontType.LevelText],
                    textAssembly, 0.6f / Sources.Settings.Scale);
            }

            if (gameData.Finish == true)
            {
                // While uploading, the result dialog or a sending notice replaces the score table.
                if (submitting)
                {
                    if (Sources.MessageDialog.Showed)
                        Sources.MessageDialog.Draw(gameTime, view, Sources.Settings.Scale);
                    else
                        Sources.TableBig.DrawString("Sending score...",
                        Sources.SpriteBatch, Sources.Fonts[FontType.Pause], view);
                }
                else if(scoreTable != null)
                    scoreTable.Draw(gameTime, view);
            }
            else if (gameData.Player.IsDeath == true && 
                    gameData.Forms.FormShowed == false)
                {
                    failedTable.Draw(gameTime, view);
                }

            if (GameBase.ShowPowerInfo)
                PowerInfo.Draw(gameData, view);

            if (Sources.Settings.ShowTouchControls)
                joystick.Draw(view);

            // Forms draw in the same batch, so depth sorting also applies to them.
            gameData.Forms.Draw(gameTime, view);

            Sources.SpriteBatch.End();
        }

        /// <summary>
        /// LoadState reads these lines back in this order.
        /// </summary>
        public override void SaveState(System.IO.StreamWriter stream)
        {
            stream.WriteLine(LevelFile);
            stream.WriteLine(scoreSaved);
            stream.WriteLine(canSubmit);
            stream.WriteLine(Pause);
            stream.WriteLine(gameData.Forms.FormShowed);
            gameData.SaveState(stream);
            stream.WriteLine(Sources.IsUserLoaded);
        }

        /// <summary>
        /// LoadLevel(true) runs before the rest is read, and clears Pause, scoreTable and
        /// IsUserLoaded, so each is restored afterwards. The saved Pause line becomes showMenu, and
        /// the saved form state reopens the game menu.
        /// </summary>
        public override void LoadState(System.IO.StreamReader stream)
        {
            LevelFile = stream.ReadLine();

            Sources.TableBig.Settings = Sources.Settings;
            Sources.TableBorder.Settings = Sources.Settings;
            Sources.TableButton.Settings = Sources.Settings;

            LoadLevel(true);
            firstGameUpdateTotal = false;
            firstGameUpdate = true;
            scoreSaved = Convert.ToBoolean(stream.ReadLine());
            canSubmit = Convert.ToBoolean(stream.ReadLine());
            bool showMenu = Convert.ToBoolean(stream.ReadLine());

            if (Convert.ToBoolean(stream.ReadLine()) == true)
                gameData.Forms.ShowGameMenu();

            gameData.LoadState(stream);

            // LoadLevel dropped the table, so a finished, scored run gets it rebuilt with its
            // saved submit choice.
            if (scoreTable == null && gameData.Finish == true && scoreSaved == true)
            {
                scoreTable = new ScoreTable(gameData);
                scoreTable.CreateButtonsForm(canSubmit);
            }

            // One Update with zero elapsed time and empty input advances the restored state once
            // without moving the clock; it runs before Pause is restored, so pause does not stop
            // it.
            if (showMenu || (gameData.Player.IsDeath == true && 
                gameData.Finish == false && gameData.Forms.FormShowed == false))
                    Update(new GameTime(TimeSpan.Zero, TimeSpan.Zero), new KeysState(), new TouchData());

            // A dead player's movement is updated with zero time.
            if (gameData.Player.IsDeath == true)
                gameData.Player.Move.Update(0F);
            // Last line written by SaveState.
            Sources.IsUserLoaded = Convert.ToBoolean(stream.ReadLine());
            Pause = showMenu;
        }
    }
}
