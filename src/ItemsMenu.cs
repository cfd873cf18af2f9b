/*
 * Shows a level status bar with the required diamond count, collected items and their counts,
 * power-up icons and a level clock, scaled to fit the view. Update must run before Draw each
 * frame. It refreshes counts, adds up the bar's unscaled width in menuWidth, derives Scale so the
 * bar fits maxWidth, sizes the icons, computes the clock and plays the countdown sound. Draw then
 * lays the same items out left to right with the same gaps, using DrawBackground for the frame and
 * DrawItem for each icon. The width sum in Update and the layout in Draw must list the same items
 * and gaps, or the content and its background drift apart.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace MissionLib
{
    // Doplňující menu k hlavnímu licího okna

    public class ItemsMenu
    {
        /// <summary>
        /// View width in pixels, set by the caller before Update; Update divides it by
        /// Settings.Scale and subtracts both margins to get maxWidth.
        /// </summary>
        public int viewWidth;

        /// <summary>
        /// Used horizontally in maxWidth and vertically in Draw, where it is not multiplied by
        /// Scale.
        /// </summary>
        public short Margin = 4;                // vzdálenost menu od okraje okna
        public short Padding = 12;              // odstup prvků v menu od jeho okraje  
        public short SpaceBetweenItems = 48;    // vzdálenost mezi prvky v menu
        public short SpaceBetweenText = 16;     // vzdášenost textu od ikony prvku

        public float TextYpadding = -2;         // vertikální posunutí textu o daný počet pixelů

        /// <summary>
        /// Overwritten by every Update, so a value assigned from outside lasts only until the next
        /// frame; Draw multiplies every unscaled length, texture part and font by it.
        /// </summary>
        public float Scale = 1;                 // pomocná proměnná výšky menu
        public bool ShowJoistick;               // true zobrazí se menu ovladač
        public bool ShowMenu;

        private GameData Game;

        /// <summary>
        /// Height of the middle background strip minus Padding above and below, in unscaled pixels;
        /// a 64 px strip with Padding 12 gives 40 px icons.
        /// </summary>
        private float IconSize { get { return rectMiddle.Height - 2 * Padding; } }

        private ControlTexture Texture;         // textura s prvkem menu
        private Rectangle rectLeft;             // část textury s levou kulatou částí pozadí  
        private Rectangle rectMiddle;            // část textury s prostřední obdélníkovou částí pozadí  

        /// <summary>
        /// Compared with the freshly formatted clock in Update to detect the moment the displayed
        /// second changes.
        /// </summary>
        private string timeText = "00:00";              // čas se aktualizuje pouze v sekundových intervalech

        private SpriteMenuItem Diamond;
        private SpriteMenuItem KeyW;
        private SpriteMenuItem KeyI;
        private SpriteMenuItem Bomb;
        private SpriteMenuItem Stone;
        private SpriteMenuItem Heart;
        private SpriteMenuItem Bike;
        private SpriteMenuItem Arrows;

        private SpriteFont Font;
        private SoundData countDown;
        /// <summary>
        /// Width of the digit 8, used as a fixed per-character width: every count text is sized as
        /// its length times this value rather than measured.
        /// </summary>
        private float fontCharWidth;
        private Color fontColor;
        private TimeSpan Time;
        private int maxWidth;
        /// <summary>
        /// Unscaled width of everything between the two rounded ends, built up in Update and used
        /// by Draw and DrawBackground.
        /// </summary>
        private float menuWidth;

        public ItemsMenu(GameData game)
        {
            Game = game;

            Texture = game.Sources.DataTextures[DataTexture.ItemsMenuBackground];
            // The left cap is half as wide as the texture is tall and is also drawn flipped as the
            // right cap.
            rectLeft = new Rectangle(Texture.Rect.Left, Texture.Rect.Top, Texture.Rect.Height / 2, Texture.Rect.Height);
            // The middle strip starts one pixel after the cap and leaves two pixels out of its
            // width; with a 100×40 texture at (0,0) the cap is (0,0,20,40) and the middle
            // (21,0,78,40).
            rectMiddle = new Rectangle(Texture.Rect.Left + rectLeft.Width + 1, Texture.Rect.Top, Texture.Rect.Width - rectLeft.Width - 2, Texture.Rect.Height);

            Font = game.Sources.Fonts[FontType.ItemsMenu];
            fontCharWidth = Font.MeasureString("8").X;
            fontColor = Color.White;

            // Sprites start at Position.Zero; DrawItem repositions each one every time it is
            // drawn.
            Diamond = new SpriteMenuItem(game, Game.Sources.Items["diamond"], Position.Zero);
            KeyW = new SpriteMenuItem(game, Game.Sources.Items["key-w"], Position.Zero);
            KeyI = new SpriteMenuItem(game, Game.Sources.Items["key-i"], Position.Zero);
            Bomb = new SpriteMenuItem(game, Game.Sources.Items["bomb"], Position.Zero);
            Stone = new SpriteMenuItem(game, Game.Sources.Items["stone"], Position.Zero);
            Heart = new SpriteMenuItem(game, Game.Sources.Items["heart"], Position.Zero);
            Bike = new SpriteMenuItem(game, Game.Sources.Items["bike"], Position.Zero);
            Arrows = new SpriteMenuItem(game, Game.Sources.Items["arrows"], Position.Zero);

            countDown = game.Sources.Sounds["countdown"];

        }
        public void Update(GameTime time)
        {
            // With viewWidth 800, Settings.Scale 2 and Margin 4 this gives 800 / 2 − 8 = 392.
            maxWidth = (int)(viewWidth / Game.Sources.Settings.Scale - 2 * Margin);

            // aktualizuje se ikony a texty v menu
            Diamond.Update(time);
            // "N0" adds group separators where the culture uses them, so 1234 may become five
            // characters, and the width estimate counts them all.
            Diamond.MenuText = Game.Property.Diamond.ToString("N0");

            KeyW.Update(time);
            KeyW.MenuText = Game.Property.WoodenKey.ToString("N0");

            KeyI.Update(time);
            KeyI.MenuText = Game.Property.IronKey.ToString("N0");

            Bomb.Update(time);
            Bomb.MenuText = Game.Property.Bomb.ToString("N0");

            Stone.Update(time);
            Stone.MenuText = Game.Property.Stone.ToString("N0");

            // These three get no count text here; DrawItem draws text only when MenuText is
            // non-empty.
            Heart.Update(time);
            Bike.Update(time);
            Arrows.Update(time);

            menuWidth = 0;
            // Width sum in the same order as Draw: required diamond count text, text gap, diamond
            // icon, text gap, collected diamond count.
            menuWidth += Game.Level.Diamonds.ToString("N0").Length * fontCharWidth;
            menuWidth += SpaceBetweenText + IconSize + SpaceBetweenText;
            menuWidth += Diamond.MenuText.Length * fontCharWidth;

            // Each item shown only when owned adds a group gap, its icon, a text gap and its
            // count, matching its DrawItem call in Draw.
            if (Game.Property.Bomb > 0)
            {
                menuWidth += SpaceBetweenItems + IconSize + SpaceBetweenText + Bomb.MenuText.Length * fontCharWidth;
            }

            if (Game.Property.Stone > 0)
            {
                menuWidth += SpaceBetweenItems + IconSize + SpaceBetweenText + Stone.MenuText.Length * fontCharWidth;
            }

            if (Game.Property.WoodenKey > 0)
            {
                menuWidth += SpaceBetweenItems + IconSize + SpaceBetweenText + KeyW.MenuText.Length * fontCharWidth;
            }

            if (Game.Property.IronKey > 0)
            {
                menuWidth += SpaceBetweenItems + IconSize + SpaceBetweenText + KeyI.MenuText.Length * fontCharWidth;
            }

            // Power-ups share one group gap and are a text gap apart, without counts; heart plus
            // arrows adds gap + icon + text gap + icon.
            if (Game.Property.Immortality || Game.Property.Bike || Game.Property.Arrows)
            {
                menuWidth += SpaceBetweenItems;
            }

            if (Game.Property.Immortality)
            {
                menuWidth += IconSize;
            }

            if (Game.Property.Bike)
            {
                menuWidth += (Game.Property.Immortality ? SpaceBetweenText : 0) + IconSize;
            }
            if (Game.Property.Arrows)
            {
                menuWidth += (Game.Property.Immortality || Game.Property.Bike ? SpaceBetweenText : 0) + IconSize;
            }


            // A final group gap before the clock and five characters for its mm:ss text.
            menuWidth += SpaceBetweenItems;
            menuWidth += 5 * fontCharWidth;

            var w = menuWidth + 2 * rectLeft.Width;

            // If the bar at the configured menu scale would exceed maxWidth, Scale makes it
            // exactly maxWidth wide; w 500, ItemsMenuScale 1, Settings.Scale 1 and maxWidth 392
            // give Scale 0.784.
            if (w * Game.Sources.Settings.ItemsMenuScale / Game.Sources.Settings.Scale > maxWidth)
            {
                Scale = maxWidth / w;
            }
            else
            {
                 Scale = Game.Sources.Settings.ItemsMenuScale / Game.Sources.Settings.Scale;
            }
           

            // Each sprite scale maps its texture cell onto IconSize × Scale; a 32 px cell with
            // IconSize 40 and Scale 1 gets 1.25.
            Diamond.Scale = Scale * IconSize / Diamond.Item.Graphic.Texture.CellSize;
            KeyW.Scale = Scale * IconSize / KeyW.Item.Graphic.Texture.CellSize;
            KeyI.Scale = Scale * IconSize / KeyI.Item.Graphic.Texture.CellSize;
            Bomb.Scale = Scale * IconSize / Bomb.Item.Graphic.Texture.CellSize;
            Stone.Scale = Scale * IconSize / Stone.Item.Graphic.Texture.CellSize;
            Heart.Scale = Scale * IconSize / Heart.Item.Graphic.Texture.CellSize;
            Bike.Scale = Scale * IconSize / Bike.Item.Graphic.Texture.CellSize;
            Arrows.Scale = Scale * IconSize / Arrows.Item.Graphic.Texture.CellSize;

            if (Game.Level.TimeIsLimited)
            {
                // Remaining time plus one second; with a 60 s limit and 59.5 s elapsed, Time is
                // 1.5 s and the clock reads 00:01.
                Time = Game.Level.TimeLimit.Add(TimeSpan.FromSeconds(1)) - Game.Time;
                               
                // Past the limit the clock stays at 00:00 rather than going negative.
                if (Time.TotalSeconds < 0)
                    Time = TimeSpan.Zero;
            }
            else
            {
                Time = Game.Time;
            }

            // mm holds only the minutes component, so an hour or more shows minutes modulo 60.
            var text = Time.ToString(@"mm\:ss");

            // poslednich 10 sekund
            if (Game.Level.TimeIsLimited && Time.TotalSeconds <= 11)  
            {
                // The text differs from the previous frame only when the shown second changes, so
                // the sound plays once per displayed second.
                if (timeText != text) // zmena sekundy
                {
                    // Pitch rises linearly from 0 at 11 s left to 1 at zero; at 5.5 s left it is
                    // 0.5.
                    countDown.Pitch = (float)((11 - Time.TotalSeconds) / 11); // zrychlení
                    countDown.Play(1,0,false);
                    countDown.Pitch = 0;
                }
            }

            timeText = text;
        }
        /// <summary>
        /// Uses the Scale, menuWidth and item texts prepared by the last Update.
        /// </summary>
        public void Draw(RectangleF view)
        {
            float yIcon;
            if (Game.Sources.Settings.ItemsMenuIsDown)
            {
                // At the bottom, the bar's scaled height and an unscaled Margin are taken off the
                // view's bottom edge; at the top only Margin is added.
                yIcon = view.Y + view.Height - Texture.Rect.Height * Scale - Margin;
            }
            else
            {
                yIcon = view.Y + Margin;
            }

            // Centres the scaled bar, both caps included, horizontally in the view.
            float xIcon = view.X + (view.Width - (menuWidth + 2 * rectLeft.Width) * Scale) / 2;

            // DrawBackground returns the left edge of the right cap, which becomes the right edge
            // for the clock.
            float xtime = DrawBackground(xIcon, yIcon);
            xIcon += rectLeft.Width * Scale;  // levý kulatý kraj menu

            // Text and icons start a scaled Padding below the bar's top, matching the IconSize
            // inset.
            yIcon += Padding * Scale;

            string s;

            // aktuální počet diamantů
            s = Game.Level.Diamonds.ToString("N0");
            Game.Sources.SpriteBatch.DrawString(Font, s, new Vector2(xIcon, yIcon + TextYpadding * Scale), Color.White, 0, Vector2.Zero, Scale, SpriteEffects.None, 0.915f);
            // Advances by the same estimated width the Update sum used.
            xIcon += (s.Length * fontCharWidth + SpaceBetweenText) * Scale;

            // zobrazená ikona diamantů / najít energii
            xIcon += DrawItem(Diamond, xIcon, yIcon, Game.Property.Diamond >= Game.Level.Diamonds ? Color.Lime : fontColor);

            // další dosažené předměty
            if (Game.Property.Bomb > 0)
            {
                // Gaps are scaled here, mirroring the unscaled sum in Update.
                xIcon += SpaceBetweenItems * Scale;
                xIcon += DrawItem(Bomb, xIcon, yIcon, fontColor);
            }

            if (Game.Property.Stone > 0)
            {
                xIcon += SpaceBetweenItems * Scale;
                xIcon += DrawItem(Stone, xIcon, yIcon, fontColor);
            }

            if (Game.Property.WoodenKey > 0)
            {
                xIcon += SpaceBetweenItems * Scale;
                xIcon += DrawItem(KeyW, xIcon, yIcon, fontColor);
            }

            if (Game.Property.IronKey > 0)
            {
                xIcon += SpaceBetweenItems * Scale;
                xIcon += DrawItem(KeyI, xIcon, yIcon, fontColor);
            }

            // One shared gap before the power-up icons, as in the width sum.
            if (Game.Property.Immortality || Game.Property.Bike || Game.Property.Arrows)
            {
                xIcon += SpaceBetweenItems * Scale;
            }

            if (Game.Property.Immortality)
            {
                xIcon += DrawItem(Heart, xIcon, yIcon, fontColor);
            }

            if (Game.Property.Bike)
            {
                // A text gap is inserted only between power-ups that are actually drawn.
                if (Game.Property.Immortality) xIcon += SpaceBetweenText * Scale;
                xIcon += DrawItem(Bike, xIcon, yIcon, fontColor);
            }
            if (Game.Property.Arrows)
            {
                if (Game.Property.Immortality || Game.Property.Bike) xIcon += SpaceBetweenText * Scale;
                xIcon += DrawItem(Arrows, xIcon, yIcon, fontColor);
            }

            // doba běhu levelu
            var size = Font.MeasureString(timeText);
            // The clock is right-aligned to the right cap using its measured width and turns red
            // under 11 s in a limited level; the width sum reserved 5 × fontCharWidth for it.
            Game.Sources.SpriteBatch.DrawString(Font, timeText, new Vector2(xtime - size.X * Scale, yIcon), Game.Level.TimeIsLimited && Time.TotalSeconds < 11 ? Color.Red : Color.White, 0, Vector2.Zero, Scale, SpriteEffects.None, 0.915f);
        }
        /// <summary>
        /// Draws a sprite at (x, y) and, if it has a count, the count after a text gap; returns the
        /// scaled width used so the caller can advance x. With IconSize 40, Scale 1,
        /// SpaceBetweenText 16, fontCharWidth 10 and text "12" it returns 40 + 16 + 20 = 76.
        /// </summary>
        private float DrawItem(SpriteMenuItem item, float x, float y, Color color)
        {
            // pozice prvku
            item.Position = new Vector2(x, y);
            item.Zindex = 0.915f;

            // vykreslí se ikona prvku
            item.Draw(Game.Sources.SpriteBatch);

            var w = IconSize * Scale;

            if (!String.IsNullOrEmpty(item.MenuText))
            {
                // vykreslí se počet vlastněných prvků
                w += SpaceBetweenText * Scale;
                // The count uses the colour passed in, so the diamond count turns lime once enough
                // diamonds are collected.
                Game.Sources.SpriteBatch.DrawString(Font, item.MenuText, new Vector2(x + w, y + TextYpadding * Scale), color, 0, Vector2.Zero, Scale, SpriteEffects.None, 0.915f);
                w += item.MenuText.Length * fontCharWidth * Scale;
            }

            return w;
        }
        /// <summary>
        /// Draws the left cap, the mirrored right cap and a middle strip stretched between them,
        /// all at depth 0.910, and returns the x where the right cap starts.
        /// </summary>
        private float DrawBackground(float x, float y)
        {
            // vykreslení levého kulatého kraje
            Game.Sources.SpriteBatch.Draw(Texture.Texture, new Vector2(x, y), rectLeft, Color.White, 0, Vector2.Zero, Scale, SpriteEffects.None, 0.910f);

            // vykreslení prvého kulatého kraje zrcadlově
            var x2 = x + (rectLeft.Width + menuWidth) * Scale;
            // The right cap starts after the left cap and the whole scaled content width.
            Game.Sources.SpriteBatch.Draw(Texture.Texture, new Vector2(x2, y), rectLeft, Color.White, 0, Vector2.Zero, Scale, SpriteEffects.FlipHorizontally, 0.910f);
            // The middle strip is then stretched horizontally by (x2 − x) / rectMiddle.Width so it
            // exactly fills the gap, while its height uses Scale.
            x += rectLeft.Width * Scale;

            // prostřední obdélník            
            Game.Sources.SpriteBatch.Draw(Texture.Texture, new Vector2(x, y), rectMiddle, Color.White, 0, Vector2.Zero, new Vector2((x2 - x) / rectMiddle.Width, Scale), SpriteEffects.None, 0.910f);

            return x2;
        }
    }
}
