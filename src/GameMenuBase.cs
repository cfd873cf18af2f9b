/*
 * Provides a base for menu screens that lay out content in a frame sized to the screen and rotated
 * by quarter turns. The screens draw a header and a back button, scroll content with arrow keys,
 * flicks or drags, and render marked-up text with inline images, sprites, links and buttons.
 * Layout values are built lazily by LoadCurrentMatrix and cached in two slots, one for even and
 * one for odd Rotation; every layout property refreshes the cache before reading it. ScrollScreen
 * keeps flick and drag state between frames, and RestartGame clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MissionLib
{
  public abstract class GameMenuBase : GameBase
  {
    /// <summary>
    /// Cache key in the form "rotation;width;height" for the even-rotation slot; it stays null
    /// until the first load, so that load always computes.
    /// </summary>
    private string matrix0setFor;
    private string matrix1setFor;
    private Matrix transformationMatrix0;
    private Matrix transformationMatrix1;
    private Rectangle viewRect0;
    private Rectangle viewRect1;
    private short margin0;
    private short margin1;
    private Rectangle dataRect0;
    private Rectangle dataRect1;

    /// <summary>
    /// Calls LoadCurrentMatrix first, then reads the slot that matches the parity of Rotation; the
    /// three properties below follow the same pattern.
    /// </summary>
    protected int DataMargin
    {
      get
      {
        LoadCurrentMatrix();
        return Rotation % 2 != 0 ? margin1 : margin0;
      }
    }

    protected Rectangle DataRect
    {
      get
      {
        LoadCurrentMatrix();
        return Rotation % 2 != 0 ? dataRect1 : dataRect0;
      }
    }

    protected Rectangle ViewRect
    {
      get
      {
        LoadCurrentMatrix();
        return Rotation % 2 != 0 ? viewRect1 : viewRect0;
      }
    }

    protected Matrix TransformationMatrix
    {
      get
      {
        LoadCurrentMatrix();
        return Rotation % 2 != 0 ? transformationMatrix1 : transformationMatrix0;
      }
    }

    /// <summary>
    /// Recomputes only when the key for the current parity differs, so rotations 0 and 2 share a
    /// slot but still force a rebuild because their keys differ.
    /// </summary>
    private void LoadCurrentMatrix()
    {
      string key = Rotation + ";" + Sources.ScreenWidth + ";" + Sources.ScreenHeight;
      if (Rotation % 2 == 0)
      {
        if (matrix0setFor == key)
          return;
      }
      else if (matrix1setFor == key)
        return;
      // For odd rotations width and height swap, so the view is laid out in the turned
      // orientation; a 1280x800 screen at rotation 1 gives an 800x1280 view.
      int width = Rotation % 2 == 0 ? Sources.ScreenWidth : Sources.ScreenHeight;
      int height = Rotation % 2 == 1 ? Sources.ScreenWidth : Sources.ScreenHeight;
      Vector2 center = new Vector2(width / 2f, height / 2f);
      Vector3 origin = new Vector3(center, 0.0f);
      Vector3 position = Rotation % 2 != 0 ? new Vector3(Sources.ScreenWidth / 2f, Sources.ScreenHeight / 2f, 0.0f) : new Vector3(center, 0.0f);
      // Moves the view centre to the origin, turns it by Rotation quarter turns, then moves it to
      // the screen centre; for even rotations both centres are the same point.
      Matrix matrix = Matrix.CreateTranslation(-origin) * Matrix.CreateRotationZ(Rotation * 1.570796f) * Matrix.CreateTranslation(position);
      Rectangle viewRect = new Rectangle(0, 0, width, height);
      // Averages the two axes scaled against 1280x800: a 1280x800 view gives (100+80)/2 = 90, and
      // an 800x1280 view gives (62.5+128)/2 = 95.
      short margin = (short)((100 * width / 1280.0 + 80 * height / 800.0) / 2.0);
      // With margin 90 on 1280x800 this gives (45, 180, 1190, 530): 45 pixels on each side, two
      // margins on top for the header and one at the bottom.
      Rectangle dataRect = new Rectangle(margin / 2, 2 * margin, width - margin, height - 3 * margin);
      if (Rotation % 2 == 0)
      {
        viewRect0 = viewRect;
        transformationMatrix0 = matrix;
        matrix0setFor = key;
        margin0 = margin;
        dataRect0 = dataRect;
      }
      else
      {
        viewRect1 = viewRect;
        transformationMatrix1 = matrix;
        matrix1setFor = key;
        margin1 = margin;
        dataRect1 = dataRect;
      }
    }

    public override void LoadContent()
    {
      GuiFont = Sources.Fonts[FontType.GUI];
      BackTexture = Sources.DataTextures[DataTexture.BackButton];
    }

    protected void DrawHeader(string text)
    {
      DrawHeader(text, 0.0f, false);
    }

    protected void DrawHeader(string text, float addX, bool spaceForBackButton)
    {
      Vector2 textSize = GuiFont.MeasureString(text);
      // Picks a scale that makes the text height 10/7 of DataMargin, because 0.714 is 5/7 and it
      // is applied to half the height.
      float scale = (float) (DataMargin * 0.714285731315613 / (textSize.Y / 2.0));
      Vector2 scaledSize = GuiFont.MeasureString(text) * scale;
      // If the header is wider than DataRect, less the back button and a 6-pixel gap when
      // requested, the scale shrinks in proportion so the header fits exactly.
      if (scaledSize.X > DataRect.Width - (double) (spaceForBackButton ? BackButtonSize + 6f : 0.0f))
        scale *= (DataRect.Width - (spaceForBackButton ? BackButtonSize + 6f : 0.0f)) / scaledSize.X;
      // The header baseline comes from the margin (6/7 of it, less a quarter of the scaled
      // height), so the header sits in the band above DataRect, which begins at two margins.
      Sources.SpriteBatch.DrawString(GuiFont, text, new Vector2(DataRect.X + addX, (float) (2.0 * DataMargin * 0.428571432828903) - (float) ((double) scale * textSize.Y / 4.0)), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
    }

    /// <summary>
    /// The back button is 0.8 margins tall; DrawHeader reserves the same width when
    /// spaceForBackButton is set.
    /// </summary>
    private float BackButtonSize
    {
      get
      {
        return 0.8f * DataMargin;
      }
    }

    protected void DrawBackButton(Color color, float addX = 0f)
    {
      float scale = BackButtonSize / BackTexture.Rect.Height;
      // Right-aligns the button to DataRect's right edge and places its bottom at 1.6 margins.
      Vector2 position = new Vector2(DataRect.X + DataRect.Width - BackTexture.Rect.Width * scale + addX, 1.6f * DataMargin - BackTexture.Rect.Height * scale);
      Sources.SpriteBatch.Draw(BackTexture.Texture, position, BackTexture.Rect, color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
      // Set on every draw, so hit tests use the position and size from the latest frame.
      BackButtonArea = new RectangleF(position.X, position.Y, BackTexture.Rect.Width * scale, BackTexture.Rect.Height * scale);
    }

    /// <summary>
    /// Clears the scroll state so that a flick or drag from before the restart does not keep moving
    /// the new screen.
    /// </summary>
    public override void RestartGame(object parameters)
    {
      base.RestartGame(parameters);
      flickSpeed = 0.0f;
      lastDragPos = Vector2.Zero;
    }

    /// <summary>
    /// Computes one frame's scroll delta from arrow keys (500 pixels per second), a flick or a
    /// vertical drag, then clamps the offset the caller passes into [min, max].
    /// </summary>
    protected void ScrollScreen(GameTime gameTime, KeysState keyState, TouchData touchs, float min, float max, ref float offset)
    {
      float delta = 0.0f;
      if (keyState.Arrow == MoveKey.Down)
        delta = (float) (gameTime.ElapsedGameTime.TotalSeconds * 500.0);
      else if (keyState.Arrow == MoveKey.Up)
        delta = (float) (-gameTime.ElapsedGameTime.TotalSeconds * 500.0);
      if (touchs.Touchs.Count > 0)
      {
        OneTouch gesture = OneTouch.Empty;
        // The first flick in the list wins, and a flick takes priority over any drag in the same
        // frame.
        foreach (OneTouch touch in touchs.Touchs)
        {
          if (touch.Gesture == GestType.Flick)
          {
            gesture = touch;
            break;
          }
        }
        if (gesture.Gesture == GestType.Flick)
        {
          // The flick's Position.Y is kept as the speed in pixels per second.
          flickSpeed = gesture.Position.Y;
        }
        else
        {
          // With no flick, any running flick stops; the last VerticalDrag in the list is used, and
          // DragComplete clears lastDragPos so the next drag starts fresh.
          flickSpeed = 0.0f;
          foreach (OneTouch touch in touchs.Touchs)
          {
            if (touch.Gesture == GestType.VerticalDrag)
              gesture = touch;
            else if (touch.Gesture == GestType.DragComplete)
              lastDragPos = Vector2.Zero;
          }
          if (gesture.Gesture == GestType.VerticalDrag)
          {
            // Vector2.Zero means no earlier drag point, so the first drag frame only records its
            // position; moving the finger up gives a positive delta.
            if (lastDragPos != Vector2.Zero)
              delta = lastDragPos.Y - gesture.Position.Y;
            lastDragPos = gesture.Position;
          }
        }
      }
      // A running flick replaces the key or drag delta and loses 1% of its speed per call: 1000,
      // then 990, then 980.1.
      if (flickSpeed != 0.0)
      {
        delta = (float) (-flickSpeed * gameTime.ElapsedGameTime.TotalSeconds);
        flickSpeed *= 0.99f;
      }
      else
        flickSpeed = 0.0f;
      if (delta == 0.0)
        return;
      float previousOffset = offset;
      offset = Math.Max(Math.Min(offset + delta, max), min);
      // A flick only ends when clamping leaves the offset unchanged, that is when it hits min or
      // max, because the decay never reaches zero by itself.
      if (flickSpeed == 0.0 || previousOffset != offset)
        return;
      flickSpeed = 0.0f;
      lastDragPos = Vector2.Zero;
    }

    /// <summary>
    /// Lays out text word by word in rect with wrapping and returns how far the bottom of the last
    /// line falls past rect's bottom. Brace markup selects images, bold or header words, sprites,
    /// links and buttons.
    /// </summary>
    protected float DrawText(string text, Rectangle rect, SpriteFont Font, float FontScale, Dictionary<int, SpriteMenuItem> sprites = null, Dictionary<int, TextUrl> urls = null)
    {
      Vector2 position = new Vector2(rect.X, rect.Y);
      // The sample string has both ascenders and descenders, so the line height covers the full
      // glyph range.
      short lineHeight = (short) ((double) Font.MeasureString("XyjQ").Y * FontScale);
      string word = string.Empty;
      Vector2 size = Vector2.Zero;
      SpecialWord specialWord = SpecialWord.Word;
      SpriteMenuItem spriteMenuItem = null;
      ControlTexture controlTexture = null;
      int key = 0;
      float extraLineSpace = 0.0f;
      Color backgroundColor = Sources.TableButton.BackgroundColor;
      float defaultLayerDepth = Sources.TableButton.DefaultLayerDepth;
      // Overrides TableButton's shared colour and depth for the buttons drawn here; both are
      // restored after the loop.
      Sources.TableButton.BackgroundColor = Color.Aqua;
      Sources.TableButton.DefaultLayerDepth = 0.1f;
      while (!string.IsNullOrEmpty(text))
      {
        // Braces are separators too, so markup always starts a new token.
        int splitIndex = text.IndexOfAny(spaces);
        char ch;
        // When no separator is left, the rest of the text is the last word, and ch is set to a
        // space so no line break or markup follows.
        if (splitIndex == -1)
        {
          ch = ' ';
          word = text;
          text = string.Empty;
        }
        else
        {
          ch = text[splitIndex];
          if (splitIndex == 0 && ch == '{')
          {
            // In a {%...%} block, a leading '!' shows the content only in the full version;
            // without it, only in the trial. When shown, just the markers are removed; otherwise
            // the block up to the next "%}" is cut.
            if (text[splitIndex + 1] == '%')
            {
              bool negated = text[splitIndex + 2] == '!';
              int endIndex = text.IndexOf("%}", splitIndex);
              if ((!negated && Sources.IsTrial) || (negated && !Sources.IsTrial))
              {
                text = text.Remove(endIndex, 2).Remove(splitIndex, 2 + (negated ? 1 : 0));
                continue;
              }
              text = text.Remove(splitIndex, endIndex - splitIndex + 2);
              continue;
            }
            // For any other brace the '{' is dropped, the token runs to the next '}', and ch
            // becomes '}' to mark it as markup.
            text = text.Substring(1);
            splitIndex = text.IndexOf('}');
            ch = text[splitIndex];
          }
          // A trailing space stays in the word so its measured width includes the gap; a newline
          // or brace is not kept.
          word = text.Substring(0, splitIndex + (ch == ' ' ? 1 : 0));
          text = text.Substring(splitIndex + 1);
        }
        specialWord = SpecialWord.Word;
        float scale = 1f;
        float rotation = 0.0f;
        if (ch == '}')
        {
          if (word.StartsWith("#"))
          {
            specialWord = SpecialWord.Image;
            word = word.Substring(1);
            if (word.Contains("|"))
            {
              string[] strArray = word.Split('|');
              word = strArray[0];
              for (int index = 1; index < strArray.Length; ++index)
              {
                // Options after '|' that start with "r" give a rotation in degrees, parsed with
                // the invariant culture, so {#Name|r90} turns the image a quarter turn.
                if (strArray[index].StartsWith("r"))
                  rotation = MathHelper.ToRadians((float) Convert.ToDouble(strArray[index].Substring(1), CultureInfo.InvariantCulture));
              }
            }
            // The name is matched to DataTexture without regard to case; the image is scaled to
            // 75% of the line height.
            controlTexture = Sources.DataTextures[(DataTexture) Enum.Parse(typeof (DataTexture), word, true)];
            scale = 0.75f * lineHeight / controlTexture.Rect.Height;
            size = new Vector2(controlTexture.Rect.Width * scale, controlTexture.Rect.Height * scale);
          }
          else if (word.StartsWith("!"))
          {
            specialWord = SpecialWord.Bold;
            // Underscores stand for spaces, because a real space would end the token; a second '!'
            // makes it a header at 1.25 times the size with a quarter line of extra space after
            // it.
            word = word.Substring(1).Replace("_", " ");
            if (word.StartsWith("!"))
            {
              specialWord = SpecialWord.Header;
              word = word.Substring(1);
              scale = 1.25f;
              extraLineSpace = lineHeight * 0.25f;
            }
          }
          else
          {
            // A numeric token with a value of 0 or more picks a sprite from sprites; a negative
            // one picks an entry from urls.
            key = Convert.ToInt32(word);
            if (key >= 0)
            {
              specialWord = SpecialWord.Sprite;
              spriteMenuItem = sprites[key];
              spriteMenuItem.Scale = 0.75f * lineHeight / spriteMenuItem.Item.Graphic.Texture.CellSize;
              size = new Vector2(spriteMenuItem.Item.Graphic.Texture.CellSize * spriteMenuItem.Scale);
            }
            else
            {
              specialWord = urls[key].IsButton ? SpecialWord.Button : SpecialWord.Url;
              word = urls[key].Text;
            }
          }
        }
        if (specialWord == SpecialWord.Word || specialWord == SpecialWord.Url || (specialWord == SpecialWord.Button || specialWord == SpecialWord.Header) || specialWord == SpecialWord.Bold)
          size = Font.MeasureString(word) * FontScale * scale;
        if (specialWord == SpecialWord.Button)
          size += new Vector2(2f * Sources.TableButton.Texture.Rect.Height * ButtonBorderScale, 0.0f);
        // Wraps when the item overflows, but a text item of at most two characters that starts
        // with '.' or ',' stays on the line.
        if ((double) position.X + size.X - rect.X > rect.Width && (specialWord != SpecialWord.Word && specialWord != SpecialWord.Url && specialWord != SpecialWord.Header && specialWord != SpecialWord.Bold || word.Length > 2 || !word.StartsWith(".") && !word.StartsWith(",")))
        {
          // An item already at the line start, or a header, is not moved down; if it is still too
          // wide, it is shrunk to exactly the width of rect.
          if (specialWord != SpecialWord.Header && position.X > rect.X)
          {
            position.X = rect.X;
            position.Y = (float) ((double) position.Y + lineHeight + extraLineSpace);
            extraLineSpace = 0.0f;
          }
          if ((double) position.X + size.X - rect.X > rect.Width)
          {
            scale = scale * rect.Width / size.X;
            size *= rect.Width / size.X;
          }
        }
        // Stores the drawn area on the TextUrl so the caller can hit-test the link or button.
        if (specialWord == SpecialWord.Url || specialWord == SpecialWord.Button)
          urls[key].Area = new RectangleF(position.X, position.Y, size.X, size.Y);
        if (specialWord == SpecialWord.Sprite)
        {
          spriteMenuItem.Position = new Vector2(position.X, position.Y + 0.5f * (lineHeight - size.Y));
          spriteMenuItem.Zindex = 0.5f;
          spriteMenuItem.Draw(Sources.SpriteBatch);
        }
        else if (specialWord == SpecialWord.Image)
          Sources.SpriteBatch.Draw(controlTexture.Texture, new Vector2(position.X + scale * controlTexture.Rect.Width / 2f, position.Y + 0.5f * lineHeight), controlTexture.Rect, Color.White, rotation, new Vector2(controlTexture.Rect.Width / 2f, controlTexture.Rect.Height / 2f), scale, SpriteEffects.None, 0.5f);
        else if (specialWord == SpecialWord.Button)
          Sources.TableButton.DrawStringToRect(word, Sources.SpriteBatch, Font, new RectangleF(position.X, position.Y - Sources.TableButton.Texture.Rect.Height * ButtonBorderScale + lineHeight * 0.25f * ButtonBorderScale, size.X, size.Y), Sources.TableButton.BackgroundColor, 0.5f);
        else
          Sources.SpriteBatch.DrawString(Font, word, position, specialWord == SpecialWord.Url ? Color.Aqua : (specialWord == SpecialWord.Word ? Color.Silver : Color.White), 0.0f, Vector2.Zero, FontScale * scale, SpriteEffects.None, 0.5f);
        position.X += size.X;
        if (ch == '\n')
        {
          position.X = rect.X;
          position.Y = (float) ((double) position.Y + lineHeight + extraLineSpace);
          extraLineSpace = 0.0f;
        }
      }
      Sources.TableButton.BackgroundColor = backgroundColor;
      Sources.TableButton.DefaultLayerDepth = defaultLayerDepth;
      // For example, rect Y 100 and height 500 with the last line at 560 and line height 30 gives
      // 560+30-600 = -10, so the text fits with 10 pixels to spare.
      return (float) ((double) position.Y + lineHeight - (rect.Y + rect.Height));
    }

    private Vector2 lastDragPos = Vector2.Zero;
    private float flickSpeed;
    private const float ButtonBorderScale = 0.66f;
    protected SpriteFont GuiFont;
    private ControlTexture BackTexture;
    protected RectangleF BackButtonArea;
    /// <summary>
    /// Token separators used by DrawText.
    /// </summary>
    private static char[] spaces = new char[4]{ '\n', ' ', '{', '}' };

    private enum SpecialWord
    {
      Word,
      Sprite,
      Url,
      Image,
      Header,
      Bold,
      Button,
    }
  }
}
