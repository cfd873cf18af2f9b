/*
 * Reads touch input for a virtual stick, shift, bomb and stone buttons and MENU/SAVE buttons, and
 * draws them together with a short "mission saved" banner. Update lays everything out in screen
 * pixels and writes input into the shared KeysState. The stick runs first because it sets scale,
 * which the action and menu buttons size themselves from. Draw maps those screen positions into
 * the given view using the ratio of the smaller dimensions. Key flags are only ever set to true
 * here; QuickSavePressed is the one value written both ways.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using MissionLib.Forms.Controls;

namespace MissionLib
{
    // Třída pro ovládaní hry pomocí ovladače na dotykovém displeji

    public class Joystick
    {
        private SourcesData Sources;

        private ControlTexture TextureBack; // textura s pozadím ovladače
        private ControlTexture TextureCenter; // textura se středem ovladače
        private ControlTexture TextureButton; // textura s tlačítky
        /// <summary>
        /// Ratio of stick size to background texture height, set by UpadteJoyistick and reused for
        /// the knob, the action buttons and the menu buttons.
        /// </summary>
        private float scale;

        /// <summary>
        /// Screen-pixel top-left corner of the stick background.
        /// </summary>
        private Vector2 backPos;     // pozice ovladače
        /// <summary>
        /// Screen-pixel centre of the knob, which is drawn around centerOrigin.
        /// </summary>
        private Vector2 centerPos;   // pozice prostředku
        private Vector2 centerOrigin;// střed prostředku
        private Color centerColor;

        /// <summary>
        /// 1.2 times the stick scale, applied to the knob texture that the action buttons reuse.
        /// </summary>
        private float btnScale;     // měřítko vykreslení tlačítek
        private Vector2 btnShiftPos; // pozice tlačítka posunu 
        private Vector2 btnBombPos; // pozice tlačítka bomby 
        private Vector2 btnStonePos; // pozice tlačítka stone
        private SpriteMenuItem spriteBomb; // sprite bomby nad tlačítkem bomby
        private SpriteMenuItem spriteStone; // sprite na tlačítku stone
        private bool showBomb;  // true zobrazí tlačítko bomby
        private bool showStone;  // true zobrazí tlačíko stone

        private Color btnShiftColor;  // barva tlačítka
        private Color btnBombColor;  // barva tlačítka bomby
        private Color btnStoneColor;  // barva tlačítka stone
        private Color btnMenuColor;  // barva tlačítek menu

        private Table MenuBtnBack;  // textura pozadí pod tlačítky Menu a SaveGame
        private SpriteFont Font;      // font pro tlačítka Menu

        private Vector2 btnMenuPos;     // pozice tlačítka MENU
        private Vector2 btnMenuSize;    // velikost tlačítka   MENU
        private Vector2 btnSavePos;     // pozice tlačítka SAVE
        private Vector2 btnSaveSize;    // velikost tlačítka  SAVE
        private Vector2 savedTextPos;   // pozice textu "savegame"
        private Vector2 savedTextSize;  // velikost textu "savegame"
        private float savedTextScale;   // měřítko textu "savegame"

        /// <summary>
        /// margin / 2 is integer division and gives 3.
        /// </summary>
        private short margin = 6;      // okraje
        private string menuText = "MENU";  // text tlačítka MENU
        private string saveText = "SAVE";  // text tlačítka SAVE

        private string savedText = "mission saved"; // text uložení pozice

        /// <summary>
        /// Seconds left for the saved banner; −1 hides it until Scores.ShowSaveGameText restarts
        /// it.
        /// </summary>
        private float savedTextShowTime = -1;  // pokud je >0, tak se zobrazuje text o uložení pozice
        private float savedTextTime = 2;       // délka zobrazení upozornění uložení pozice [s]
       

        public Joystick(SourcesData sources)
        {
            Sources = sources;

            TextureBack = Sources.DataTextures[DataTexture.JoystickBack];
            TextureCenter = Sources.DataTextures[DataTexture.JoystickCenter];
            TextureButton = Sources.DataTextures[DataTexture.LevelTile];
            Font = Sources.Fonts[FontType.MenuButtons];

            // Half the knob rectangle, so the knob is drawn centred on centerPos.
            centerOrigin = new Vector2(0.5f * TextureCenter.Rect.Width, 0.5f * TextureCenter.Rect.Height);

            // One shared frame draws both MENU and SAVE, with a translucent white fill (alpha 192)
            // at layer 0.94.
            MenuBtnBack = new Table(Sources.DataTextures[DataTexture.MenuPauseButtonBorder])
            {
                Settings = Sources.Settings,
                BackgroundColor = Color.FromNonPremultiplied(255,255,255,192),  
                DefaultLayerDepth=0.94f,
            };

            // Both sprites are looked up through SpecialItems rather than by fixed item names.
            spriteBomb = new SpriteMenuItem(Sources.GameData, Sources.Items[Sources.SpecialItems[SpecialItem.Bomb]], Position.Zero);
            spriteStone = new SpriteMenuItem(Sources.GameData, Sources.Items[Sources.SpecialItems[SpecialItem.Stone]], Position.Zero);

            btnMenuColor = Color.FromNonPremultiplied(128, 128, 128, 128);
        }
       
        /// <summary>
        /// The stick must run first, because it sets scale, which UpdateButtons and
        /// UpdateMenuButtons read in the same frame.
        /// </summary>
        public void Update(GameTime gameTime, KeysState keyState, TouchData touchs, bool enabled)
        {
            // aktualizuje se ovladač
            UpadteJoyistick(keyState, touchs, enabled);

            // update tlačítek pro sípku, streelu a bombu
            UpdateButtons(gameTime, keyState, touchs, enabled);

            // update tlačítek Menu a Save(serializace)
            UpdateMenuButtons(gameTime, keyState, touchs,  enabled);
        }

        private void UpdateButtons(GameTime gameTime, KeysState keyState, TouchData touchs, bool enabled)
        {
            // Buttons reuse the knob texture, so their pixel size is its height times 1.2 × scale;
            // a 64 px knob at scale 1 gives 76.8 px.
            btnScale = scale * 1.2f;
            float btnSize = TextureCenter.Rect.Height * btnScale;
            btnShiftPos.Y = Sources.ScreenHeight - btnSize - margin;
            // The action buttons go on the side opposite the stick.
            btnShiftPos.X = Sources.Settings.JoistickIsRight ? margin : Sources.ScreenWidth - btnSize - margin;
            btnShiftColor = GameColors.TouchButtonNormal;
            // A touch anywhere in the button square raises Shift; touches are ignored while
            // disabled.
            if (enabled && touchs.IsMultiTouched(btnShiftPos, btnSize, btnSize)) keyState.Shift = true;


            btnBombColor = GameColors.TouchButtonNormal;
            // The bomb button exists only while at least one bomb is owned.
            showBomb = Sources.GameData.Property.Bomb > 0;
            if (showBomb)
            {
                btnBombPos.X = btnShiftPos.X;
                // Stacked above shift with a tenth of a button as gap: an 80 px button sits 88 px
                // higher.
                btnBombPos.Y = btnShiftPos.Y - btnSize * 1.1f;
                spriteBomb.Update(gameTime);
                // The sprite covers three quarters of the button and is centred by half the
                // leftover space; an 80 px button with a 60 px sprite is offset by 10 px each way.
                spriteBomb.Scale = 0.75f * btnSize / spriteBomb.Item.Graphic.Texture.CellSize;
                spriteBomb.Position = btnBombPos + 0.5f * (new Vector2(btnSize) - new Vector2(spriteBomb.Item.Graphic.Texture.CellSize * spriteBomb.Scale));
                if (enabled && touchs.IsMultiTouched(btnBombPos, btnSize, btnSize)) keyState.Bomb = true;
            }

            btnStoneColor = GameColors.TouchButtonNormal;
            showStone= Sources.GameData.Property.Stone > 0;
            if (showStone)
            {
                
                btnStonePos.X = btnShiftPos.X;
                // Stone goes above bomb when bomb is shown, otherwise directly above shift.
                btnStonePos.Y = (showBomb? btnBombPos.Y : btnShiftPos.Y) - btnSize * 1.1f;
                spriteStone.Update(gameTime);
                spriteStone.Scale = 0.75f * btnSize / spriteStone.Item.Graphic.Texture.CellSize;
                spriteStone.Position = btnStonePos + 0.5f * (new Vector2(btnSize) - new Vector2(spriteStone.Item.Graphic.Texture.CellSize * spriteStone.Scale));
                if (enabled && touchs.IsMultiTouched(btnStonePos, btnSize, btnSize)) keyState.Stone= true;
            }

            // Colours are chosen from keyState after the touch tests, so a flag already set before
            // this call also shows the button as pressed.
            if (keyState.Shift) btnShiftColor = GameColors.TouchButtonPressed;
            if (keyState.Bomb) btnBombColor = GameColors.TouchButtonPressed;
            if (keyState.Stone) btnStoneColor = GameColors.TouchButtonPressed;
        }
        /// <summary>
        /// Places the stick in a bottom corner, moves the knob to a touch and turns its offset into
        /// a direction. The stick side is half the smaller screen dimension times JoystickScale;
        /// 1280×720 at scale 1 gives 360 px.
        /// </summary>
        private void UpadteJoyistick(KeysState keyState, TouchData touchs, bool enabled)
        {
            // aktualizace pozice prstů
            float size = (Sources.ScreenWidth > Sources.ScreenHeight ? Sources.ScreenHeight / 2 : Sources.ScreenWidth / 2) * Sources.Settings.JoystickScale;  

            scale = size / TextureBack.Rect.Height;
            // The stick sits margin above the bottom and margin from the right or left edge,
            // depending on JoistickIsRight.
            backPos.Y = Sources.ScreenHeight - size - margin;
            if (Sources.Settings.JoistickIsRight)
                backPos.X = Sources.ScreenWidth - size - margin;
            else
                backPos.X = margin;

            float centerSize = TextureCenter.Rect.Height * scale;

            // Touches are searched in the stick square enlarged by 30 % of its size on every side;
            // a 360 px stick listens in a 576 px square.
            float percent = size*0.3f;
            RectangleF cRect = new RectangleF(backPos.X - percent, backPos.Y - percent, size + 2 * percent, size + 2 * percent);

            Vector2 newPos;
            if (Sources.GameData.Time.TotalSeconds < 0.3f)
                newPos = Vector2.Zero;  // struč vstupujícímu na level bylo aplikací tlačítek upravtno aktuální místo stisku
            else
                newPos = touchs.GetMultiTouchInArea(cRect, false);

            // Centre of the stick in its own local coordinates; a Vector2.Zero result from the
            // touch lookup counts as no touch.
            Vector2 mid = new Vector2(0.5f*size);

            // aktuální pozice prostředku
            if (enabled && newPos != Vector2.Zero && Vector2.Distance(mid, newPos - backPos) <= 0.5f * size + percent)
            {
                // The knob follows the finger only while it is within half the stick plus the 30 %
                // border of the centre; otherwise it rests at the centre.
                centerPos = newPos;
            }
            else
            {
                centerPos = new Vector2(backPos.X + 0.5f * size, backPos.Y + 0.5f * size);
            }

            // Vzdálenost pozice prstu od středu ovladače je větší než 30% velikosti ovladače
             
              // výpočet vektoru pohybu
            if (Vector2.Distance(centerPos- backPos, mid) >= 0.3f * centerSize)
            {
                // Beyond a dead zone of 30 % of the knob's size the knob is active; a 64 px knob
                // at scale 1 gives 19.2 px.
                centerColor = GameColors.TouchJoystickCenterActive;
                // The vector points from the finger back to the centre, so a finger left of centre
                // gives positive X and Left.
                Vector2 move = mid - (centerPos- backPos);

                if (enabled)
                {
                    // The larger component wins; equal components fall into the vertical branch.
                    if (Math.Abs(move.X) > Math.Abs(move.Y))
                    {
                        if (move.X > 0)
                        {
                            keyState.Arrow = MoveKey.Left;
                        }
                        else
                        {
                            keyState.Arrow = MoveKey.Right;
                        }
                    }
                    else
                    {
                        if (move.Y > 0)
                        {
                            // Positive Y means the finger is above centre, since screen Y grows
                            // downwards.
                            keyState.Arrow = MoveKey.Up;
                        }
                        else
                        {
                            keyState.Arrow = MoveKey.Down;
                        }
                    }
                }
            }
            else
            {
                // Inside the dead zone no direction is written.
                centerColor = Color.White;

                // If an arrow is already set, the knob is shifted three quarters of its size in
                // that direction so the stick shows that input.
                if (keyState.Arrow != MoveKey.None)
                {
                    // vypočte se pozice posunutí středu joysticku z předcházejícího posunu
                    centerColor = GameColors.TouchJoystickCenterActive; 


                    switch (keyState.Arrow)
                    {
                        case MoveKey.Left:
                            centerPos.X = centerPos.X - centerSize * 0.75f;
                            break;
                        case MoveKey.Right:
                            centerPos.X = centerPos.X + centerSize * 0.75f;
                            break;
                        case MoveKey.Up:
                            centerPos.Y = centerPos.Y - centerSize * 0.75f;
                            break;
                        case MoveKey.Down:
                            centerPos.Y = centerPos.Y + centerSize * 0.75f;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sizes MENU and SAVE from their text, places them in opposite top corners, runs the saved
        /// banner and reads touches on both buttons.
        /// </summary>
        public void UpdateMenuButtons(GameTime gameTime, KeysState keyState, TouchData touchs, bool enabled)
        {
            // Averages scale with 0.25, then stretches width by 1.25 and height by 1.1; scale 1
            // gives 0.78125 × 0.6875.
            Vector2 btnMenuScale = ((scale + 0.25f) * 0.5f) * new Vector2(1.25f,1.1f) ;
            btnMenuSize = Font.MeasureString(menuText) * btnMenuScale;
            // MENU sits margin/2 from the top, while SAVE sits at margin.
            btnMenuPos.Y = margin / 2;
            // MENU goes on the stick's side and SAVE on the other.
            btnMenuPos.X = Sources.Settings.JoistickIsRight ? Sources.ScreenWidth - btnMenuSize.X - margin / 2 : margin / 2;

            btnSaveSize = Font.MeasureString(saveText) * btnMenuScale;
            btnSavePos.Y = margin;
            btnSavePos.X = Sources.Settings.JoistickIsRight ? margin / 2 : Sources.ScreenWidth - btnSaveSize.X - margin / 2;
           
            // příznak zobrazení potvrzení uložení pozice
            if (Sources.Scores.ShowSaveGameText) 
            {
              // bylo se uloženo se zobrazí potvrzeni o uložení
                savedTextShowTime = savedTextTime;
                // The flag is consumed here, so each save restarts the 2 s banner once.
                Sources.Scores.ShowSaveGameText = false;
            }

            if (savedTextShowTime>=0)
            {
                // dekrementace času potvrzeni o uložení pozice 
                savedTextShowTime = savedTextShowTime - (float)gameTime.ElapsedGameTime.TotalSeconds; 

                savedTextScale = btnMenuScale.X * 0.66f;
                savedTextSize = Font.MeasureString(savedText);  
                // Seconds since the banner appeared.
                float pozice= savedTextTime - savedTextShowTime; // aktuální pozice v s

                // The banner slides down from just above the screen to margin during the first 0.2
                // s, holds until 1.3 s, then slides back up over the remaining 0.7 s; at 0.1 s its
                // top is −height + (height + 6) × 0.5.
                savedTextPos.Y = -savedTextSize.Y + (savedTextSize.Y + margin) * (pozice < 0.2f ? pozice / 0.2f : pozice < 1.3f ? 1 : 1 - (pozice - 1.3f) / (savedTextTime - 1.3f));
                // Horizontal screen centre; Draw uses half the text width as origin, so the banner
                // is centred.
                savedTextPos.X = Sources.ScreenWidth * 0.5f;
            }
            
            if (enabled && touchs.IsMultiTouched(btnMenuPos, btnMenuSize.X, btnMenuSize.Y)) keyState.Exit = true;
           
            // While enabled, this is true only in frames where SAVE is touched; while disabled,
            // the previous value is kept.
            if (enabled) Sources.QuickSavePressed = enabled && touchs.IsMultiTouched(btnSavePos, btnSaveSize.X, btnSaveSize.Y);
           
        }
       
        public void Draw(RectangleF viewRect)
        {
            float full = (Sources.ScreenWidth > Sources.ScreenHeight ? Sources.ScreenHeight : Sources.ScreenWidth);
            // With a 1280×720 screen and a 640×360 view, matrixScale is 0.5, so every position and
            // scale is halved before the view offset is added.
            float matrixScale = (viewRect.Width > viewRect.Height ? viewRect.Height : viewRect.Width) / full;
            Vector2 pos = new Vector2(viewRect.X, viewRect.Y);

            // vykreslení ovladače
            Sources.SpriteBatch.Draw(TextureBack.Texture, backPos* matrixScale + pos, TextureBack.Rect,Color.White , 0,Vector2.Zero, scale * matrixScale, SpriteEffects.None, 0.92f);
            // The knob is drawn at depth 0.921, against the background's 0.92.
            Sources.SpriteBatch.Draw(TextureCenter.Texture, centerPos* matrixScale + pos, TextureCenter.Rect, centerColor, 0, centerOrigin, scale * matrixScale, SpriteEffects.None, 0.921f);

            // vykreslení tlačítek
            Sources.SpriteBatch.Draw(TextureCenter.Texture, btnShiftPos* matrixScale + pos, TextureCenter.Rect, btnShiftColor, 0, Vector2.Zero, this.btnScale * matrixScale, SpriteEffects.None, 0.92f);
            if (showBomb)
            {
                Sources.SpriteBatch.Draw(TextureCenter.Texture, btnBombPos * matrixScale + pos, TextureCenter.Rect, btnBombColor, 0, Vector2.Zero, this.btnScale * matrixScale, SpriteEffects.None, 0.92f);
                // Sprite scale and position are changed in place, and UpdateButtons recomputes
                // them each frame, so each Draw must follow an Update or the mapping is applied
                // twice.
                spriteBomb.Scale *= matrixScale;
                spriteBomb.Position = spriteBomb.Position * matrixScale + pos;
                // Alpha 160 makes the item sprite translucent over its button.
                spriteBomb.Move.MaskColor= Color.FromNonPremultiplied(255,255,255,160);
                spriteBomb.Zindex = 0.921f;
                spriteBomb.Draw(Sources.SpriteBatch);
            }
            if (showStone)
            {
                Sources.SpriteBatch.Draw(TextureCenter.Texture, btnStonePos * matrixScale + pos, TextureCenter.Rect, btnStoneColor, 0, Vector2.Zero, this.btnScale * matrixScale, SpriteEffects.None, 0.92f);
                spriteStone.Scale *= matrixScale;
                spriteStone.Position = spriteStone.Position * matrixScale + pos;
                spriteStone.Move.MaskColor = Color.FromNonPremultiplied(255, 255, 255, 160);
                spriteStone.Zindex = 0.921f;
                spriteStone.Draw(Sources.SpriteBatch);
            }


            // MENU
            float borderScale = 1;
            Vector2 pb = btnMenuPos*matrixScale + pos;
            RectangleF btnRect = new RectangleF( pb.X, pb.Y, btnMenuSize.X * matrixScale, btnMenuSize.Y * matrixScale);

            // The border shrinks when the button is lower than twice the border texture height
            // minus 2; with an 18 px border texture the limit is 32 px, and a 24 px button gets
            // 0.75.
            if (btnRect.Height < 2 * (MenuBtnBack.Texture.Rect.Height - 2)) borderScale = btnRect.Height / (2 * (MenuBtnBack.Texture.Rect.Height - 2));

            MenuBtnBack.DrawStringToRect(menuText, Sources.SpriteBatch, Font, btnRect, Color.Gray, borderScale, new Vector2(0.5f));


            // SAVE
            Vector2 pp = btnSavePos * matrixScale + pos;
            RectangleF savedRect = new RectangleF(pp.X, pp.Y, btnSaveSize.X * matrixScale, btnSaveSize.Y * matrixScale);
            // SAVE reuses the border scale computed from MENU.
            MenuBtnBack.DrawStringToRect(saveText, Sources.SpriteBatch, Font, savedRect, Color.Gray, borderScale, new Vector2(0.5f));

            // text po stisku klávesy quicksave
            if (savedTextShowTime > 0)
            {
                // Drawn only while time remains, so the final frame of the countdown at exactly
                // zero is skipped.
                Sources.SpriteBatch.DrawString(Font, savedText, savedTextPos* matrixScale + pos, Color.White, 0, new Vector2(savedTextSize.X * 0.5f, 0), savedTextScale * matrixScale, SpriteEffects.None, 0.921f);
            }
         }
    }
}
