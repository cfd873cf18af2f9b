using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MissionLib.Forms;
using MissionLib.Forms.Controls;



namespace MissionLib
{
    // Třída pro zobrazení dialogového okna s vlastním textem, provedení akce po potvzení OK

    public class MsgDialog
    {
        private GameData game;          
        private Vector2 size;           // odhad velikosti dialogu
        private string caption;         // titulek okna
        private string text;            // text dialogu
        private SpriteFont font;        // font textu

        public Form frmButtons; // okno s tlačítky
        public Button btnOk;    // tlačítko ok

        private float captionHeight;
        private float captionScale = 0.4f; // měřítko titulku dialogu
        private float textScale = 0.2f;    // měřítko texu dialogu

        /// <summary>
        ///  Pokud true - probíhá zobrazení dialogu
        /// </summary>
        public bool Showed {get; private set; }

        private float buttonsHeight;

        public MsgDialog(GameData game)
        {
            this.game = game;
            Showed = false;

             // font dialogu
            font = game.Sources.Fonts[FontType.GUI];

            frmButtons = new Form(null, game.Sources);
            frmButtons.ShowBorder = false;
            frmButtons.Font = font;

            btnOk = new Button(game.Sources.TableButton, "  OK  ")
            {
                EnterClicked = true,
                BorderScale = 0.66f,
            };
            frmButtons.AddControl(btnOk);
            // With both Enter and Esc mapped to OK, either key closes the dialog.
            btnOk.EscClicked = true;

            frmButtons.CurrentContorl = btnOk;

            frmButtons.LoadContent(game.Sources.SpriteBatch);
        }

        /// <summary>
        /// Zobrazi dialog Msg
        /// </summary>
        /// <param name="caption">titulek okna</param>
        /// <param name="text">text dialogu</param>
        public void Show(string caption, string text)
        {
            this.caption = caption;
            this.text = text ?? ""; 

            // byla připravena velikost okna
            var captionSize = font.MeasureString(caption) * captionScale;
            var textSize = font.MeasureString(this.text) * textScale;

            // Width is the wider of the two texts. Height is caption plus text plus half a caption
            // of spacing, and the buttons row is added below.
            size = new Vector2(MathHelper.Max(captionSize.X, textSize.X), captionSize.Y + textSize.Y+ 0.5f * captionSize.Y);
            captionHeight = captionSize.Y;

            frmButtons.CurrentContorl = btnOk;
            // Estimated button row height: scaled caption text plus twice the scaled border
            // height.
            buttonsHeight = frmButtons.TextScale * frmButtons.Font.MeasureString(btnOk.Caption).Y * 0.66f * 0.75f + 2 * btnOk.BorderScale * 0.66f * game.Sources.TableButton.Texture.Rect.Height;

            size.Y += buttonsHeight;

            Showed = true;
        }

        /// <summary>
        /// Update dialogu - musí se vždy volat
        /// </summary>
        public void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            frmButtons.Update(gameTime, keyState, touchs);

            // Keys and touches are cleared so the press that confirmed OK is not also handled by
            // the game in the same frame.
            if (btnOk.Clicked) 
            {
                // potvrzení OK - ukončení dialogu
                Showed = false;

                // zrušení stisknutých kláves
                keyState.Exit = false;
                keyState.Enter = false;
                keyState.Space = false;
                touchs.Touchs.Clear();
            }
        }

        /// <summary>
        /// Vykreslí dialog
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="view">oblast vykreslování - rozsah dialogového okna</param>
        /// <param name="matrixScale">poměr velikosti okna a šířky obrazovky - pro všechny size a postion na view</param>  
        public void Draw(GameTime gameTime, RectangleF view, float matrixScale)
        {
            // TableBig.Draw returns the scale at which it fitted the dialog into view. All sizes
            // are divided by matrixScale to convert them into view units.
            float scale = game.Sources.TableBig.Draw(game.Sources.SpriteBatch, view, size.X / matrixScale, size.Y / matrixScale, 0.95f);

            // Centres the scaled dialog in view.
            float x = view.X + (view.Width - scale * size.X / matrixScale) / 2;
            float y = view.Y + (view.Height - scale * size.Y / matrixScale) / 2;

            // titulek
            game.Sources.SpriteBatch.DrawString(font, caption, new Vector2(x, y - 0.2f * captionHeight * scale / matrixScale), Color.White, 0, Vector2.Zero, captionScale * scale / matrixScale, SpriteEffects.None, 0.951f);
           
            // text dialogu
            game.Sources.SpriteBatch.DrawString(font, text, new Vector2(x, y + captionHeight * scale / matrixScale), Color.Silver, 0, Vector2.Zero, textScale * scale / matrixScale, SpriteEffects.None, 0.951f);

            // okno s buttons
            frmButtons.Draw(gameTime, new RectangleF(x, y + (size.Y - buttonsHeight) * scale / matrixScale, scale * size.X / matrixScale, scale * buttonsHeight / matrixScale));

        }
    }
}
