using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace MissionLib
{
	public class ItemsGame : GameMenuBase
	{
		#region Field region

		public string Header;
		public string Text;
		public SpriteFont Font;

		List<SpriteMenuItem> sprites;
		short itemSize = 64;
		short lineSpace = 20;
		short itemMargin = 16;

		float offsetY;

		float nameScale, descScale, lineHeight;
		float height0, height1;

		#endregion

		#region Constructor region

		/// <summary>
		/// Constructor.
		/// </summary>
		public ItemsGame()
		{
		}

		#endregion

		#region Initialization region

		/// <summary>
		/// Game initialization
		/// </summary>
		public override void Initialize()
		{
			// Create sprites list
			sprites = new List<SpriteMenuItem>();
		}

		/// <summary>
		/// Load graphics content for the game.
		/// </summary>
		public override void LoadContent()
		{
			base.LoadContent();

			Font = Sources.Fonts[FontType.Text];
			// Half the height of a sample with capitals and descenders gives one line height.
			// Names are scaled to 40% of the 64 px icon, and descriptions to two thirds of that.
			lineHeight = 0.5f * Font.MeasureString("Xjgy").Y;
			nameScale = .4f * itemSize / (1f * lineHeight);
			descScale = .66f * nameScale;

			// Create items sprites; a new list, since UnloadContent drops the old one
			sprites = new List<SpriteMenuItem>();
			foreach (ItemData data in Sources.Items.Values)
			{
				// Create and set item
				SpriteMenuItem sprite = new SpriteMenuItem(Sources.GameData, data, Position.Zero);
				// Scales each item's texture cell to the 64 px icon size.
				sprite.Scale = (float)itemSize / sprite.Item.Graphic.Texture.CellSize;
				// Items without a standing frame loop their action animation so that the catalogue
				// is not blank.
				if (sprite.Item.Graphic.Stay == null)
				{
					sprite.RepeatAction = true;
					sprite.Move.StartAction();
				}
				
				sprites.Add(sprite);
			}
		}

		/// <summary>
		/// Unload graphics content used by the game.
		/// </summary>
		public override void UnloadContent()
		{
			// Null all things that can hold unrestored resurces
			sprites.Clear();
			// Set to null, so Update skips sprites until LoadContent runs again.
			sprites = null;
		}

		#endregion

		/// <summary>
		/// Restart new game
		/// </summary>
		public override void RestartGame(object parameters)
		{
			// Call base function
			base.RestartGame(parameters);

			offsetY = 0;
		}

		#region Update and Draw region

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
		{
			base.Update(gameTime, keyState, touchs);

			// Offset
			touchs.Offset.Y = offsetY;
			
			// Any confirm key, the back key or a tap on the back area returns to the main menu.
			if (keyState.Exit || keyState.Enter || keyState.Space || touchs.BackButton
				|| touchs.IsTouched(BackButtonArea) == GestType.Tap)
			{
				SwitchGameTo = GameType.MainMenu;
				SwitchGame = true;
			}
			else
			{
				// sprites
				if (sprites != null) foreach(SpriteMenuItem i in sprites) i.Update(gameTime);

				// touch scrolling
				ScrollScreen(gameTime, keyState, touchs, 0, GameBase.Rotation % 2 == 0 ? height0 - Sources.ScreenHeight : height1 - Sources.ScreenWidth, ref offsetY);
			}
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Draw(GameTime gameTime)
		{
			// Turns the scroll offset into a translation along the axis that is vertical for the
			// current rotation.
			int quarterTurns = GameBase.Rotation % 4;
			Matrix t = TransformationMatrix *
				Matrix.CreateTranslation(quarterTurns == 3 ? -offsetY : quarterTurns == 1 ? offsetY : 0, quarterTurns == 2 ? offsetY : quarterTurns == 0 ? -offsetY : 0, 0);

			// FrontToBack sorting puts names, drawn at depth 1, above the sprites.
			Sources.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, null, null, null, t);

			// Set background
			Sources.Graphics.GraphicsDevice.Clear(Color.Black);

			DrawHeader("Items", 0, true);

			DrawBackButton(GameColors.TileCurrent);

			DrawItems(DataRect);

			Sources.SpriteBatch.End();
		}

		protected void DrawItems(Rectangle dataRect)
		{
			float y = dataRect.Y;

			// Draw items
			foreach (SpriteMenuItem sprite in sprites)
			{
				// Visible items only
				if (sprite.Item.Visible)
				{
					sprite.Position = new Vector2(dataRect.X, y);
					sprite.Draw(Sources.SpriteBatch);

					// Name
					Sources.SpriteBatch.DrawString(Font, sprite.Item.Name,
						new Vector2(dataRect.X + itemSize + itemMargin, y - 0.45f * lineHeight * nameScale), Color.White,
						0, Vector2.Zero, nameScale, SpriteEffects.None, 1);

					// Description
					if (!string.IsNullOrEmpty(sprite.Item.Description))
					{
						// The description box starts 1.5 scaled lines above the icon bottom. Any
						// height beyond that pushes the next item down.
						float yDelta = DrawText(sprite.Item.Description, new Rectangle(
							dataRect.X + itemSize + itemMargin, (int)(y + itemSize - 1.5f * lineHeight * descScale),
							dataRect.Width - itemSize - itemMargin, (int)(1.5f * lineHeight * descScale)),
							Font, descScale);

						if (yDelta > 0) y += yDelta;
					}

					y += itemSize + lineSpace;
				}
			}

			// Stores the total height for this orientation so that Update can bound scrolling on
			// the next frame.
			if (GameBase.Rotation % 2 == 0) height0 = y + DataMargin;
			else height1 = y + DataMargin;
		}

		#endregion

		#region Save and Restore

		/// <summary>
		/// Save game state to stream.
		/// </summary>
		/// <param name="stream">Stream to save game state to.</param>
		public override void SaveState(StreamWriter stream)
		{
			// Only the scroll position is saved; LoadState reads back this single line.
			stream.WriteLine(offsetY);
		}

		/// <summary>
		/// Load game state from stream.
		/// </summary>
		/// <param name="stream">Stream to load game state from.</param>
		public override void LoadState(StreamReader stream)
		{
			offsetY = (float)Convert.ToDouble(stream.ReadLine());
		}

		#endregion
	}
}
