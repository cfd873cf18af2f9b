/*
 * Holds one level's metadata read from the levels XML plus per-player state that the menu fills
 * in, and derives the tile colour from that state.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MissionGameLib.MissionLib.Types;
using MissionGameLib.MissionLib.Tiles;

namespace MissionLib.Levels
{
	public class LevelInfo
	{
		/// <summary>
		/// Key into the saved level scores.
		/// </summary>
		public string Uuid;
		public LevelUserData UserData;
		public bool IsInTrial;
		public bool IsTraining;

		public SourcesData Sources;

		public Rectangle PreviewRect;

		public int Number;
		public string Name;
		public string File;
		public byte Width;
		public byte Height;
		public ushort Diamonds;
		public TimeSpan TimeLimit;
		public bool Available;

		/// <summary>
		/// Trial lock wins, then a saved score (training or normal), then availability.
		/// </summary>
		public Color BackColor
		{
			get
			{
				if (Sources.IsTrial && !IsInTrial)
					return GameColors.TileUnavailableTrial;
				else if (UserData != null)
				{
					if (!IsTraining)
						return GameColors.TileCompleted;
					else
						return GameColors.TileTraining;
				}
				else if (Available)
					return GameColors.TileAvailable;
				else
					return GameColors.TileUnavailable;
			}
		}
	}


}
