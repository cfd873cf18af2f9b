/*
 * Runs the mission selection screen: a grid of level tiles above a LevelDetail strip. LoadContent
 * loads saved scores, the level list and the previews atlas, builds one tile per level in list
 * order and lays everything out; rotation and resolution changes redo the layout and refresh the
 * strip. Update is modal while a score submission is pending. Otherwise it moves the selection
 * with arrows or taps, feeds the selected level to the strip, and acts on Enter, back, submit,
 * score-table and store input. currentIndex indexes both lists, with -1 selecting the back button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionGameLib.MissionLib.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using MissionLib.Levels;
using MissionGameLib.MissionLib.Tiles;
using System.IO;

namespace MissionLib.Levels
{
	public class LevelsMenu : GameMenuBase
	{
		List<LevelInfo> LevelInfos { get { return Sources.Levels; } }

		List<LevelTile> LevelTiles;
		ControlTexture LevelTexture;

		ControlTexture StarTileTexture;

		SpriteFont Font;
		int margin;

		RectangleF rectForDetail;

		LevelDetail levelDetail;

		Position tilesCount;
		/// <summary>
		/// -1 selects the back button: it is highlighted and Enter leads to the main menu.
		/// </summary>
		int currentIndex = -1;
		byte lastRotation = GameBase.Rotation;

		SoundData Sound, SoundClick;

		MoveKey lastMoveKey = MoveKey.None;

		RectangleF tilesArea;

		public override void Initialize()
		{
			LevelTiles = new List<LevelTile>();
		}

		/// <summary>
		/// Scored levels get their saved data; among unscored levels only the first three become
		/// available. The selection goes to the first available unscored level that trial mode
		/// allows, else to the last allowed scored level. For example, with A scored and B to E
		/// unscored, B to D are available and B is selected. Without setCurrent an existing
		/// selection is kept.
		/// </summary>
		void SetLevelsAvailable(bool setCurrent)
		{
			int trialCurrent = 0;
			if (setCurrent)
				currentIndex = -1;
			short availableLevelCount = 3;
			foreach (LevelInfo level in LevelInfos)
			{
				if (Sources.Scores.LevelScores != null && Sources.Scores.LevelScores.ContainsKey(level.Uuid))
				{
					level.UserData = Sources.Scores.LevelScores[level.Uuid];
					if (level.IsInTrial || !Sources.IsTrial)
						trialCurrent = LevelInfos.IndexOf(level);
				}
				else
				{
					level.UserData = null;
					// Post-decrement: the counter reads 3, 2, 1 for the first three unscored
					// levels.
					level.Available = availableLevelCount-- > 0;

					if (level.Available && level.UserData == null && currentIndex < 0)
					{
						if (level.IsInTrial || !Sources.IsTrial)
							currentIndex = LevelInfos.IndexOf(level);
					}
				}
			}
			if (currentIndex < 0) currentIndex = trialCurrent;
		}

		public override void LoadContent()
		{
			base.LoadContent();

			LevelTexture = Sources.DataTextures[DataTexture.LevelTile];
			StarTileTexture = Sources.DataTextures[DataTexture.StarToTile];
			Font = Sources.Fonts[FontType.LevelsMenu];
			Sound = Sources.Sounds["menu"];
			SoundClick = Sources.Sounds["menu-click"];

			Sources.Scores.LoadLocalScores();
			LevelLoader.LoadLevels(Sources, "levels", "levels");
			SetLevelsAvailable(true);
			levelDetail = new LevelDetail(Sources);

			Sources.LevelsPreviews = Sources.LoadTexture("levels", "levels");

			int x = 0;
			int y = 0;
			// 12 levels in a 1000x600 atlas give cells of 200 by 200 (three rows).
			int w = (Sources.LevelsPreviews.Width / 5);
			// The preview atlas is a grid five columns wide; each level's cell height is the atlas
			// height divided by the row count, both rounded up.
			int h = (int)Math.Ceiling(Sources.LevelsPreviews.Height / Math.Ceiling(LevelInfos.Count / 5f));

			foreach (LevelInfo level in LevelInfos)
			{
				LevelTiles.Add(new LevelTile(LevelTexture, level, Font, StarTileTexture));
				level.PreviewRect = new Rectangle(x, y, w, h);
				x += w;
				if (x >= Sources.LevelsPreviews.Width)
				{
					x = 0;
					y += h;
				}
			}
			SetPos();
		}

		/// <summary>
		/// Tiles use the data rect minus two margins of height. The strip is two margins tall and
		/// starts 2.5 margins above the screen's bottom, which is its height in even rotations and
		/// its width in odd ones.
		/// </summary>
		void SetPos()
		{
			margin = DataMargin;
			tilesArea = new RectangleF(DataRect);
			tilesArea.Height -= 2 * margin;

			tilesCount = LevelLoader.SetPosToLevelTiles(ref tilesArea, LevelTiles);

			rectForDetail = new RectangleF(tilesArea.X,
				(GameBase.Rotation % 2 == 0 ? Sources.ScreenHeight : Sources.ScreenWidth) - 2.5f * margin,
				tilesArea.Width,
				2 * margin);
			levelDetail.Area = rectForDetail;
		}

		/// <summary>
		/// Any parameters reset the selection. A string is taken as the uuid of a just-played
		/// level: the next later level that is available or scored and allowed in trial is selected
		/// and launched directly; otherwise the menu stays.
		/// </summary>
		public override void RestartGame(object parameters)
		{
			base.RestartGame(parameters);
			submitting = false;
			SetLevelsAvailable(parameters != null);
			levelDetail.Refresh = true;

			if (!String.IsNullOrEmpty(parameters as string))
			{
				bool found = false, next = false;
				for (int i = 0; i < LevelInfos.Count; i++)
				{
					var level = LevelInfos[i];
					if (level.Uuid == (parameters as string))
					{
						found = true;
						continue;
					}
					else if (found && (level.Available || level.UserData != null))
					{
						if (level.IsInTrial || !Sources.IsTrial)
						{
							currentIndex = i;
							next = true;
							break;
						}
					}
				}
				//Запускаем уровень
				if (next && (!Sources.IsTrial || LevelInfos[currentIndex].IsInTrial))
				{
					ExitParams = Sources.GetLevelFileName(LevelInfos[currentIndex].File);
					SwitchGameTo = GameType.MainGame;
					SwitchGame = true;
				}
			}
		}

		/// <summary>
		/// The atlas is loaded again by LoadContent.
		/// </summary>
		public override void UnloadContent()
		{
			Sources.LevelsPreviews.Dispose();
		}

		public override void ResolutionChanged()
		{
			base.ResolutionChanged();
			SetPos();
			levelDetail.Refresh = true;
		}

		bool submitting;

		public override void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
		{
			base.Update(gameTime, keyState, touchs);

			// A rotation change redoes the layout and forces the strip to rebuild.
			if (lastRotation != GameBase.Rotation)
			{
				SetPos();
				lastRotation = GameBase.Rotation;
				levelDetail.Refresh = true;
			}

			// While a submission is pending only the submit state and message dialog are handled.
			// Cancel or idle end it, idle and success refresh the strip, success and error show a
			// message, and closing that dialog ends it.
			if (submitting)
			{
				if (Sources.Scores.Submiting == SubmitState.NickCancelled)
					submitting = false;
				else if (Sources.Scores.Submiting == SubmitState.None)
				{
					submitting = false;
					levelDetail.Refresh = true;
				}
				else if (Sources.Scores.Submiting == SubmitState.SendingOk)
				{
					//Показать сообщение
					Sources.MessageDialog.Show("Sending success", "Your score has been submitted successfully");
					levelDetail.Refresh = true;
				}
				else if (Sources.Scores.Submiting == SubmitState.SendingError)
				{
					//Показать сообщение
					Sources.MessageDialog.Show("Sending failed", Sources.Scores.SubmitErrorMessage);
				}

				if (Sources.MessageDialog.Showed)
				{
					Sources.MessageDialog.Update(gameTime, keyState, touchs);
					if (!Sources.MessageDialog.Showed)
					{
						if (Sources.Scores.Submiting == SubmitState.SendingOk || Sources.Scores.Submiting == SubmitState.SendingError)
							submitting = false;
					}
				}
				return;
			}

			// Arrows act only on a change of key, so holding one moves once. With 4 columns, Up
			// from index 2 selects the back button, Down from the last row lands on the last tile,
			// and Right from -1 reaches tile 0.
			if (lastMoveKey != keyState.Arrow)
			{
				lastMoveKey = keyState.Arrow;
				if (keyState.Arrow != MoveKey.None)
				{
					var oldCurrent = currentIndex;
					switch (keyState.Arrow)
					{
						case MoveKey.Up:
							if (currentIndex - tilesCount.X >= 0)
								currentIndex = currentIndex - tilesCount.X;
							else
								currentIndex = -1;
							break;
						case MoveKey.Left:
							if (currentIndex > 0)
								currentIndex--;
							break;
						case MoveKey.Right:
							if (currentIndex + 1 < LevelTiles.Count)
								currentIndex++;
							break;
						case MoveKey.Down:
							if (currentIndex + tilesCount.X < LevelTiles.Count)
								currentIndex = currentIndex + tilesCount.X;
							else
								currentIndex = LevelTiles.Count - 1;
							break;
					}
					if (oldCurrent != currentIndex)
						Sound.Play(1, 0, false);
				}
			}

			// Tiles are scanned only for touches inside the tile area; a double tap selects and
			// also acts as Enter.
			if (touchs.IsTouched(tilesArea) != GestType.None)
			{
				foreach (var levelTile in LevelTiles)
				{
					var gest = touchs.IsTouched(levelTile.Position, levelTile.Size);
					if (gest == GestType.Tap || gest == GestType.DoubleTap)
					{
						currentIndex = LevelTiles.IndexOf(levelTile);
						if (gest == GestType.DoubleTap)
							keyState.Enter = true;
						break;
					}
				}
			}
			// An out-of-range index passes null, which hides the strip.
			levelDetail.Update(gameTime, (currentIndex < 0 || currentIndex >= LevelInfos.Count) ? null : LevelInfos[currentIndex], touchs);

			// With the back button selected, Enter goes to the main menu. A playable level
			// launches the game with its file, and a locked level returns without switching.
			if (keyState.Enter || levelDetail.StartPressed)
			{
				if (currentIndex >= 0)
				{
					if ((LevelInfos[currentIndex].Available || LevelInfos[currentIndex].UserData != null) && (!Sources.IsTrial || LevelInfos[currentIndex].IsInTrial))
					{
						if (!Sources.IsTrial || LevelInfos[currentIndex].IsInTrial)
						{
							ExitParams = Sources.GetLevelFileName(LevelInfos[currentIndex].File);
							SwitchGameTo = GameType.MainGame;
						}
						else
							return;
					}
					else
						return;
				}
				else
					SwitchGameTo = GameType.MainMenu;
				SwitchGame = true;
				SoundClick.Play(1, 0, false);
				return;
			}

			if (keyState.Exit || touchs.BackButton || touchs.IsTouched(BackButtonArea) == GestType.Tap)
			{
				SwitchGameTo = GameType.MainMenu;
				SwitchGame = true;
				SoundClick.Play(1, 0, false);
				return;
			}

			// Space either submits or opens the score table, whichever button the strip shows.
			if (levelDetail.SubmitShow && currentIndex >= 0)
			{
				if (levelDetail.SubmitPressed || keyState.Space)
				{
					submitting = true;
					SoundClick.Play(1, 0, false);
					Sources.Scores.SubmitScore(LevelInfos[currentIndex].Uuid, LevelInfos[currentIndex].UserData.Score);
				}
			}
			if (levelDetail.ScoreShow && currentIndex >= 0)
			{
				if (levelDetail.ScorePressed || keyState.Space)
				{
					SoundClick.Play(1, 0, false);
					Sources.Scores.ShowLevelScoreTable(LevelInfos[currentIndex]);
				}
			}

			if (levelDetail.TrialPressed)
			{
				Sources.Scores.ShowStore(false);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// Front-to-back sorting lets the strip's layer depths put its buttons above its text.
			Sources.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend,null,null,null,null,TransformationMatrix);
			Sources.Graphics.GraphicsDevice.Clear(Color.Black);

			// Header and back button are offset by the strip's inset so they line up with the
			// centred tiles.
			DrawHeader("Missions", levelDetail.Area.X - DataRect.X, true);
			DrawBackButton(currentIndex < 0 ? GameColors.TileCurrent : Color.White, -(levelDetail.Area.X - DataRect.X));

			for (int i = 0; i < LevelTiles.Count; i++)
				LevelTiles[i].Draw(Sources.SpriteBatch, i == currentIndex);

			levelDetail.DrawDetail(Sources.SpriteBatch);

			if (submitting)
			{
				if (Sources.MessageDialog.Showed)
				{
					Sources.MessageDialog.Draw(gameTime, new RectangleF(ViewRect), 1);
				}
				else
					Sources.TableBig.DrawString("Sending score...", Sources.SpriteBatch, Sources.Fonts[FontType.Pause], new RectangleF(ViewRect));
			}

			Sources.SpriteBatch.End();
		}

		/// <summary>
		/// Only the selection index is persisted, as one line.
		/// </summary>
		public override void SaveState(StreamWriter stream)
		{
			stream.WriteLine(currentIndex);
		}

		public override void LoadState(StreamReader stream)
		{
			currentIndex = Convert.ToInt16(stream.ReadLine());
		}
	}
}
