/*
 * An abstract MonoGame/XNA host that owns a GameManager and feeds it input each frame. Update
 * turns gamepad, keyboard, touch gestures, touch points, mouse buttons and the mouse wheel into
 * one KeysState and one TouchData, then calls game.Update. The constructor wires the game's Scores
 * events to handlers here for several jobs: saving strings to isolated storage, encrypting state
 * files, blocking HTTP POST requests, and the text prompts for score submission and sync.
 * Activation and deactivation save or restore state. If activation comes before LoadContent, the
 * load is deferred to the first Update. While fullScreenShowed is set, Update and Draw do nothing.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO.IsolatedStorage;
using System.IO;
using MissionLib;
using System.Collections.Generic;
using MissionLib.Cypher;
using MissionLib.Levels;

namespace Mission
{
    /// <summary>
    /// Subclasses supply the platform pieces: IsTrial, ExitApp, game_OnOpenUrl, game_OnShowInStore
    /// and EnterText.
    /// </summary>
    public abstract class MissionGame : Game
    {
        protected GraphicsDeviceManager graphics;
        protected SpriteBatch spriteBatch;
        protected GameManager game;
        private KeysState keyState;
        private TouchData touchData;
        private Stopwatch stoptWatch;
        /// <summary>
        /// While true, Update still runs the game but first wipes all keys, touches and mouse
        /// input, so the game sees no input.
        /// </summary>
        protected bool dialogShowed;
        /// <summary>
        /// While true, Update and Draw return at once; FullScrennClosed clears it.
        /// </summary>
        protected bool fullScreenShowed;
        /// <summary>
        /// Set on deactivation and not cleared in this class, so after the first deactivation every
        /// activation takes the resume branch in OnActivated.
        /// </summary>
        private bool selfActivation;
        /// <summary>
        /// Set when activation happens before content is loaded; the next Update performs the load
        /// and clears it.
        /// </summary>
        private bool loadGameState;
        private bool contentLoaded;
        private Vector2 mousePosition;
        /// <summary>
        /// Left-button state and position from the previous frame; Tap, drag and DragComplete
        /// entries are built by comparing against them.
        /// </summary>
        private bool mouseLeftButtonPressed;
        private bool mouseDrag;
        /// <summary>
        /// Previous-frame key states, so F2/F3 act once per press rather than every frame they are
        /// held.
        /// </summary>
        private bool buttonSaveStatePressed;
        private bool buttonLoadStatePressed;
        private bool buttonPowerInfoPressed;
        private bool buttonPrintScreenPressed;
        /// <summary>
        /// True while the wheel value is changing; lastMoseWheelPos holds the value last reported
        /// as the drag position.
        /// </summary>
        private bool mouseWheel;
        private bool exit;
        private int lastMoseWheelPos;
        /// <summary>
        /// Last submitted name; SubmitDownloadStringFinish reads it to decide how an unparseable
        /// reply is shown.
        /// </summary>
        private string nickName;
        /// <summary>
        /// Last sync code entered, used to prefill the next sync prompt.
        /// </summary>
        private string syncCode;

        /// <summary>
        /// Forwards to game.Sources; Update overwrites both sizes from the viewport every frame, so
        /// a value set here lasts only until the next Update.
        /// </summary>
        public int ScreenWidth
        {
            get { return game.Sources.ScreenWidth; }
            set { game.Sources.ScreenWidth = value; }
        }

        public int ScreenHeight
        {
            get { return game.Sources.ScreenHeight; }
            set { game.Sources.ScreenHeight = value; }
        }

        public MissionGame()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            // The handler runs before the device is created, so vsync and the Color back-buffer
            // format are in place from the start.
            this.graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            graphics.SupportedOrientations=DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight | DisplayOrientation.Portrait | DisplayOrientation.PortraitDown;
            graphics.IsFullScreen = true;
            
            // Taking the larger preferred dimension makes the scale the same in portrait and
            // landscape.
            int width = Math.Max(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            // Example: width 1280 gives 0.75*1280/800 = 1.2; width 480 gives 0.45; width 3000
            // gives 2.8, clamped to 2.
            GameSettings.DefaultScale = MathHelper.Clamp(0.75f * width / 800, 0.4f, 2f);

            Content.RootDirectory = "Content";

            game = new GameManager();
            game.Sources.Graphics = graphics;
            game.Sources.Game = this;
            game.Sources.Scores.OnSaveString += game_SaveString;
            game.Sources.Scores.OnLoadString += game_LoadString;
            game.Sources.Scores.OnOpenUrl += game_OnOpenUrl;
            game.Sources.Scores.OnSaveState += game_OnSaveState;
            game.Sources.Scores.OnLoadState += game_OnLoadState;
            game.Sources.Scores.OnShowInStore += game_OnShowInStore;
            game.Sources.Scores.OnShowLevelScoreTable += game_OnShowLevelScoreTable;
            // IsTrial is virtual dispatch from the base constructor, so the override runs before
            // the subclass constructor body and must not rely on fields set there.
            game.Sources.IsTrial = IsTrial();

            game.Sources.Scores.OnSubmitScore += game_SubmitScore;
            game.Sources.Scores.OnSycnhronizeScore += game_OnSycnhronizeScore;
        }

        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.PresentationInterval = PresentInterval.One; //force vsync
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferFormat = SurfaceFormat.Color;
        }

        #region Game Lifecycle

        /// <summary>
        /// Clearing both flags lets Update and Draw run again and lets input reach the game again.
        /// </summary>
        public void FullScrennClosed()
        {
            dialogShowed = false;
            fullScreenShowed = false;
        }

        /// <summary>
        /// State is saved (argument false) unless the game is already in its Exit state, and
        /// selfActivation marks that the process stayed alive.
        /// </summary>
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);
            selfActivation = true;
            
            game.Deactive();
            if (game.Current != GameType.Exit)
            {
                game.Sources.Scores.SaveGame(false);
            }
            exit = true;
        }

        /// <summary>
        /// Three cases: a resume after deactivation deletes the "suspend" file instead of loading;
        /// a fresh activation with content loaded loads at once; otherwise the load waits for
        /// Update.
        /// </summary>
        protected override void OnActivated(object sender, EventArgs args)
        {
            exit = false;
            base.OnActivated(sender, args);
            // The trial flag is re-read on every activation.
            game.Sources.IsTrial = this.IsTrial();
            if (selfActivation)
            {// active calling after deactive called
                DeleteStateFile();
            }
            else
            {
                // Update runs only after LoadContent, so deferring guarantees content exists when
                // LoadGame runs.
                if (contentLoaded)
                {
                    game.Sources.Scores.LoadGame(false);
                }
                else
                {
                    loadGameState = true;
                }
            }
            game.Active();
        }

        protected override void Initialize()
        {
            keyState = new KeysState();
			touchData = new TouchData();
			TouchPanel.EnabledGestures = GestureType.Tap | GestureType.DoubleTap | GestureType.Flick | GestureType.Hold | GestureType.HorizontalDrag 
                | GestureType.VerticalDrag | GestureType.FreeDrag | GestureType.DragComplete | GestureType.Pinch | GestureType.PinchComplete;

            // game.Initialize runs before base.Initialize, which in XNA calls LoadContent, so it
            // always precedes game.LoadContent.
            game.Initialize();
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Screen size and the sprite batch are stored in Sources before game.LoadContent runs,
            // so it can read them.
            game.Sources.ScreenWidth = spriteBatch.GraphicsDevice.Viewport.Width;
            game.Sources.ScreenHeight = spriteBatch.GraphicsDevice.Viewport.Height;

            game.Sources.SpriteBatch = spriteBatch;

            game.LoadContent();
            contentLoaded = true;
        }

        protected override void UnloadContent()
        {
            game.UnloadContent();
            // Clearing the flag makes a later activation defer its load again.
            contentLoaded = false;
        }

#region Required variables
        public delegate void EventLevelRecords(LevelInfo level);

        public event EventLevelRecords LevelRecordsWanted;

        public delegate void EventRecordsPage(Texture2D levelsPreviews, List<LevelInfo> levels);

        public event EventRecordsPage RecordsPageWanted;

        public delegate void EnterTextFinishDelegate(string text);

        public delegate void DownloadStringFinishDelegate(bool error, string result);

        protected abstract bool IsTrial();

        protected abstract void ExitApp();
#endregion

        /// <summary>
        /// Per frame: refresh the screen size, run any deferred load, build input, apply quick
        /// save/load keys, call game.Update, then handle the Exit state.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (this.fullScreenShowed)
            {
                return;
            }
            // The viewport is re-read every frame, so orientation changes reach the game.
            this.game.Sources.ScreenWidth = spriteBatch.GraphicsDevice.Viewport.Width;
            this.game.Sources.ScreenHeight = spriteBatch.GraphicsDevice.Viewport.Height;
            if (this.loadGameState)
            {
                this.game.Sources.Scores.LoadGame(false);
                this.loadGameState = false;
            }

            // When a connected gamepad filled keyState, the keyboard mapping below is skipped so
            // it does not overwrite the pad state.
            bool usingController = false;
            // check if gamepad is ON
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            if (gamePadState.IsConnected)
            {
                /////
                // check Move state
                MoveKey move;
				// When several D-pad directions are held, the first match wins in the order Up,
				// Right, Down, Left.
				move = gamePadState.DPad.Up == ButtonState.Pressed ? MoveKey.Up :
					gamePadState.DPad.Right == ButtonState.Pressed ? MoveKey.Right :
					gamePadState.DPad.Down == ButtonState.Pressed ? MoveKey.Down :
					gamePadState.DPad.Left == ButtonState.Pressed ? MoveKey.Left :
					MoveKey.None;

                // left thumbstick or right thumbstick when no DPad direction is held
                if (move == MoveKey.None)
                {
                    // Both sticks are summed, so opposite pushes can cancel out.
                    Vector2 thumbstick = gamePadState.ThumbSticks.Left + gamePadState.ThumbSticks.Right;
                    if (thumbstick != Vector2.Zero)
                    {
                        // Ties go horizontal; e.g. a summed stick of (0.5, -0.5) gives Right, and
                        // (0.1, -0.6) gives Down.
                        if (Math.Abs(thumbstick.X) >= Math.Abs(thumbstick.Y))
                        {
                            move = thumbstick.X < 0 ? MoveKey.Left : MoveKey.Right;
                        }
                        else
                        {
                            move = thumbstick.Y < 0 ? MoveKey.Down : MoveKey.Up;
                        }
                    }
                }
                /////
                // set pad buttons state; Shift is the triggers or A, so a D-pad move alone steps
                keyState.Set(
                    move,
                    gamePadState.Triggers.Left > 0.5f || gamePadState.Triggers.Right > 0.5f || gamePadState.Buttons.A == ButtonState.Pressed,
                    gamePadState.Buttons.B == ButtonState.Pressed || //BackButton
                    gamePadState.Buttons.RightStick == ButtonState.Pressed || //escape
                    gamePadState.Buttons.RightShoulder == ButtonState.Pressed,//escape Right Button
                    gamePadState.Buttons.X == ButtonState.Pressed || //TechButton
                    gamePadState.Buttons.LeftStick == ButtonState.Pressed || //push button
                    gamePadState.Buttons.LeftShoulder == ButtonState.Pressed,//push button Left Button
                    gamePadState.Buttons.Back == ButtonState.Pressed ||
                    gamePadState.Buttons.Start == ButtonState.Pressed, //menu button
                    gamePadState.Buttons.Y == ButtonState.Pressed, //pull ignore tech button
                    gamePadState.Buttons.A == ButtonState.Pressed, //ok ignore 
                    gamePadState.Buttons.A == ButtonState.Pressed); //shiftButton
                // The pad passes one resolved direction, while the keyboard call below passes four
                // separate direction flags.
                usingController = true;
            }

            KeyboardState keyboardState = Keyboard.GetState();
            // F2 and the game's QuickSavePressed share one edge flag: the save runs only on the
            // frame either of them first becomes true.
            if (game.Sources.QuickSavePressed || keyboardState.IsKeyDown(Keys.F2))
            {
                if (buttonSaveStatePressed == false)
                {
                    game.Sources.Scores.SaveGame(true);
                }
            }
            buttonSaveStatePressed = keyboardState.IsKeyDown(Keys.F2) || game.Sources.QuickSavePressed;

            // Quick load is bound to F3 only and, like F2, fires once per press.
            if (keyboardState.IsKeyDown(Keys.F3))
            {
                if (this.buttonLoadStatePressed == false)
                {
                    this.game.Sources.Scores.LoadGame(true);
                }
            }
            buttonLoadStatePressed = keyboardState.IsKeyDown(Keys.F3);

            if (!usingController)
            {

                // Arrow keys and WASD both move; Enter and Space each feed two of the flags.
                keyState.Set(
                    keyboardState.IsKeyDown(Keys.Up) || keyboardState.IsKeyDown(Keys.W),
                    keyboardState.IsKeyDown(Keys.Right) || keyboardState.IsKeyDown(Keys.D),
                    keyboardState.IsKeyDown(Keys.Down) || keyboardState.IsKeyDown(Keys.S),
                    keyboardState.IsKeyDown(Keys.Left) || keyboardState.IsKeyDown(Keys.A),
                    keyboardState.IsKeyDown(Keys.LeftShift) || keyboardState.IsKeyDown(Keys.RightShift),
                    keyboardState.IsKeyDown(Keys.Space) || keyboardState.IsKeyDown(Keys.E),
                    keyboardState.IsKeyDown(Keys.Enter) || keyboardState.IsKeyDown(Keys.Q),
                    keyboardState.IsKeyDown(Keys.Escape),
                    keyboardState.IsKeyDown(Keys.P) || keyboardState.IsKeyDown(Keys.Back),
                    keyboardState.IsKeyDown(Keys.Enter),
                    keyboardState.IsKeyDown(Keys.Space));
            }
            #region touchState
                
            // Touch lists, offset and scale start empty and neutral every frame; they are rebuilt
            // from the current device state.
            this.touchData.Touchs.Clear();
            this.touchData.MultiTouchs.Clear();
            
            touchData.Offset = Vector2.Zero;
            touchData.Scale = 1;
            
            // Any exception ends gesture reading for the frame; gestures added so far stay, and
            // unread ones remain queued for the next frame.
            try
            {
                this.touchData.BackButton = GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed;
                while (TouchPanel.IsGestureAvailable)
                {
                    GestureSample gesture = TouchPanel.ReadGesture();
                    Vector2 pos = gesture.Position;
                    // For a Flick the position carries the gesture delta, not a screen point.
                    if (gesture.GestureType == GestureType.Flick)
                    {
                        pos = gesture.Delta;
                    }
                    if (gesture.GestureType == GestureType.Pinch)
                    {
                        // The single-value Vector2 constructor puts the pinch scale factor in both
                        // X and Y.
                        pos = new Vector2(TouchData.PinchScaleFactor(gesture.Position, gesture.Position2, gesture.Delta, gesture.Delta2));
                    }
                    // GestType is parsed by the XNA gesture name, so a gesture type missing from
                    // GestType throws, and that sample is lost.
                    this.touchData.Touchs.Add(new OneTouch()
                    {
						Gesture = (GestType)Enum.Parse(typeof(GestType), gesture.GestureType.ToString(), false),
                        Position = pos
                    });
                }
            }
            catch { }
            try
            {
                TouchCollection touchCollection = TouchPanel.GetState();

                foreach (TouchLocation tl in touchCollection)
                {
                    // Only pressed or moving touches count, so lifted fingers drop out of
                    // MultiTouchs at once.
                    if (tl.State == TouchLocationState.Moved || tl.State == TouchLocationState.Pressed)
                    {
                        this.touchData.MultiTouchs.Add(new MultiTouch() { Position = tl.Position });
                        
                    }
                }
            }
            catch
            {
            }            

            MouseState mouseState = Mouse.GetState();
            
            Vector2 mousePos = new Vector2(mouseState.X, mouseState.Y);

            if (mouseState.LeftButton == ButtonState.Pressed)
            {
                // A held left button becomes one more multi-touch point.
                this.touchData.MultiTouchs.Add(new MultiTouch() { Position = mousePos });
            }

            // A drag is reported only when the button was already down last frame; e.g. a move
            // from (10,10) to (15,10) adds a HorizontalDrag only.
            if ((mouseState.LeftButton == ButtonState.Pressed) && this.mouseLeftButtonPressed)
            {
                if (mousePos != this.mousePosition)
                {
                    this.mouseDrag = true;
                }
                if (mousePos.X != this.mousePosition.X)
                {
                    this.touchData.Touchs.Add(new OneTouch()
                    {
                        Gesture = GestType.HorizontalDrag,
                        Position = mousePos,
                        ByMouse = true,
                    });
                }
                if (mousePos.Y != this.mousePosition.Y)
                {
                    this.touchData.Touchs.Add(new OneTouch()
                    {
                        Gesture = GestType.VerticalDrag,
                        Position = mousePos,
                        ByMouse = true,
                    });
                }
            }

            // The wheel is reported as a vertical drag whose Y is the absolute wheel value; one
            // DragComplete follows on the first frame the value stops changing. A turn starts the
            // drag at the old value, a frame early, so that a single notch scrolls too.
            if (mouseState.ScrollWheelValue != this.lastMoseWheelPos)
            {
                // Example: the value goes from 0 to 120. The first frame reports Y=0 and sets
                // mouseWheel. The next frame sees 120 ≠ 0, stores 120 and reports Y=120. The frame
                // after that, with no change, adds DragComplete.
                if (mouseWheel)
                    lastMoseWheelPos = mouseState.ScrollWheelValue;
                mouseWheel = true;
                this.touchData.Touchs.Add(new OneTouch()
                {
                    Gesture = GestType.VerticalDrag,
                    Position = new Vector2(0, lastMoseWheelPos),
                    ByMouse = true,
                });
            }
            else if (mouseWheel)
            {
                mouseWheel = false;
                this.touchData.Touchs.Add(new OneTouch()
                {
                    Gesture = GestType.DragComplete,
                    Position = mousePos,
                    ByMouse = true,
                });
            }


            // Every release after a press yields a Tap, even after dragging; a DragComplete is
            // added after it when the mouse moved.
            if (mouseState.LeftButton == ButtonState.Released && this.mouseLeftButtonPressed)
            {
                this.touchData.Touchs.Add(new OneTouch()
                {
                    Gesture = GestType.Tap,
                    Position = mousePos,
                    ByMouse = true,
                });

                if (this.mouseDrag)
                {
                    this.mouseDrag = false;
                    this.touchData.Touchs.Add(new OneTouch()
                    {
                        Gesture = GestType.DragComplete,
                        Position = mousePos,
                        ByMouse = true,
                    });
                }
            }
            // These must be stored after all comparisons above, because they become the
            // previous-frame values for the next Update.
            this.mouseLeftButtonPressed = mouseState.LeftButton == ButtonState.Pressed;
            this.mousePosition = mousePos;


            #endregion

            // The cursor is shown by default each frame; game.Update may clear the flag, and the
            // result is applied to IsMouseVisible.
            this.touchData.ShowCursor = true;

            // The game still updates while a dialog is up, but with all input wiped.
            if (this.dialogShowed)
            {
                this.keyState.Clear();
                this.touchData.Touchs.Clear();
                this.touchData.MultiTouchs.Clear();
                touchData.Offset = Vector2.Zero;
                touchData.Scale = 1;
            }

            this.game.Update(gameTime, this.keyState, this.touchData);

            IsMouseVisible = this.touchData.ShowCursor;

            base.Update(gameTime);

            // On Exit, any RecordsPageWanted handler receives the level previews, and
            // fullScreenShowed then halts Update and Draw. A switch to the main menu is queued
            // before ExitApp is called.
            if (this.game.Current == GameType.Exit)
            {
                if (this.RecordsPageWanted != null)
                {
                    fullScreenShowed = true;
                    this.RecordsPageWanted(this.game.Sources.LevelsPreviews, this.game.Sources.Levels);
                }
                this.game.SwitchGameTo = GameType.MainMenu;
                this.game.SwitchGame = true;
                ExitApp();
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // Drawing is skipped entirely while a full-screen page is shown.
            if (this.fullScreenShowed)
            {
                return;
            }
            this.game.Draw(gameTime);

            base.Draw(gameTime);
            if (stoptWatch != null && stoptWatch.IsRunning)
            {
                stoptWatch.Stop();
            }
        }
        #endregion

        #region Game events

        protected abstract void game_OnOpenUrl(string url);

        /// <summary>
        /// Builds the score-table address from the level's Uuid and passes it to the subclass's URL
        /// opener.
        /// </summary>
        protected virtual void game_OnShowLevelScoreTable(LevelInfo level)
        {
            string address = string.Format("http://scores.example/score-phone?level={0}", level.Uuid);
            game_OnOpenUrl(address);
        }

        protected abstract void game_OnShowInStore(bool buy);

        /// <summary>
        /// Writes to key + ".dat", replacing any earlier content. game_LoadString reads back only
        /// the first line, so data must not contain line breaks.
        /// </summary>
        protected void game_SaveString(string key, string data)
        {
            using (IsolatedStorageFile savegameStorage = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream savefileStream = savegameStorage.CreateFile(key + ".dat"))
            using (StreamWriter Save = new StreamWriter(savefileStream))
            {
                Save.WriteLine(data);
            }
        }

        /// <summary>
        /// Returns an empty string when no file exists for the key.
        /// </summary>
        protected string game_LoadString(string key)
        {
            using (IsolatedStorageFile savegameStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (savegameStorage.FileExists(key + ".dat"))
                {
                    using (IsolatedStorageFileStream loadsaveStream = savegameStorage.OpenFile(key + ".dat", FileMode.Open))
                    using (StreamReader Load = new StreamReader(loadsaveStream))
                    {
                        return Load.ReadLine();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Any existing file is deleted first. The stream is encrypted with file + password as the
        /// key, so loading needs the same pair. Exceptions here are not caught.
        /// </summary>
        protected void game_OnSaveState(string file, string password)
        {
            using IsolatedStorageFile savegameStorage = IsolatedStorageFile.GetUserStoreForApplication();
            if (savegameStorage.FileExists(file))
            {
                savegameStorage.DeleteFile(file);
            }

            using (IsolatedStorageFileStream savefileStream = savegameStorage.CreateFile(file))
            using (CypherStream cypherStream = new CypherStream(savefileStream, file + password))
            using (StreamWriter Save = new StreamWriter(cypherStream))
            {
                this.game.SaveState(Save);
            }
        }

        /// <summary>
        /// Returns false for a missing file or for any exception while opening, decrypting or
        /// running game.LoadState. The file is deleted only after a successful load when
        /// deleteAfter is set.
        /// </summary>
        protected bool game_OnLoadState(string file, string password, bool deleteAfter)
        {
            try
            {
                using IsolatedStorageFile savegameStorage = IsolatedStorageFile.GetUserStoreForApplication();

                if (!savegameStorage.FileExists(file))
                {
                    return false;
                }

                using (IsolatedStorageFileStream loadsaveStream = savegameStorage.OpenFile(file, FileMode.Open, FileAccess.Read))
                using (CypherStream cypherStream = new CypherStream(loadsaveStream, file + password))
                using (StreamReader Load = new StreamReader(cypherStream))
                {
                    this.game.LoadState(Load);
                }

                if (deleteAfter)
                {
                    savegameStorage.DeleteFile(file);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected void DeleteStateFile()
        {
            // The state file that a resume after deactivation removes.
            string fileName = "suspend";
            using IsolatedStorageFile savegameStorage = IsolatedStorageFile.GetUserStoreForApplication();
            if (savegameStorage.FileExists(fileName))
            {
                savegameStorage.DeleteFile(fileName);
            }
        }

        protected DownloadStringFinishDelegate downloadStringFinish;

        /// <summary>
        /// Blocks until the request completes, since t.Result waits. dialogShowed is cleared before
        /// the callback. A failed request surfaces as an exception from t.Result and reaches the
        /// catch, which reports error=true with a fixed message.
        /// </summary>
        protected void DownloadString(string url, DownloadStringFinishDelegate downloadStringFinish)
        {
            this.downloadStringFinish = downloadStringFinish;
            try
            {
                dialogShowed = true;
                try
                {
                    Task<string> t = MakeAsyncRequest(url);
                    this.dialogShowed = false;
                    downloadStringFinish(false, t.Result);
                }
                finally
                {//for error
                    this.dialogShowed = false;
                }
            }
            catch (Exception)
            {
                dialogShowed = false;
                downloadStringFinish.Invoke(true, "Please check your internet connection");
            }
        }
        /// <summary>
        /// Sends an empty-bodied POST with a form content type; FromAsync wraps the Begin/End pair,
        /// and the continuation reads the whole response body as text.
        /// </summary>
        private Task<string> MakeAsyncRequest(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            var task = Task.Factory.FromAsync(
                request.BeginGetResponse,
                asyncResult => request.EndGetResponse(asyncResult),
                (object)null);

            return task.ContinueWith(t => ReadStreamFromResponse(t.Result));
        }

        private static string ReadStreamFromResponse(WebResponse response)
        {
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader sr = new StreamReader(responseStream))
            {
                return sr.ReadToEnd();
            }
        }

        #endregion

        #region game events

        /// <summary>
        /// The prompt is prefilled with the name saved by the last submission.
        /// </summary>
        private void game_SubmitScore(string level, int score)
        {
            string nick = game_LoadString("nick");
            EnterText("Submit score", "Enter your name", nick, SubmitEnterTextFinish);
        }

        EnterTextFinishDelegate enterTextFinish;

        private void SubmitEnterTextFinish(string text)
        {
            // A null or empty name still calls SubmitStart with it but sends no request.
            if (string.IsNullOrEmpty(text))
            {
                game.Sources.Scores.SubmitStart(text);
                return;
            }
            StartSubmit(text);
        }

        private void StartSubmit(string nick)
        {
            nickName = nick;
            // The raw name is saved; only the escaped copy goes to SubmitStart, which returns the
            // request URL.
            game_SaveString("nick", nick);
            nick = Uri.EscapeDataString(nick);
            string url = this.game.Sources.Scores.SubmitStart(nick);
            DownloadString(url, SubmitDownloadStringFinish);
        }

        /// <summary>
        /// A reply of "1" to "3" gives that many stars. "0" gives the not-saved message. A
        /// non-numeric reply such as "abc" gives the invalid-response message, unless the name
        /// starts with '@', in which case the raw reply is shown.
        /// </summary>
        public void SubmitDownloadStringFinish(bool error, string result)
        {
            if (error)
            {
                this.game.Sources.Scores.SubmitEnd(result, 0);
            }
            else
            {
                byte stars;
                if (byte.TryParse(result, out stars))
                {
                    if (stars <= 0 || stars > 3)
                    {
                        this.game.Sources.Scores.SubmitEnd("Your score was not saved, try it again later", 0);
                    }
                    else
                    {
                        this.game.Sources.Scores.SubmitEnd(string.Empty, stars);
                    }
                }
                else//not valid response
                {
                    if (nickName.StartsWith("@"))
                    {
                        this.game.Sources.Scores.SubmitEnd(result, 0);
                    }
                    else
                    {
                        this.game.Sources.Scores.SubmitEnd("Invalid response, try it again later", 0);
                    }
                }
            }
        }

        private void game_OnSycnhronizeScore()
        {
            // The prompt is prefilled with the last sync code entered.
            EnterText("Synchronize score", "Enter sync code", syncCode, SyncCodeEnterTextFinish);
        }

        private void SyncCodeEnterTextFinish(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                // An empty or null code is passed to SyncStart as both arguments, and no request
                // is made.
                game.Sources.Scores.SyncStart(text, text);
                return;
            }
            StartSync(text);
        }

        /// <summary>
        /// starts download sync data from server
        /// </summary>
        /// <param name="code"></param>
        private void StartSync(string code)
        {
            syncCode = code;
            code = Uri.EscapeDataString(code);
            // SyncStart gets the raw code and its escaped form.
            string url = this.game.Sources.Scores.SyncStart(syncCode, code);
            DownloadString(url, SyncDownloadStringFinish);
        }

        public void SyncDownloadStringFinish(bool error, string result)
        {
            if (error)
            {
                this.game.Sources.Scores.SyncDataDownloaded(result, string.Empty);
            }
            else if (!string.IsNullOrEmpty(result) && result[0] == '1')
            {
                // ask password
                this.game.Sources.Scores.SyncDataDownloaded(string.Empty, result.Substring(1));
                EnterText("Synchronize score", "Enter your web password", "", SyncPassEnterTextFinish);
            }
            else if (!string.IsNullOrEmpty(result) && result[0] == '0')
            {
                this.game.Sources.Scores.SyncDataDownloaded(result.Substring(1), string.Empty);
            }
            else
            {
                this.game.Sources.Scores.SyncDataDownloaded("Invalid response, try it again later", string.Empty);
            }
        }

        /// <summary>
        /// Re-prompts, prefilled with the last attempt, each time SyncPasswordEntered returns
        /// false; this code sets no retry limit.
        /// </summary>
        void SyncPassEnterTextFinish(string text) 
        {
            if (!this.game.Sources.Scores.SyncPasswordEntered(text))
            {
                EnterText("Invalid password", "Enter your web password", text, SyncPassEnterTextFinish);
            }
        }

        /// <summary>
        /// Implementations show a text prompt and pass the entered text to the delegate; the
        /// callbacks here treat null or empty text as no input.
        /// </summary>
        protected abstract void EnterText(string caption, string textBefore, string defText, EnterTextFinishDelegate enterTextFinish);

        #endregion
    }
}
