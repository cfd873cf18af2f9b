/*
 * Describes how an item is drawn and how a tile picks its texture from its bound neighbours.
 * ItemGraphic holds the texture, the background and the animation slots, and it maps each slot to
 * a short code and back. BindData is filled by Parse from a text spec. It then yields a texture
 * index, a frame count and either a rotation angle or an index offset, depending on how many sides
 * are bound and which ones. GameData.CreateSprite reads ItemGraphicRandoms to vary a new sprite's
 * angle and texture index.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    /// <summary>
    /// RandomAngle gives a new sprite one of four quarter-turn angles. RandomIndexPlus n adds an
    /// index offset from 0 to n inclusive.
    /// </summary>
    public class ItemGraphicRandoms
    {
        public short RandomIndexPlus;
        public bool RandomAngle;
    }

    public class ItemGraphic
    {
        public TextureData Texture;
        /// <summary>
        /// Defaults to -1. The constructor sets BackgroundColor to White.
        /// </summary>
        public short Background = -1;
        public BindData BackgroundBind;
        public Color BackgroundColor;
        public TextureAnimationData Stay, Up, Right, Down, Left, Action, AfterAction;
        public ItemGraphicRandoms Randoms;
        
        public ItemGraphic()
        {
            this.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Compares by reference in the order S, U, R, D, L, A, AA. If two slots share one object,
        /// the first slot's code is returned. Null gives "0" and an unmatched animation gives "N".
        /// </summary>
        public string TextureAnimationIndex(TextureAnimationData anim)
        {
            if (anim == null)
                return "0";
            if (anim == Stay)
                return "S";
            else if (anim == Up)
                return "U";
            else if (anim == Right)
                return "R";
            else if (anim == Down)
                return "D";
            else if (anim == Left)
                return "L";
            else if (anim == Action)
                return "A";
            else if (anim == AfterAction)
                return "AA";
            return "N";
        }
        /// <summary>
        /// Inverse of TextureAnimationIndex. "0", "N" and any unknown code return null.
        /// </summary>
        public TextureAnimationData AnimationFormIndex(string index)
        {
            if (index == "S")
                return Stay;
            else if (index == "U")
                return Up;
            else if (index == "R")
                return Right;
            else if (index == "D")
                return Down;
            else if (index == "L")
                return Left;
            else if (index == "A")
                return Action;
            else if (index == "AA")
                return AfterAction;
            return null;
        }
    }

    /// <summary>
    /// Holds a texture index (I), a frame count (C), a base direction (D) and a rotation sense for
    /// each number of bound sides: 0 to 4, plus the 2l set used when the count is above 4.
    /// </summary>
    public class BindData
    {
        /// <summary>
        /// When set, rotation is expressed as an offset into the texture index instead of a drawing
        /// angle.
        /// </summary>
        public bool CompleteGraphics;

        public ushort I0;
        public byte C0;

        public ushort I1;
        public byte C1;
        public Direction D1;
        public bool Clockwise1;

        public ushort I2;
        public byte C2;
        public Direction D2;
        public bool Clockwise2;

        public ushort I2l;
        public byte C2l;
        public Direction D2l;

        public ushort I3;
        public byte C3;
        public Direction D3;
        public bool Clockwise3;

        public ushort I4;
        public byte C4;

        /// <summary>
        /// Indentify texture index by bind indexes
        /// </summary>
        /// <param name="sides">Current sides</param>
        /// <returns></returns>
        public ushort GetIndexBySidesCount(byte sides)
        {
            // Any count above 4 falls to I2l.
            switch (sides)
            {
                case 0: return I0;
                case 1: return I1;
                case 2: return I2;
                case 3: return I3;
                case 4: return I4;
                default: return I2l;
            }
        }

        /// <summary>
        /// Indentify texture data by sides
        /// </summary>
        /// <param name="count">Current sides</param>
        /// <param name="index">Texture index if CompleteGraphics mod</param>
        /// <param name="bindSides">Sides for calluculate angle / index</param>
        /// <param name="angle">Angle if CompleteGraphics</param>
        public void GetDataBySidesCount(byte sides, BoolSides bindSides, out ushort index, out byte count, out float angle)
        {
            // Clockwise stays true for 0, 4 and counts above 4. It only matters for counts up to
            // 4, and for 0 and 4 CalcBindDirection returns 0 anyway.
            bool clockwise = true;
            Direction direction;
            switch (sides)
            {
                case 0:
                    index = I0;
                    count = C0;
                    direction = Direction.Up;
                    break;
                case 1:
                    index = I1;
                    count = C1;
                    direction = D1;
                    clockwise = Clockwise1;
                    break;
                case 2:
                    index = I2;
                    count = C2;
                    direction = D2;
                    clockwise = Clockwise2;
                    break;
                case 3:
                    index = I3;
                    count = C3;
                    direction = D3;
                    clockwise = Clockwise3;
                    break;
                case 4:
                    index = I4;
                    count = C4;
                    direction = Direction.Up;
                    break;
                default: //(BindType.Sides > 4)
                    index = I2l;
                    count = C2l;
                    direction = D2l;
                    break;
            }

            // In CompleteGraphics mode the angle is 0 and the quarter-turn count selects a frame
            // block instead. Example: I1 = 10, C1 = 2, clockwise, and CalcBindDirection returns 1.
            // Negation gives -1, wrapping gives 3, and the index becomes 10 + 3 × 2 = 16.
            if (CompleteGraphics)
            {
                angle = 0;
                var hisAngle = CalcBindDirection(sides, bindSides, direction);
                // For counts above 4 the result is only 0 or 1, so the index is either I2l or I2l
                // + C2l, with no negation or wrapping.
                if (sides <= 4)
                {
                    if (clockwise)
                        hisAngle = (short)-hisAngle;
                    // Adding 4 brings a negative quarter-turn count into a non-negative range
                    // before it is multiplied by count.
                    while (hisAngle < 0)
                        hisAngle = (short)(4 + hisAngle);
                }
                index += (ushort)(hisAngle * count);                
            }
            else
                angle = CalcBindAngle(sides, bindSides, direction);
        }

        /// <summary>
        /// Indentify bind data by sides
        /// </summary>
        /// <param name="bindSidesCount">Current sides count</param>
        /// <param name="bindSides">Sides</param>
        /// <param name="bindDirection">Direction</param>
        public static short CalcBindDirection(byte bindSidesCount, BoolSides bindSides, Direction bindDirection)
        {
            // Returns the quarter-turn difference between a chosen bound side and bindDirection.
            // Counts of 0 and 4, and bindSides that match no branch, give 0.
            if (bindSidesCount == 1)
            {
                if (bindSides.Up)
                    return (short)((int)Direction.Up - (int)bindDirection);
                if (bindSides.Right)
                    return (short)((int)Direction.Right - (int)bindDirection);
                if (bindSides.Down)
                    return (short)((int)Direction.Down - (int)bindDirection);
                if (bindSides.Left)
                    return (short)((int)Direction.Left - (int)bindDirection);

            }
            else if (bindSidesCount == 2)
            {
                // For two sides the first match in the order Up, Right, Down, Left is used, except
                // that Up together with Left chooses Left. So Up+Right gives Up, Right+Down gives
                // Right, Down+Left gives Down and Left+Up gives Left.
                if (bindSides.Up && !bindSides.Left)
                    return (short)((int)Direction.Up - (int)bindDirection);
                if (bindSides.Right)
                    return (short)((int)Direction.Right - (int)bindDirection);
                if (bindSides.Down)
                    return (short)((int)Direction.Down - (int)bindDirection);
                if (bindSides.Left)
                    return (short)((int)Direction.Left - (int)bindDirection);
            }

            else if (bindSidesCount == 3)
            {
                // With three bound sides, the side that is not bound is the one used.
                if (!bindSides.Up)
                    return (short)((int)Direction.Up - (int)bindDirection);
                if (!bindSides.Right)
                    return (short)((int)Direction.Right - (int)bindDirection);
                if (!bindSides.Down)
                    return (short)((int)Direction.Down - (int)bindDirection);
                if (!bindSides.Left)
                    return (short)((int)Direction.Left - (int)bindDirection);
            }

            else if (bindSidesCount > 4)
            {
                // Returns 1 whenever bindDirection is Right or Down, and also for Left with Up
                // bound or Up with Right bound. Otherwise it returns 0.
                if ((bindSides.Up && bindDirection == Direction.Left) ||
                    (bindDirection == Direction.Right) ||
                    (bindSides.Right && bindDirection == Direction.Up) || bindDirection == Direction.Down)
                        return 1;
            }

            return 0;
        }
        /// <summary>
        /// Converts the quarter-turn count into radians. For example, -1 gives -π/2.
        /// </summary>
        public static float CalcBindAngle(byte bindSidesCount, BoolSides bindSides, Direction bindDirection)
        {
            return((float)Math.PI / 2) * CalcBindDirection(bindSidesCount, bindSides, bindDirection);
        }

        /// <summary>
        /// The spec is an optional leading "c" followed by comma-separated entries of the form
        /// key=index[-count][~dir]. For example, "c1=10-2~r,2l=5" sets CompleteGraphics. Key 1 gets
        /// index 10, count 2, direction Right and counter-clockwise. Key 2l gets index 5, count
        /// defCount and direction Up.
        /// </summary>
        public static BindData Parse(string bind, byte defCount)
        {
            var data = new BindData();

            // Only a lowercase "c" switches on CompleteGraphics.
            if (bind.StartsWith("c"))
            {
                data.CompleteGraphics = true;
                bind = bind.Substring(1);
            }

            // An entry without "=" or with a non-numeric index or count throws. Unknown keys are
            // skipped, and keys that are never given keep 0.
            foreach (var b in bind.Split(','))
            {
                var s = b.Split('=');
                var indexAndDirection = s[1].Split('~');
                var indexAndCount = indexAndDirection[0].Split('-');

                ushort index = Convert.ToUInt16(indexAndCount[0]);

                bool clockwise = true;
                Direction direction = Direction.Up;
                if (indexAndDirection.Length == 2)
                {
                    // U, R and D are matched without regard to case. Any other letter gives Left.
                    direction = indexAndDirection[1].ToUpper() == "U" ? Direction.Up :
                        indexAndDirection[1].ToUpper() == "R" ? Direction.Right :
                        indexAndDirection[1].ToUpper() == "D" ? Direction.Down : Direction.Left;
                    // A lowercase direction letter means counter-clockwise, and an uppercase one
                    // keeps clockwise. Keys 0, 4 and 2l do not store this flag.
                    if (indexAndDirection[1].ToLower() == indexAndDirection[1])
                        clockwise = false;
                }

                byte count = defCount;
                if (indexAndCount.Length == 2)
                    count = Convert.ToByte(indexAndCount[1]);
                    

                switch (s[0])
                {
                    case "0":
                        data.I0 = index;
                        data.C0 = count;
                        break;
                    case "1":
                        data.I1 = index;
                        data.C1 = count;
                        data.D1 = direction;
                        data.Clockwise1 = clockwise;
                        break;
                    case "2":
                        data.I2 = index;
                        data.C2 = count;
                        data.D2 = direction;
                        data.Clockwise2 = clockwise;
                        break;
                    case "2l":
                    case "2L":
                        data.I2l = index;
                        data.C2l = count;
                        data.D2l = direction;
                        break;
                    case "3":
                        data.I3 = index;
                        data.C3 = count;
                        data.D3 = direction;
                        data.Clockwise3 = clockwise;
                        break;
                    case "4":
                        data.I4 = index;
                        data.C4 = count;
                        break;
                }
            }

            return data;
        }
    }
}
