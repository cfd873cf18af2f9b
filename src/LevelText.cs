/*
 * Holds one on-screen level text and its display options, and turns a text list of map positions
 * into a list of Position values.
 */
using System;
using System.Collections.Generic;

namespace MissionLib
{
    public class LevelText
    {
        public List<Position> Positions;
        public string Text;

        public TextPos TextPosition;

        public bool Repeat;
        public bool Pause;
        public bool Showed;
        public TextEnd End;
        public float EndDelay;

        public float Start;

        /// <summary>
        /// Null or empty input sets Positions to null, not to an empty list. The input is split on
        /// ';'. A part that contains '-' is a range: only the first two pieces are used, and
        /// Position.Between expands them. Any other part is read as a single position.
        /// </summary>
        public void LoadPositions (string pos)
        {
            if (string.IsNullOrEmpty(pos))
            {
                Positions = null;
                return;
            }

            Positions = new List<Position>();
            string[] parts = pos.Split(';');
            foreach (string part in parts)
            {
                if (part.Contains("-"))
                {
                    string[] lr = part.Split('-');
                    Positions.AddRange(Position.Between(Position.FromString(lr[0]), Position.FromString(lr[1])));
                }
                else
                    Positions.Add(Position.FromString(part));
            }
        }
    }
}
