/*
 * Records one frame's input as a single movement arrow plus flags for the action keys. Set either
 * takes the arrow directly or chooses it from four direction flags. The AnyKeyPressed methods
 * report whether anything is held.
 */
namespace MissionLib
  {
  public class KeysState
    {
    public MoveKey Arrow= MoveKey.None;
    public bool Shift= false;
    public bool Bomb= false;
    public bool Stone= false;
    public bool Exit= false;
    public bool Pause= false;
    public bool Enter= false;
    public bool Space= false;

    public void Clear()
      {
      Arrow= MoveKey.None;
      Shift= false;
      Bomb= false;
      Stone= false;
      Exit= false;
      Pause= false;
      Enter= false;
      Space= false;
      }

    public void Set(MoveKey arrow, bool shift, bool bomb, bool stone, bool exit, bool pause, bool enter, bool space)
      {
      Arrow= arrow;
      Shift= shift;
      Bomb= bomb;
      Stone= stone;
      Exit= exit;
      Pause= pause;
      Enter= enter;
      Space= space;
      }

    /// <summary>
    /// Only one arrow is kept. When several direction flags are true, the priority is Up, Right,
    /// Down, Left, so pressing up and left together yields Up.
    /// </summary>
    public void Set(bool up, bool right, bool down, bool left, bool shift, bool bomb, bool stone, bool exit, bool pause, bool enter, bool space)
      {
      if (up)
        Arrow= MoveKey.Up;
      else if (right)
        Arrow= MoveKey.Right;
      else if (down)
        Arrow= MoveKey.Down;
      else
        if (left)
        Arrow= MoveKey.Left;
      else
        Arrow= MoveKey.None;
      Shift= shift;
      Bomb= bomb;
      Stone= stone;
      Exit= exit;
      Pause= pause;
      Enter= enter;
      Space= space;
      }

    /// <summary>
    /// Same test as AnyKeyPressed, except that Pause alone does not count.
    /// </summary>
    public bool AnyKeyPressedWithoutPause()
      {
      return Arrow != MoveKey.None || Shift || Bomb || Stone || Exit || Enter || Space;
      }

    public bool AnyKeyPressed()
      {
      return Arrow != MoveKey.None || Shift || Bomb || Stone || Exit || Enter || Space || Pause;
      }
    }
  }
