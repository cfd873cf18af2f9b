using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace MissionLib
{
    /// <summary>
    /// Settings of one level. Width, Height and CellSize are bytes, so each is at most 255.
    /// </summary>
    public class LevelData
    {
        /// <summary>
        /// Mission width
        /// </summary>
        public byte Width = 15;
        /// <summary>
        /// Mission height
        /// </summary>
        public byte Height = 15;
        /// <summary>
        /// Cell size when displayed
        /// </summary>
        public byte CellSize = 64;
        /// <summary>
        /// Seconds for item move to neighborhood cell
        /// </summary>
        public float SpeedSecondsPerCell = 0.5f;
        /// <summary>
        /// Diamonds count for screen message when game is finished
        /// </summary>
        public ushort Diamonds = 1;
        /// <summary>
        /// Level unique id
        /// </summary>
        public string Uuid;

        /// <summary>
        /// Time limit for level finishing
        /// </summary>
        public TimeSpan TimeLimit;
        /// <summary>
        /// Is time limited?
        /// </summary>
        public bool TimeIsLimited;
        /// <summary>
        /// Moves limit for level finishing
        /// </summary>
        public int MoveLimit;
        /// <summary>
        /// Gravity for moving items
        /// </summary>
        public Position gravityForItems = Position.Down;
        /// <summary>
        /// Gravity for player
        /// </summary>
        public Position GravityForPlayer = Position.Zero;
        /// <summary>
        /// Gravity for moving items
        /// </summary>
        public Position GravityForItems
        {
            // Assign through this property: writing the gravityForItems field directly leaves
            // GravityForItemsInvert unchanged.
            get
            {
                return gravityForItems;
            }
            set
            {
                gravityForItems = value;
                // Keeps the inverted gravity in step with every assignment, so it is not
                // recomputed when read.
                GravityForItemsInvert = value.Invert();
            }
        }
        /// <summary>
        /// Set by the constructor and then by the GravityForItems setter.
        /// </summary>
        public Position GravityForItemsInvert
        {
            get;
            private set;
        }
        /// <summary>
        /// Level background color
        /// </summary>
        public Color BackgroundColor;
        /// <summary>
        /// Texts for level on screen
        /// </summary>
        public List<LevelText> Texts;

        public bool HasAnyTimedText;

        public LevelData()
        {
            // Black unless the level sets another color.
            BackgroundColor = Color.Black;
            GravityForItemsInvert = gravityForItems.Invert();
        }
    }
}
