/*
 * Stores one flag per side of a cell (Up, Right, Down, Left) and answers questions about them: how
 * many are set, whether all or any are set, and whether a move into or out of the cell in a given
 * direction is allowed. Values come from the constructors or from Parse, which reads a string of
 * '0' and '1' characters, and SetValue changes a single side from either a Direction or a
 * Position.
 */
namespace MissionLib
  {
  public struct BoolSides
    {
    public bool Up;
    public bool Right;
    public bool Down;
    public bool Left;

    public byte Count()
      {
      byte res = 0;

      if (Up)
        {
        res++;
        }
      if (Right)
        {
        res++;
        }
      if (Down)
        {
        res++;
        }
      if (Left)
        {
        res++;
        }

      return res;
      }

    public bool AllFalse
      {
      get
        {
        return !Up && !Right && !Down && !Left;
        }
      }

    public bool AllTrue
      {
      get
        {
        return Up && Right && Down && Left;
        }
      }

    public bool AnyTrue
      {
      get
        {
        return Up || Right || Down || Left;
        }
      }

    public BoolSides(bool all)
      {
      Up = Right = Down = Left = all;
      }

    public BoolSides(bool vertical, bool horizontal)
      {
      Up = Down = vertical;
      Right = Left = horizontal;
      }

    public BoolSides(bool up, bool right, bool down, bool left)
      {
      Up = up;
      Right = right;
      Down = down;
      Left = left;
      }

    /// <summary>
    /// The string length picks the constructor. One character sets all four sides, two set vertical
    /// then horizontal, and four set Up, Right, Down, Left in that order. Any character other than
    /// '1' counts as false, and any other length, including empty, yields all false. For example,
    /// "10" gives Up and Down true and Right and Left false.
    /// </summary>
    public static BoolSides Parse(string value)
      {
      if (value.Length == 1)
        return new BoolSides(value == "1");
      if (value.Length == 2)
        return new BoolSides(value[0] == '1', value[1] == '1');
      if (value.Length == 4)
        return new BoolSides(value[0] == '1', value[1] == '1', value[2] == '1', value[3] == '1');
      return new BoolSides();
      }

    /// <summary>
    /// The direction is the way the mover travels, so the opposite side is checked: moving Right
    /// enters the cell through its Left side. Any other Position returns false.
    /// </summary>
    public bool AllowFromDirection(Position direction)
      {
      if (direction == Position.Right)
        return Left;
      if (direction == Position.Left)
        return Right;
      if (direction == Position.Down)
        return Up;
      if (direction == Position.Up)
        return Down;
      return false;
      }
    
    /// <summary>
    /// Unlike AllowFromDirection, this checks the side that matches the direction, which is the
    /// side the mover leaves through.
    /// </summary>
    public bool AllowToDirection(Position direction)
      {
      if (direction == Position.Right)
        return Right;
      if (direction == Position.Left)
        return Left;
      if (direction == Position.Down)
        return Down;
      if (direction == Position.Up)
        return Up;
      return false;
      }

    public void SetValue(Direction direction, bool value)
      {
      if (direction == Direction.Up)
        Up= value;
      else if (direction == Direction.Right)
        Right= value;
      else if (direction == Direction.Down)
        Down= value;
      else if (direction == Direction.Left)
        Left = value;
      }

    public void SetValue(Position direction, bool value)
      {
      if (direction == Position.Up)
        Up= value;
      else if (direction == Position.Right)
        Right= value;
      else if (direction == Position.Down)
        Down= value;
      else if (direction == Position.Left)
        Left = value;
      }

    public static BoolSides None= new BoolSides(false);
    }
  }
