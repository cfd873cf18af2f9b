/*
 * Builds a width-by-height grid of MapCell objects, each knowing its own coordinates and holding a
 * list of the sprites that point at it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MissionLib
{
    public class MapData
    {
        public MapData(byte width, byte height)
        {
            Cells = new MapCell[width, height];

            for (byte x=0;x<width;x++)
                for (byte y = 0; y < height; y++)
                    Cells[x, y] = new MapCell(x, y);
        }

        public MapCell[,] Cells
        {
            get;
            private set;
        }

        /// <summary>
        /// No bounds check here; a position outside the grid makes the array access throw
        /// IndexOutOfRangeException.
        /// </summary>
        public MapCell Cell(Position pos)
        {
            return Cells[pos.X, pos.Y];
        }
    }

    public class MapCell
    {
        public MapCell(byte x, byte y)
        {
            Pos = new Position(x, y);
            References = new List<Sprite>();
        }

        public Position Pos
        {
            get;
            private set;
        }

        public List<Sprite> References;
    }
}
