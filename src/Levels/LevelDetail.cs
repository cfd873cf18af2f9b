/*
 * Lays out and draws the detail strip for the selected level inside Area: a narrowed number, a
 * preview cut from the shared atlas, the name, a data line, a status or score line with stars, and
 * start, submit, score-table and store buttons. Update hit-tests the buttons against the last
 * layout and animates the trial pulse. It then rebuilds the layout only when Refresh is set or the
 * level changes. Overflowing text is shortened first, then the number and preview are dropped,
 * then the rest is shrunk. DrawDetail replays the cached positions and scales.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionGameLib.MissionLib.Types;

namespace MissionLib.Levels
{
	public class LevelDetail : IDisposable
	{
		/// <summary>
		/// Level the cached layout belongs to; compared by reference to decide on a rebuild.
		/// </summary>
		LevelInfo level;

		/// <summary>
		/// Forces a rebuild on the next Update even for the same level; cleared by that rebuild.
		/// </summary>
		public bool Refresh;
		public RectangleF Area;
		float padding = 16 * 1;
		SpriteFont font;

		ControlTexture startTexture;
		ControlTexture submitTexture;
		ControlTexture starTexture;
		ControlTexture preview;

		ControlTexture storeTexture;

		ControlTexture scoreTexture;

		SourcesData Sources;

		bool show;

		public bool SubmitShow { get; private set; }
		public bool ScoreShow { get; private set; }
		public bool StartPressed { get; private set; }
		public bool SubmitPressed { get; private set; }
		public bool ScorePressed { get; private set; }

		public bool TrialPressed { get; private set; }

		bool numberShow;
		/// <summary>
		/// Digits are drawn at a third of their X scale, so numberSize.X is cut to a third to
		/// match.
		/// </summary>
		Vector2 numberSize; Vector2 numberScale;
		Vector2 numberPos;

		bool previewShow; 
		float previewScale; 
		Vector2 previewPos;

		float nameScale;
		Vector2 namePos;

		string dataText;
		float dataScale;
		Vector2 dataPos;

		string scoreText;
		Vector2 scorePos;
		Vector2 scoreSize;

		bool startShow;
		float startScale;
		Vector2 startPos;

		float submitScale;
		Vector2 submitPos;

		bool starsShow;
		float starsScale;
		Vector2 starsPos;

		bool storeShow;
		float storeScale;
		Vector2 storePos;

		/// <summary>
		/// Draw-time shrink for the text column, stars and store icon; 1 means the content fits.
		/// </summary>
		float scale = 1;

		Color scoreTextColor;
		/// <summary>
		/// Pulse state for trial-locked levels: the distance runs between 0 and 1 and the direction
		/// flips at either end.
		/// </summary>
		short scoreTextColorDirection = 1;
		float scoreTextColorDistance = 0;

		public LevelDetail(SourcesData sources)
		{
			Sources = sources;
			font = Sources.Fonts[FontType.LevelsMenu];
			starTexture = Sources.DataTextures[DataTexture.Star];
			startTexture = Sources.DataTextures[DataTexture.StartButton];
			submitTexture = Sources.DataTextures[DataTexture.SubmitButton];
			scoreTexture = Sources.DataTextures[DataTexture.ScoreButton];
			storeTexture = Sources.DataTextures[DataTexture.Store];
			preview = new ControlTexture();
			preview.Texture = Sources.LevelsPreviews;
		}

		public void Update(GameTime gameTime, LevelInfo level, TouchData touchs)
		{
			// A null level hides the panel, and no button of it is pressed.
			show = level != null;
			if (!show)
			{
				StartPressed = SubmitPressed = ScorePressed = TrialPressed = false;
				return;
			}
			
			// These tests use positions from the previous rebuild. Score and submit share
			// submitPos since at most one of them is shown.
			StartPressed = startShow && touchs.IsTouched(startPos, startTexture.Rect.Width * startScale, startTexture.Rect.Height * startScale) == GestType.Tap;
			SubmitPressed = SubmitShow && touchs.IsTouched(submitPos, submitTexture.Rect.Width * submitScale, submitTexture.Rect.Height * submitScale) == GestType.Tap;
			ScorePressed = ScoreShow && touchs.IsTouched(submitPos, scoreTexture.Rect.Width * submitScale, scoreTexture.Rect.Height * submitScale) == GestType.Tap;
			TrialPressed = false;
			if (level != null && level.Sources.IsTrial && !level.IsInTrial)
			{
				// Distance moves one unit per second, about 0.017 per frame at 60 frames per
				// second; clamping lands it exactly on 0 or 1, which flips the direction.
				scoreTextColorDistance = MathHelper.Clamp(scoreTextColorDistance + scoreTextColorDirection * (float)gameTime.ElapsedGameTime.TotalSeconds * 1, 0, 1);
				if (scoreTextColorDistance >= 1 || scoreTextColorDistance <= 0)
					scoreTextColorDirection *= -1;
				scoreTextColor = Color.Lerp(Color.White, Color.Red, MathHelper.SmoothStep(0, 1, scoreTextColorDistance));
				// Store tap area: from the score line's start to the strip's right edge, one
				// scaled score line tall.
				TrialPressed = touchs.IsTouched(scorePos, Area.X + Area.Width - scorePos.X, scoreSize.Y * dataScale * scale) == GestType.Tap;
			}
			else
				scoreTextColor = Color.Silver;


			if (!Refresh)
				{
				if (!show || this.level == level)
					return;
				}
			Refresh = false;
			this.level = level;

			padding = 16;

			float x = Area.X;

			numberShow = true;
			var numberText = MonoUtils.ScaleToArea(font, level.Number.ToString(), new Vector2(0, Area.Height), MonoUtils.TextAlign.Center, MonoUtils.TextAlign.Center);
			float numberTextScale = numberText.Scale;
			numberSize = new Vector2(numberText.Size.X / 3, numberText.Size.Y);
			numberScale = new Vector2(numberTextScale / 3, numberTextScale);
			numberPos = new Vector2(x, Area.Y + numberText.Add.Y);
			x += numberSize.X + padding;

			previewShow = true;
			if (previewShow)
			{
				preview.Texture = Sources.LevelsPreviews;
				preview.Rect = level.PreviewRect;
				// Height fills the strip: a 200x120 cell in a 60-pixel strip gets scale 0.5 and
				// takes 100 pixels plus padding.
				previewScale = Area.Height / preview.Rect.Height;
				previewPos = new Vector2(x, Area.Y);
				x += preview.Rect.Width * previewScale + padding;
			}

			float y = Area.Y;
			// The name gets just under a third of the strip height, at the top.
			var nameText = MonoUtils.ScaleToArea(font, level.Name, new Vector2(0, 0.99f * Area.Height / 3), MonoUtils.TextAlign.Start, MonoUtils.TextAlign.Center);
			Vector2 nameSize = nameText.Size;
			nameScale = nameText.Scale;
			namePos = new Vector2(x, Area.Y + nameText.Add.Y);

			// For 20x12 with 3 diamonds and a 90-second limit this gives 'size 20x12, 3 diamonds,
			// limit 01:30'; a zero limit is omitted.
			dataText = "size " + level.Width.ToString() + "x" + level.Height.ToString() + ", ";
			dataText += level.Diamonds.ToString() + " diamond" + (level.Diamonds > 1 ? "s" : "");
			if (level.TimeLimit.TotalSeconds > 0)
			{
				dataText += ", limit " + level.TimeLimit.ToString(@"mm\:ss");
			}
			// 'diamonds' is replaced before 'diamond' so no stray 's' remains, e.g. '3 d.'.
			string dataTextShort = dataText.Replace("diamonds", "d.").Replace("diamond", "d.");
			Vector2 dataSize = font.MeasureString(dataText);

			// Status text priority: trial lock first, then a saved score, then availability.
			if (level.Sources.IsTrial && !level.IsInTrial)
				scoreText = "mission unavailable in trial";
			else if (level.UserData != null)
				scoreText = "score: " + level.UserData.Score.ToString("N0");
			else
			{
				if (level.Available)
					scoreText = "mission available";
				else
					scoreText = "mission unavailable";
			}
			scoreSize = font.MeasureString(scoreText);

			float textHeight = MathHelper.Max(dataSize.Y, scoreSize.Y);

			// Chosen so 1.5 heights of the taller line fill two thirds of the strip: a 60-pixel
			// strip and 30-pixel lines give 40 / 45, about 0.89.
			dataScale = 2 * Area.Height / 3 / (1.5f * textHeight);

			// The score line's top sits 0.75 of its scaled height above the bottom; the data
			// line's top sits 0.7 of its own scaled height above that.
			y = Area.Y + Area.Height - scoreSize.Y * dataScale * 0.75f;
			scorePos = new Vector2(x, y);

			y -= dataSize.Y * dataScale * 0.7f;
			dataPos = new Vector2(x, y);

			y += dataSize.Y * dataScale;

			float startSize = 0;
			// Shown for available or scored levels not locked by trial; its width is reserved from
			// the text budget.
			startShow = (level.Available || level.UserData != null) && (!level.Sources.IsTrial || level.IsInTrial);
			if (startShow)
			{
				startScale = 0.6f * Area.Height / startTexture.Rect.Height;
				startSize = startTexture.Rect.Width * startScale;
				startPos = new Vector2(Area.X + Area.Width - startSize, Area.Y);
			}
			// Submit needs a positive score with no stars; otherwise, when trial allows, the
			// score-table button takes the same slot.
			SubmitShow = level.UserData != null && level.UserData.Stars <= 0 && level.UserData.Score > 0 && (!level.Sources.IsTrial || level.IsInTrial);
			ScoreShow = !SubmitShow && (!level.Sources.IsTrial || level.IsInTrial);

			if (SubmitShow || ScoreShow)
			{
				submitScale = MathHelper.Min(startSize / submitTexture.Rect.Width, 0.6f * Area.Height / submitTexture.Rect.Height);
				submitPos = new Vector2(Area.X + Area.Width - submitTexture.Rect.Width * submitScale, Area.Y + Area.Height - submitTexture.Rect.Height * submitScale);
			}

			storeShow = level.Sources.IsTrial && !level.IsInTrial;
			if (storeShow)
			{
				// The store icon fills from the score line's top to the strip's bottom,
				// right-aligned.
				storeScale = ((Area.Y + Area.Height - scorePos.Y - 0 * scoreSize.Y * dataScale)) / storeTexture.Rect.Height;
				storePos = new Vector2(Area.X + Area.Width - storeTexture.Rect.Width * storeScale, Area.Y + Area.Height - storeTexture.Rect.Height * storeScale + 0.125f * scoreSize.Y * dataScale);
			}

			starsShow = level.UserData != null && level.UserData.Stars > 0 && (!level.Sources.IsTrial || level.IsInTrial);
			if (starsShow)
			{
				starsScale = scoreSize.Y * dataScale * 0.5f / starTexture.Rect.Height;
				starsPos = new Vector2(scorePos.X + scoreSize.X * dataScale + padding, Area.Y + Area.Height - starTexture.Rect.Height * starsScale);
			}
			else
				starsScale = 0;

			// Up to three shortening steps follow (abbreviate diamonds, drop 'size ', drop 'limit
			// '), each only while the text overflows and the data line is the widest column.
			float width = CalcTotalWidth(nameSize.X, scoreSize.X, dataSize.X);
			if (width <= Area.Width - startSize)
			{
				//Действительно, есть свободное место
				scale = 1;
			}
			else if (dataSize.X * dataScale > MathHelper.Max(nameSize.X, scoreSize.X * dataScale))
			{
				dataText = dataTextShort;
				dataSize = font.MeasureString(dataText);
				width = CalcTotalWidth(nameSize.X, scoreSize.X, dataSize.X);
			}
			if (width <= Area.Width - startSize)
			{
				//Действительно, есть свободное место
				scale = 1;
			}
			else if (dataSize.X * dataScale > MathHelper.Max(nameSize.X, scoreSize.X * dataScale))
			{
				dataText = dataText.Replace("size ", "");
				dataSize = font.MeasureString(dataText);
				width = CalcTotalWidth(nameSize.X, scoreSize.X, dataSize.X);
			}
			if (width <= Area.Width - startSize)
			{
				//Действительно, есть свободное место
				scale = 1;
			}
			else if (dataSize.X * dataScale > MathHelper.Max(nameSize.X, scoreSize.X * dataScale))
			{
				dataText = dataText.Replace("limit ", "");
				dataSize = font.MeasureString(dataText);
				width = CalcTotalWidth(nameSize.X, scoreSize.X, dataSize.X);
			}
			if (width <= Area.Width - startSize)
			{
				//Действительно, есть свободное место
				scale = 1;
				return;
			}
			// Records that the preview was laid out, so its slot can be taken out of positions if
			// it is dropped.
			bool previewPlaced = previewShow;
			//Отключаем номер уровня
			if (width - (numberSize.X + padding) < Area.Width - startSize)
				numberShow = false;
			//Отключаем превью
			else if (previewShow && width - (preview.Rect.Width * previewScale + padding) < Area.Width - startSize)
				previewShow = false;
			else
			{
				// Both go when neither alone brings the width under the budget.
				numberShow = false;
				previewShow = false;
			}
			// Everything after the number, preview included, moves left by the number's slot.
			if (!numberShow)
			{
				float numberOffset = numberSize.X + padding;
				previewPos.X -= numberOffset;
				namePos.X -= numberOffset;
				dataPos.X -= numberOffset;
				scorePos.X -= numberOffset;
				starsPos.X -= numberOffset;
				width -= numberOffset;
			}

			// Then the text moves left by the preview slot if the preview was dropped.
			if (!previewShow & previewPlaced)
			{
				float previewOffset = preview.Rect.Width * previewScale + padding;
				namePos.X -= previewOffset;
				dataPos.X -= previewOffset;
				scorePos.X -= previewOffset;
				starsPos.X -= previewOffset;
				width -= previewOffset;
			}

			// A 500 width against a 400 budget gives scale 0.8; positions stay, only draw scales
			// change.
			if (width >= Area.Width - startSize)
			{
				scale = (Area.Width - startSize) / width;
			}
			else
				scale = 1;
		}

		/// <summary>
		/// Number and preview slots when shown, plus the widest of name, scaled data, and scaled
		/// score with the store slot; it reads the current show flags and scales, so those must be
		/// set first.
		/// </summary>
		private float CalcTotalWidth(float nameSizeX, float scoreSizeX, float dataSizeX)
		{
			float result = (numberShow ? numberSize.X + padding : 0) +
			(previewShow ? preview.Rect.Width * previewScale + padding : 0) +
			MathHelper.Max(MathHelper.Max(nameSizeX, dataSizeX * dataScale), scoreSizeX * dataScale +
			(storeShow ? storeTexture.Rect.Width * storeScale + padding : 0));
			return result;
		}

		/// <summary>
		/// Text sits at depth 0.5 and buttons at 0.51, so with front-to-back sorting the buttons
		/// draw on top.
		/// </summary>
		public void DrawDetail(SpriteBatch spriteBatch)
		{
			if (!show)
				return;

			if (numberShow)
			{
				spriteBatch.DrawString(font, level.Number.ToString(), numberPos, Color.White, 0, Vector2.Zero, numberScale, SpriteEffects.None, 0.5f);
			}

			if (previewShow)
			{
				spriteBatch.Draw(preview.Texture, previewPos, preview.Rect, Color.White, 0, Vector2.Zero, previewScale, SpriteEffects.None, 0.5f);
			}

			spriteBatch.DrawString(font, level.Name, namePos, Color.White, 0, Vector2.Zero, nameScale * scale, SpriteEffects.None, 0.5f);
			spriteBatch.DrawString(font, dataText, dataPos, Color.Silver, 0, Vector2.Zero, dataScale * scale, SpriteEffects.None, 0.5f);
			spriteBatch.DrawString(font, scoreText, scorePos, scoreTextColor, 0, Vector2.Zero, dataScale * scale, SpriteEffects.None, 0.5f);

			if (starsShow && level.UserData != null)
			{
				for (int i = 0; i < level.UserData.Stars; i++)
				{
					// Stars are spaced 1.02 star widths apart. The last term pulls them left by
					// their gap's shrink: a 200-pixel gap at scale 0.8 moves them 40 pixels,
					// keeping them after the shrunk score.
					spriteBatch.Draw(starTexture.Texture, starsPos + new Vector2(starTexture.Rect.Width * starsScale * scale * 1.02f * i - (starsPos.X - scorePos.X) * (1 - scale), 0), starTexture.Rect, Color.White, 0, Vector2.Zero, starsScale * scale, SpriteEffects.None, 0.5f);
				}
			}

			if (startShow)
			{
				spriteBatch.Draw(startTexture.Texture, startPos, startTexture.Rect, Color.White, 0, Vector2.Zero, startScale, SpriteEffects.None, 0.51f);
			}

			if (SubmitShow)
			{
				spriteBatch.Draw(submitTexture.Texture, submitPos, submitTexture.Rect, Color.White, 0, Vector2.Zero, submitScale, SpriteEffects.None, 0.51f);
			}

			if (ScoreShow)
			{
				spriteBatch.Draw(scoreTexture.Texture, submitPos, scoreTexture.Rect, Color.White, 0, Vector2.Zero, submitScale, SpriteEffects.None, 0.51f);
			}

			if (storeShow)
			{
				// Pulses with the trial status colour.
				spriteBatch.Draw(storeTexture.Texture, storePos, storeTexture.Rect, scoreTextColor, 0, Vector2.Zero, storeScale * scale, SpriteEffects.None, 0.51f);
			}

		}

		public void Dispose()
		{

		}
	}
}
