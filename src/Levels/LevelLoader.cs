/*
 * Reads level entries from an XML file into the shared level list and arranges level tiles in a
 * centred grid, shrinking the nominal 300-pixel tiles and 20-pixel gaps until every row fits the
 * given rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using MissionLib.Levels;
using MissionGameLib.MissionLib.Tiles;
using Microsoft.Xna.Framework;
using MissionGameLib.MissionLib.Types;

namespace MissionLib.Levels
{
	public class LevelLoader
	{
		public static void LoadLevels(SourcesData source, string folder, string xmlFile)
		{
			// Levels are numbered from 1 in document order; entries are appended without clearing
			// the list.
			short levelNumber = 0;
			using (XmlReader xmlReader = source.LoadXmlReader(folder, xmlFile))
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "level")
					{
						LevelInfo level = new LevelInfo();
						level.Sources = source;

						level.Number = ++levelNumber;
						level.Uuid = xmlReader.GetAttribute("id");
						level.IsTraining = xmlReader.GetAttribute("training") == "1";
						level.IsInTrial = xmlReader.GetAttribute("trial") == "1";
						level.File = xmlReader.GetAttribute("file");
						// Convert returns 0 for a missing numeric attribute, so a missing time
						// means no limit.
						level.Diamonds = Convert.ToUInt16(xmlReader.GetAttribute("diamonds"));
						level.Name = xmlReader.GetAttribute("name");
						level.Width = Convert.ToByte(xmlReader.GetAttribute("width"));
						level.Height = Convert.ToByte(xmlReader.GetAttribute("height"));
						level.TimeLimit = TimeSpan.FromSeconds(Convert.ToInt32(xmlReader.GetAttribute("time")));
						source.Levels.Add(level);
					}
				}
			}
		}

		public static Position SetPosToLevelTiles(ref RectangleF position, List<LevelTile> levelTiles)
		{
			float scale = CalcTileScale(position, levelTiles.Count, 300, 20);
			float size = 300 * scale;
			float space = 20 * scale;

			// The area is narrowed to whole columns and centred: width 1000 at scale 1 gives 3
			// columns, 940 wide, shifted right by 30.
			int curentWidth = (int)((int)((position.Width + space)/(size + space)) * (size + space) - space);
			if (curentWidth > 0)
			{
				position.X += (position.Width - curentWidth) / 2;
				position.Width = curentWidth;
			}

			float top = position.Y;
			float left = position.X;
			byte width = 0;
			byte height = 0;
			foreach (LevelTile tile in levelTiles)
			{
				tile.Size = size;
				tile.Position = new Vector2(left, top);
				left += size;
				// width counts the first row's tiles; height counts row wraps.
				if (height == 0) width++;
				// A row wraps when the next tile would pass the right edge.
				if ((left + size) > (position.X + position.Width))
				{
					height++;
					left = position.X;
					top += size + space;
				}
				else
					left += space;
			}
			return new Position(width, height);
		}

		/// <summary>
		/// Scale drops in 0.001 steps, first until one column fits the width, then until all rows
		/// fit the height; zero tiles need no rows.
		/// </summary>
		private static float CalcTileScale(RectangleF position, int count, int maxSize, int maxSpace)
		{
			float scale = 1;
			int countInRow = (int)((position.Width + maxSpace * scale) / ((maxSize + maxSpace) * scale));
			while (countInRow == 0)
			{
				scale -= 0.001f;
				countInRow = (int)((position.Width + maxSpace * scale) / ((maxSize + maxSpace) * scale));
			}
			int rowsCount = count / countInRow + (count % countInRow > 0 ? 1 : 0);
			while (rowsCount * (maxSize + maxSpace) * scale > position.Height + maxSpace * scale)
			{
				scale -= 0.001f;
				countInRow = (int)((position.Width + maxSpace * scale) / ((maxSize + maxSpace) * scale));
				rowsCount = count / countInRow + (count % countInRow > 0 ? 1 : 0);
			}
			return scale;
		}

		public LevelLoader()
		{
		}
	}
}
