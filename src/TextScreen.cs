/*
 * Shows a scrollable page with a header, a back button and body text. Before display, the text's
 * `{...}` tokens are replaced by numeric ids that refer to inline item sprites, tappable links or
 * command buttons. `LoadContent` must run after `Text` is set, because it rewrites `Text` and
 * builds the `sprites` and `urls` maps. `Draw` measures the laid-out text height for the current
 * orientation, and `Update` uses that height to limit scrolling. `offsetY` holds the scroll
 * position; it is reset on restart and saved and restored as one line.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace MissionLib
{
    public class TextScreen : GameMenuBase
    {
        public string Header;
        public string Text;
        public SpriteFont Font;
        public float FontScale = 0.4f;

        private Dictionary<int, SpriteMenuItem> sprites = null;
        /// <summary>
        /// Scroll distance in content units, kept between 0 and the measured text height minus the
        /// visible extent.
        /// </summary>
        protected float offsetY = 0f;
        private Dictionary<int, TextUrl> urls = null;

        /// <summary>
        /// Content heights measured for even (`height0`) and odd (`height1`) rotations, because the
        /// text wraps differently in each orientation.
        /// </summary>
        private float height0;
        private float height1;

        public override void Initialize()
        {

        }

        public override void LoadContent()
        {
            base.LoadContent();

            Font = Sources.Fonts[FontType.Text];

            // Tokens starting with `#`, `!` or `%` are left untouched. `@` makes a link and `$`
            // makes a button, with optional display text after `|`. Any other token names an item
            // sprite, and a leading `*` makes it animate.
            if(Text.Contains("{"))
            {
                int uuid = 0;

                int i = Text.IndexOf('{');
                while(i >= 0)
                {
                    string s = Text.Substring(i + 1, Text.IndexOf('}', i) - i - 1);
                    if (!s.StartsWith("#") && !s.StartsWith("!") && !s.StartsWith("%"))
                    {
                        if(s.StartsWith("@") || s.StartsWith("$"))
                        {
                            if (urls == null) urls = new Dictionary<int, TextUrl>();

                            bool isButt = s.StartsWith("$");
                            s = s.Substring(1);

                            string[] lst = s.Split('|');
                            TextUrl url = new TextUrl { Href = lst[0], Text = (lst.Length == 1 ? lst[0] : lst[1]) };
                            url.IsButton = isButt;
                            // Links and buttons receive ids counting down from -1, separate from
                            // sprite uuids. For example, `{$store|Buy}` becomes `{-1}`.
                            uuid--;
                            urls.Add(uuid, url);

                            // `s` has lost its prefix, so adding 2 skips the brace and prefix. For
                            // `{$store|Buy}`, `s` has length 9, and `i + 11` points at the closing
                            // brace, which is kept.
                            Text = Text.Substring(0, i + 1) + uuid + Text.Substring(i + s.Length + 2);
                        }
                        else
                        {
                            if (sprites == null) sprites = new Dictionary<int, SpriteMenuItem>();

                            bool isActive = s.StartsWith("*");
                            if (isActive) s = s.Substring(1);

                            SpriteMenuItem spr = new SpriteMenuItem(Sources.GameData, Sources.Items[s], Position.Zero);
                            if (isActive)
                            {
                                spr.RepeatAction = true;
                                spr.Move.StartAction();
                            }
                            sprites.Add((int)spr.Uuid, spr);

                            // The extra 1 for active tokens accounts for the stripped `*`. For
                            // `{*coin}`, `i + 4 + 1 + 1` lands on the closing brace.
                            Text = Text.Substring(0, i + 1) + spr.Uuid + Text.Substring(i + s.Length + 1 + (isActive ? 1 : 0));
                        }
                    }

                    // Scanning resumes after the current opening brace, so the just-inserted id is
                    // not reparsed.
                    i = Text.IndexOf('{', i + 1);
                }
            }
        }

        public override void UnloadContent()
        {
            if (sprites != null)
                sprites.Clear();
            sprites = null;
        }

        public override void RestartGame(object parameters)
        {
            base.RestartGame(parameters);

            offsetY = 0f;
        }

        public override void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            base.Update(gameTime, keyState, touchs);

            // Shifts touch positions by the scroll offset, so taps hit the scrolled content areas.
            touchs.Offset.Y = offsetY;

            // Any confirm or back input returns to the main menu and skips the rest of the update,
            // including scrolling.
            if (keyState.Exit || keyState.Enter || keyState.Space || touchs.BackButton || touchs.IsTouched(BackButtonArea) == GestType.Tap)
            {
                SwitchGameTo = GameType.MainMenu;
                SwitchGame = true;

                return;
            }

            if (sprites != null)
            {
                foreach(SpriteMenuItem s in sprites.Values)
                    s.Update(gameTime);
            }

            if (urls != null && touchs.Touchs.Count > 0)
            {
                foreach(TextUrl url in urls.Values)
                {
                    if (touchs.IsTouched(url.Area) == GestType.Tap)
                    {
                        if (url.IsButton)
                            DoButtonCommand(url.Href);
                        else
                            Sources.Scores.OpenUrl(url.Href);
                    }
                }
            }

            // The scroll limit is the measured content height minus the visible extent along that
            // axis. For example, a height of 1500 on an 800-high screen allows 700. The heights
            // come from the previous `Draw`, so they are 0 before the first frame.
            ScrollScreen(gameTime, keyState, touchs, 0f, (GameBase.Rotation % 2 == 0 ? height0 - Sources.ScreenHeight : height1 - Sources.ScreenWidth), ref offsetY);
        }

        public override void Draw(GameTime gameTime)
        {
            // The scroll translation is applied after the rotation transform, so it moves along
            // the screen axis that matches the content's vertical. That is -y at 0, +x at 1, +y at
            // 2 and -x at 3.
            int ang = GameBase.Rotation % 4;
            float dx = (ang == 3 ? -offsetY : (ang == 1 ? offsetY : 0));
            float dy = (ang == 2 ? offsetY : (ang == 0 ? -offsetY : 0));

            Matrix mat = TransformationMatrix * Matrix.CreateTranslation(dx, dy, 0);

            Sources.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, null, null, null, mat);
            Sources.Graphics.GraphicsDevice.Clear(Color.Black);

            DrawHeader(Header, 0f, true);

            DrawBackButton(GameColors.TileCurrent, 0f);

            DrawText(Text, DataRect);

            DrawDialogs(gameTime);

            Sources.SpriteBatch.End();
        }

        protected virtual void DrawDialogs(GameTime gameTime) { }
        
        protected void DrawText(string text, Rectangle rect)
        {
            float t = DrawText(text, rect, Font, FontScale, sprites, urls);

            // Stores the bottom of the laid-out text plus the margin for the current orientation,
            // for the next `Update` scroll limit.
            if (GameBase.Rotation % 2 == 0)
                height0 = rect.Y + rect.Height + t + DataMargin;
            else
                height1 = rect.Y + rect.Height + t + DataMargin;
        }

        public override void SaveState(StreamWriter stream)
        {
            stream.WriteLine(offsetY);
        }

        public override void LoadState(StreamReader stream)
        {
            offsetY = (float)Convert.ToDouble(stream.ReadLine());
        }

        /// <summary>
        /// Handles `$` button tokens. "store" and "rate" both open the store, with `true` only for
        /// rating, and "syncMenu" requests a switch to the synchronize screen. Other commands are
        /// ignored.
        /// </summary>
        protected virtual void DoButtonCommand(string command)
        {
            if (command == "store")
            {
                Sources.Scores.ShowStore(false);

            }
            else if (command == "rate")
            {
                Sources.Scores.ShowStore(true);
            }
            else if (command == "syncMenu")
            {
                SwitchGameTo = GameType.Synchronize;
                SwitchGame = true;
            }
        }
    }
}
