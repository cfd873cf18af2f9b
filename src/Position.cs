/*
 * A grid cell or direction with short coordinates, where Y grows downward: Up is (0,-1). The four
 * unit constants act as directions. DirectionIndex orders them clockwise as 0 to 3, and rotation,
 * angle and conversion helpers map between them. The struct is mutable through Set and Plus, and
 * operators work on each component. ToString and FromString use an "X;Y" text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MissionLib
{
    public struct Position
    {  
        /// <summary>
        /// A quarter turn in radians.
        /// </summary>
        public const float Pi2 = (float)(Math.PI / 2);
        public short X;
        public short Y;

        public static readonly Position Zero = new Position(0, 0);
        public static readonly Position Up = new Position(0, -1);
        public static readonly Position Right = new Position(1, 0);
        public static readonly Position Down = new Position(0, 1);
        public static readonly Position Left = new Position(-1, 0);

        /// <summary>
        /// Casting to short keeps only the low 16 bits, so values outside the short range wrap.
        /// </summary>
        public Position(int x, int y)
        {
            this.X = (short)x; this.Y = (short)y;
        }            
        public Position(short x, short y)
        {
            this.X = x; this.Y = y;
        }
        public Position(byte x, byte y)
        {
            this.X = x; this.Y = y;
        }
        public void Set(short x, short y)
        {
            this.X = x; this.Y = y;
        }
        public void Set(Position p)
        {
            this.X = p.X; this.Y = p.Y;
        }
        /// <summary>
        /// Changes this instance in place. On a copy held in a readonly field or returned by a
        /// property, the change is lost.
        /// </summary>
        public void Plus(Position p)
        {
            this.X += p.X; this.Y += p.Y;
        }
        /// <summary>
        /// Indexes run clockwise from Up (0 to 3). Any value that is not a unit direction gives -1.
        /// </summary>
        public short DirectionIndex()
        {
            if (this == Position.Up) { return 0; }
            else if (this == Position.Right) { return 1; }
            else if (this == Position.Down) { return 2; }
            else if (this == Position.Left) { return 3; }
            else return -1;
        }
        /// <summary>
        /// Indexed as [direction index, 0 for clockwise or 1 for counterclockwise, step]. Each
        /// entry holds two offsets. For Up turning clockwise, step 0 is (-1,0) and step 1 is
        /// (-1,-1).
        /// </summary>
        static Position[,,] RotateData = {  { {new Position(-1, 0), new Position(-1, -1)}, {new Position(1, 0), new Position(1, -1)} }, /* Up */
                                            { {new Position(0, -1), new Position(1, -1)}, {new Position(0, 1), new Position(1, 1)} }, /* Right */
                                            { {new Position(1, 0), new Position(1, 1) }, {new Position(-1, 0), new Position(-1, 1)} }, /* Down */
                                            { {new Position(0, 1), new Position(-1, 1) }, {new Position(0, -1), new Position(-1, -1)} } }; /* Left */

        public Position RotateAround(bool clockwise, byte step)
        {
            return RotateData[DirectionIndex(), clockwise ? 0 : 1, step];
        }
        /// <summary>
        /// Turns a unit direction a quarter turn, clockwise Up→Right→Down→Left→Up. Any other value
        /// gives Zero.
        /// </summary>
        public Position Rotate(bool clockwise)
        {
            if (this == Position.Up) { if (clockwise == false) { return Position.Left; } else { return Position.Right; } }
            else if (this == Position.Right) { if (clockwise == false) { return Position.Up; } else return Position.Down; }
            else if (this == Position.Down) { if (clockwise == false) { return Position.Right; } else return Position.Left; }
            else if (this == Position.Left) { if (clockwise == false) { return Position.Down; } else return Position.Up; }
            else return Position.Zero;
        }
        /// <summary>
        /// Gives angles counterclockwise from Right with screen Y flipped, so Up is π/2 and Down is
        /// 3π/2. Non-unit values give 0.
        /// </summary>
        public float DirectionAngle()
        {
            if (this == Position.Up) { return Position.Pi2; }
            else if (this == Position.Right) { return 0; }
            else if (this == Position.Down) { return (float)(Math.PI + Math.PI / 2); }
            else if (this == Position.Left) { return (float)Math.PI; }
            else return 0;
        }
        public static Position FromDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Up: return Position.Up;
                case Direction.Right: return Position.Right;
                case Direction.Down: return Position.Down;
                case Direction.Left: return Position.Left;
                default: return Position.Zero;
            }
        }
        public static Position FromMoveKey(MoveKey moveKey)
        {
            switch (moveKey)
            {
                case MoveKey.Up: return Position.Up;
                case MoveKey.Right: return Position.Right;
                case MoveKey.Down: return Position.Down;
                case MoveKey.Left: return Position.Left;
                default: return Position.Zero;
            }
        }
        /// <summary>
        /// Returns every cell in the inclusive box spanned by the two corners, with x in the outer
        /// loop. For example, (1,2) and (2,1) give (1,1), (1,2), (2,1), (2,2).
        /// </summary>
        public static List<Position> Between(Position from, Position to)
        {
            List<Position> buffer = new List<Position>();
            short minX = Math.Min(from.X, to.X);
            short maxX = Math.Max(from.X, to.X);
            short minY = Math.Min(from.Y, to.Y);
            short maxY = Math.Max(from.Y, to.Y);
            for (int x = minX; x <= maxX; x++)
                for (int y = minY; y <= maxY; y++)
                    buffer.Add(new Position(x, y));
            return buffer;
        }
        public MoveKey ToMoveKey()
        {
            if (this == Position.Up) { return MoveKey.Up; }
            else if (this == Position.Right) { return MoveKey.Right; }
            else if (this == Position.Down) { return MoveKey.Down; }
            else if (this == Position.Left) { return MoveKey.Left; }
            return MoveKey.None;
        }
        public Direction ToDirection()
        {
            if (this == Position.Up) { return Direction.Up; }
            else if (this == Position.Right) { return Direction.Right; }
            else if (this == Position.Down) { return Direction.Down; }
            else if (this == Position.Left) { return Direction.Left; }
            return Direction.Up;
        }
        /// <summary>
        /// Splits [0,1] into quarters in clockwise order. Values above 1 give Zero.
        /// </summary>
        public static Position RandomDirection(double random)
        {
            if (random < 0.25) { return Up; }
            if (random < 0.5) { return Right; }
            if (random < 0.75) { return Down; }
            if (random <= 1) { return Left; }
            return Zero;
        }
        public Position Sign()
        {
            return new Position(Math.Sign(X), Math.Sign(Y));
        }
        public float Distance(Position p)
        {
            return (float)Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        }
        public Position Copy()
        {
            return new Position(X, Y);
        }
        public Position Invert()
        {
            return new Position(-X, -Y);
        }
        /// <summary>
        /// Tells whether turning from dFrom to dTo is a clockwise quarter turn. Up→Right gives true
        /// and Up→Left gives false. When there is no shorter side, either because the directions
        /// are the same or opposite, defDirection is returned.
        /// </summary>
        public static bool ShortenDirection(Position dFrom, Position dTo, bool defDirection)
        {
            if (dFrom == dTo || dFrom.Invert() == dTo) { return defDirection; }
            short indFrom = dFrom.DirectionIndex();
            short indTo = dTo.DirectionIndex();
            if ((indFrom + 1 == indTo) || (indFrom == 3 && indTo == 0)) { return true; } else { return false; }
        }
        /// <summary>
        /// The range is half-open: x is inside and x+width is not.
        /// </summary>
        public bool IsInRect(short x, short y, short width, short height)
        {
            return X >= x && X < x + width && Y >= y && Y < y + height;
        }
        public bool IsInRect(int x, int y, int width, int height)
        {
            return X >= x && X < x + width && Y >= y && Y < y + height;
        }
        public static bool operator ==(Position p1, Position p2)
        {
            return p1.X == p2.X && p1.Y == p2.Y;
        }
        public static bool operator !=(Position p1, Position p2)
        {
            return !(p1.X == p2.X && p1.Y == p2.Y);
        }
        public static Position operator +(Position p1, Position p2)
        {
            return new Position(p1.X + p2.X, p1.Y + p2.Y);
        }
        public static Position operator -(Position p1, Position p2)
        {
            return new Position(p1.X - p2.X, p1.Y - p2.Y);
        }
        public static Position operator *(Position p1, Position p2)
        {
            return new Position(p1.X * p2.X, p1.Y * p2.Y);
        }
        public static Position operator *(Position p1, short p2)
        {
            return new Position(p1.X * p2, p1.Y * p2);
        }
        public static Position operator *(Position p1, int p2)
        {
            return new Position(p1.X * p2, p1.Y * p2);
        }
        public override string ToString()
        {
            return String.Format("{0};{1}", X, Y);
        }
        /// <summary>
        /// Accepts ';' or ',' as separator, so it reads ToString output. Convert.ToInt16 throws on
        /// text that is not a number or lies outside the short range.
        /// </summary>
        public static Position FromString(string pos)
        {
            string[] data = pos.Split(new char[] { ';', ',' });
            return new Position(Convert.ToInt16(data[0]), Convert.ToInt16(data[1]));
        }
    }
}
