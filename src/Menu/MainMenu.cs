/*
 * Runs the game's main menu screen: a column of buttons that picks the next screen, items that
 * fall down the free space to the right of the menu, and a row or column of social and store icons
 * beside the last button. Initialize creates the sprite lists and LoadContent builds the form and
 * icons, so both must run before Update. Update reads clicks, moves and spawns the falling items,
 * and lays out the icons. Draw records where the form was drawn in menuArea, and the next Update
 * uses that rectangle for spawning and layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionLib.Forms;
using MissionLib.Forms.Controls;
using System.IO;
using Microsoft.Xna.Framework.Input;
using State = System.Int16;
using MapObject = System.Int16;

namespace MissionLib.Menu
{
    /// <summary>
    /// Until Draw has run once, menuArea is still Empty, so no items spawn and no icons are laid
    /// out.
    /// </summary>
    public class MainMenu : GameMenuBase
    {
        private List<TextRow> Texts;
        private Form menuForm;
        private Button btnPlay;
        private Button btnSettings;
        private Button btnSynchronize;
        private Button btnControls;
        private Button btnItems;
        private Button btnScores;
        private Button btnCredits;
        private Button btnExit;

        /// <summary>
        /// A clickable icon drawn next to the menu. Update recomputes Position, Scale and Visible
        /// every frame.
        /// </summary>
        private class SocialButton
        {
            public ControlTexture Texture;
            public Vector2 Position;
            public float Scale;
            public string Url;
            public bool Visible;
            public bool OnlyInTrial;
            public bool AfterSomeLevels;
        }
        /// <summary>
        /// The order of this list sets the order of placement, starting from the right edge or the
        /// bottom edge.
        /// </summary>
        List<SocialButton> SocialButtons; 
                                                
        /// <summary>
        /// Edge length in pixels of each falling item. It also sets the spawn height and the fall
        /// speed.
        /// </summary>
        short itemSize= 64;
        List<SpriteMenuItem> sprites;
        /// <summary>
        /// Countdown in milliseconds to the next spawn roll. It is reset to 100 after each roll.
        /// </summary>
        float chancePause = 100;
        /// <summary>
        /// Names repeated here are picked more often: boulder and diamond each have a 2 in 11
        /// chance, and every other name has 1 in 11.
        /// </summary>
        string[] possibleItems = { "boulder", "diamond", "boulder", "diamond", "brute-s", "brute-c", "brute-g", "brute-e", "brute-f", "tnt", "protege" };
        /// <summary>
        /// Screen rectangle of the form from the last Draw. Empty until the first Draw.
        /// </summary>
        RectangleF menuArea = RectangleF.Empty;

        public override void Initialize()
        {
            Texts = new List<TextRow>();
            sprites = new List<SpriteMenuItem>();
        }

        public override void LoadContent()
        {
            base.LoadContent();
            menuForm = new Form(Sources.TableBorder, Sources); menuForm.ShowBorder = false;
            menuForm.AlignLeft = true; menuForm.ColumnsMax = 2; menuForm.Zplus = -0.01f;
            menuForm.Font = Sources.Fonts[FontType.MainMenu];

            btnPlay = new Button(Sources.TableButton, "Play");
            btnSettings = new Button(Sources.TableButton, "Settings");            
            btnSynchronize = new Button(Sources.TableButton, "Load game");
            btnControls = new Button(Sources.TableButton, "Controls");
            btnItems = new Button(Sources.TableButton, "Items");
            btnScores = new Button(Sources.TableButton, "Scores");
            btnCredits = new Button(Sources.TableButton, "About");            
            if (Sources.IsXamlMode)
            {
                // In XAML mode this button is labelled "High scores", but a click still switches
                // to GameType.Exit.
                btnExit = new Button(Sources.TableButton, "High scores");
            }
            else
            {
                btnExit = new Button(Sources.TableButton, "Exit"); btnExit.EscClicked = true; btnExit.PlaySound = false;
            }

            menuForm.AddControl(btnPlay); 
            menuForm.AddControl(btnSettings);            
            menuForm.AddControl(btnSynchronize);
            menuForm.AddControl(btnControls);
            menuForm.AddControl(btnItems);
            menuForm.AddControl(btnScores);
            // The order of AddControl calls matters for layout: Update anchors the icons to the
            // last control. That control is Credits in XAML mode and Exit otherwise.
            if (Sources.IsXamlMode) menuForm.AddControl(btnExit);
            menuForm.AddControl(btnCredits);
            if (!Sources.IsXamlMode) menuForm.AddControl(btnExit);
            menuForm.CurrentContorl = btnPlay;
            menuForm.LoadContent(Sources.SpriteBatch);
        

            SocialButtons = new List<SocialButton>() 
            {                 
                new SocialButton() { Texture = Sources.DataTextures[DataTexture.SocialYt], Url = "http://www.youtube.com/ExampleStudioChannel" },
                new SocialButton() { Texture = Sources.DataTextures[DataTexture.SocialFb], Url = "http://www.facebook.com/ExampleStudioPage" },
                new SocialButton() { Texture = Sources.DataTextures[DataTexture.SocialTw], Url = "http://www.twitter.com/ExampleStudioFeed" },
                new SocialButton() { Texture = Sources.DataTextures[DataTexture.SocialWeb], Url = "http://www.studio-site.example" },
                new SocialButton() { Texture = Sources.DataTextures[DataTexture.Store], Url = "store", OnlyInTrial = true },
                new SocialButton() { Texture = Sources.DataTextures[DataTexture.Star], Url = "store", AfterSomeLevels = true }
            };
            
            
        }
        public override void UnloadContent()
        {
            
        }        

        public override void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            base.Update(gameTime, keyState, touchs);

            // While the message dialog is open, only the dialog gets input and no menu button is
            // read.
            if (Sources.MessageDialog.Showed == false)
            {
                menuForm.Update(gameTime, keyState, touchs);

                if (btnPlay.Clicked) { SwitchGameTo = GameType.LevelsMenu; }
                else if (btnSettings.Clicked) { SwitchGameTo = GameType.SettimgsGame; }                
                else if (btnCredits.Clicked) { SwitchGameTo = GameType.Credits; }
                else if (btnSynchronize.Clicked)
                {
                    // If loading succeeds, the method returns at once, so in that frame the
                    // falling items and icons are not updated.
                    if (Sources.Scores.LoadGame(true) == false)
                    {
                        Sources.MessageDialog.Show("Load game", "Game was never saved");
                    }
                    else return;
                }
                else if (btnScores.Clicked) { SwitchGameTo = GameType.Scores; }
                else if (btnItems.Clicked) { SwitchGameTo = GameType.Items; }
                else if (btnControls.Clicked) { SwitchGameTo = GameType.Controls; }
                else if (btnExit.Clicked) { SwitchGameTo = GameType.Exit; }

                // Load game is not in this list, so that button never sets SwitchGame. Opening the
                // dialog in the same frame also holds SwitchGame at false.
                SwitchGame = Sources.MessageDialog.Showed == false && (btnPlay.Clicked || btnSettings.Clicked || btnControls.Clicked || btnItems.Clicked || btnScores.Clicked || btnCredits.Clicked || btnExit.Clicked);
            }
            else Sources.MessageDialog.Update(gameTime, keyState, touchs);

            Rectangle rect = ViewRect;
            for (int i = 0; i < sprites.Count; i++)
            {
                sprites[i].Update(gameTime);
                if (sprites[i].Position.Y > rect.Y + rect.Height)
                {
                    // Removing at i and then decrementing i keeps the loop on the element that
                    // moved into this slot.
                    sprites.Remove(sprites[i--]);
                }
                else
                {
                    // The fall speed is half a cell per level step. For example, with itemSize 64,
                    // a frame of 0.016 s and SpeedSecondsPerCell 0.2, the item falls
                    // 0.5*64*0.016/0.2 = 2.56 pixels.
                    sprites[i].Position.Y += (float)(0.5 * itemSize * gameTime.ElapsedGameTime.TotalSeconds / Sources.GameData.Level.SpeedSecondsPerCell);
                    // Items whose graphic is an arrow have their angle turned by another quarter
                    // turn every frame.
                    if (sprites[i].Item.Properties.Brute_GraphicIsArrow) sprites[i].Move.Angle -= (float)(Math.PI / 2);
                }
            }
            chancePause -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (chancePause <= 0)
            {
                chancePause = 100;
                // A spawn is tried only after Draw has recorded menuArea and only when a full item
                // fits right of the form. Each roll then has a 15% chance, so about 1.5 spawns are
                // tried per second.
                if (menuArea != RectangleF.Empty && (menuArea.X + menuArea.Width) < (rect.X + rect.Width - itemSize) && SourcesData.Randomizer.NextDouble() <= 0.15)
                {
                    // The x value falls between the form's right edge and the view's right edge
                    // less one item, so the item does not overlap the menu or spill past the
                    // screen.
                    int x = SourcesData.Randomizer.Next((int)(menuArea.X + menuArea.Width), rect.X + rect.Width - itemSize);
                    bool correct = true;
                    foreach (SpriteMenuItem item in sprites)
                        if (item.Position.Y - itemSize <= rect.Y && item.Position.X <= x + itemSize && item.Position.X + itemSize >= x) { correct = false; break; }
                    if (correct)
                    {                        
                        SpriteMenuItem newItem = new SpriteMenuItem(Sources.GameData, Sources.Items[possibleItems[SourcesData.Randomizer.Next(possibleItems.Length)]], Position.Zero);                                                                       
                        // New items start one item height above the view, so they slide into
                        // sight.
                        newItem.Position = new Vector2(x, rect.Y - itemSize);
                        // Scales one texture cell to itemSize. For example, a CellSize of 32 gives
                        // a scale of 2.
                        newItem.Scale = (float)itemSize / newItem.Item.Graphic.Texture.CellSize;
                        newItem.Move.StartMoveAnimation(Position.Down);
                        newItem.Zindex = 0.1f;
                        sprites.Add(newItem);
                    }
                }
            }

            if (menuArea != RectangleF.Empty) // Social networks
            {
                Rectangle rectData = DataRect;
                Button lastBtn = menuForm.Controls[menuForm.Controls.Count - 1] as Button;
                // Each icon is 60% as tall as the last menu button.
                float socSize = lastBtn.LastArea.Height * 0.6f;
                int count = 0;
                // Counts the icons that will show, using the same test as in the loop below. An
                // icon marked OnlyInTrial shows only in trial mode. One marked AfterSomeLevels
                // shows only after at least 3 completed levels while the app is not yet rated.
                foreach (SocialButton soc in SocialButtons)
                    if ((soc.OnlyInTrial == false || Sources.IsTrial) && (soc.AfterSomeLevels == false || (Sources.CountOfCompletedLevels >= 3 && Sources.ApplicationRated == false))) count++;                
                // The icons are set in a row only if the row fits between the last button and the
                // data area's right edge. With socSize 30 and 4 icons, the row needs 1.5*30*4 =
                // 180 pixels; otherwise they go in a column.
                bool horisontal = (1.5f * socSize * count) < (rectData.X + rectData.Width - lastBtn.LastArea.X - lastBtn.LastArea.Width);
                // A row starts at the right edge and one icon height above the bottom of the last
                // button. A column starts one icon width in from the right edge, at the bottom of
                // the last button.
                Vector2 curSocPos = new Vector2(rectData.X + rectData.Width - (horisontal ? 0 : socSize),
                                                lastBtn.LastArea.Y + lastBtn.LastArea.Height - (horisontal ? socSize : 0));
                foreach (SocialButton soc in SocialButtons)
                {
                    // The tap is tested before Visible and Position are recomputed, so it uses the
                    // layout from the previous frame.
                    if (soc.Visible && Sources.MessageDialog.Showed == false && touchs.IsTouched(soc.Position, soc.Texture.Rect.Width * soc.Scale) == GestType.Tap)
                    {
                        // The special "store" value opens the store instead of a link. The
                        // AfterSomeLevels flag is passed through to ShowStore.
                        if (soc.Url == "store") Sources.Scores.ShowStore(soc.AfterSomeLevels);
                        else Sources.Scores.OpenUrl(soc.Url);
                    }
                    soc.Visible = (soc.OnlyInTrial == false || Sources.IsTrial) && (soc.AfterSomeLevels == false || (Sources.CountOfCompletedLevels >= 3 && Sources.ApplicationRated == false));
                    if (soc.Visible)
                    {
                        // A row scales by texture height and a column by texture width, so each
                        // icon spans socSize along the axis it is stacked on.
                        soc.Scale = socSize / (horisontal ? soc.Texture.Rect.Height : soc.Texture.Rect.Width);
                        if (horisontal) curSocPos.X -= socSize;
                        else curSocPos.Y -= socSize;
                        soc.Position = curSocPos;
                        // Leaves a gap of half an icon before the next one.
                        if (horisontal) curSocPos.X -= socSize * 0.5f; else curSocPos.Y -= socSize * 0.5f;
                        // An icon that would come within half an icon of the last button is
                        // hidden, even when it is eligible to show.
                        soc.Visible = soc.Position.X > lastBtn.LastArea.X + lastBtn.LastArea.Width + 0.5f * socSize;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // FrontToBack sorting orders the items by layer depth, so falling items at 0.1 go
            // behind icons at 0.9.
            Sources.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, null, null, null, TransformationMatrix);
            Sources.Graphics.GraphicsDevice.Clear(Color.Black);
            foreach (SpriteMenuItem item in sprites) item.Draw(Sources.SpriteBatch);
            DrawHeader("Mission game");
            menuForm.Draw(gameTime, new RectangleF(DataRect));
            // Stored here for the next Update, which needs the form's drawn rectangle to place
            // spawns and icons.
            menuArea = menuForm.LastFormRect;
            foreach (SocialButton soc in SocialButtons) if (soc.Visible) Sources.SpriteBatch.Draw(soc.Texture.Texture, soc.Position, soc.Texture.Rect, Color.White, 0, Vector2.Zero, soc.Scale, SpriteEffects.None, 0.9f);
            if (Sources.MessageDialog.Showed) Sources.MessageDialog.Draw(gameTime, new RectangleF(ViewRect), 1);
            Sources.SpriteBatch.End();
        }
                
        /// <summary>
        /// Only the form's state is saved; falling items and icon layout are rebuilt each frame.
        /// </summary>
        public override void SaveState(StreamWriter stream)
        {
            menuForm.SaveState(stream);
        }
        public override void LoadState(StreamReader stream)
        {
            menuForm.LoadState(stream);
        }
    }
}
