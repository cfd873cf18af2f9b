/*
 * Describes a texture atlas laid out as a grid of square cells with optional padding, and maps a
 * cell index to its source rectangle.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    public class TextureData
    {
        public string Id;
        public Texture2D Texture;
        public byte CellSize;
        public float ScaleForTextureToCellSize = 1;
        public byte Padding;
        public Dictionary<string, ushort> Starts;

        private ushort width;
        private ushort height;

        public TextureData(string id, Texture2D texture, byte cellSize)
        {
            Id = id;
            Texture = texture;
            CellSize = cellSize;

            // Columns and rows are counted with the Padding value present at construction, which
            // is 0 because the field has no initializer. A texture narrower than one cell gives 0
            // columns.
            width = (ushort)(texture.Width / (cellSize + 2 * Padding));
            height = (ushort)(texture.Height / (cellSize + 2 * Padding));
        }

        /// <summary>
        /// Index 0 gives the same result as the general formula. With 8 columns, CellSize 64,
        /// Padding 0 and xPlus 0, index 10 gives column 2 and row 1, so the rectangle is (128, 64,
        /// 64, 64). xPlus only moves X.
        /// </summary>
        public Rectangle GetRectByIndex(ushort index, ushort xPlus)
        {
            int x = (index == 0 ? 0 : index % width);
            int y = (index == 0 ? 0 : index / width);
            return new Rectangle(x * (CellSize + 2 * Padding) + Padding + xPlus, y * (CellSize + 2 * Padding) + Padding, CellSize, CellSize);
        }
    }
}
