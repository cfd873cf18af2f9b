/*
 * Supplies the fixed colors for map tiles in their different states and for the on-screen touch
 * buttons and joystick. Each property builds a new Color on every read from non-premultiplied RGBA
 * components. FromNonPremultiplied scales the RGB channels by alpha, so an alpha below 255, such
 * as 230 for TileTraining or 196 for the touch buttons, draws as translucent.
 */
using Microsoft.Xna.Framework;

namespace MissionLib
  {
  public class GameColors
    {
    public static Color TileTraining
      {
      get
        {
        return Color.FromNonPremultiplied(0, 128, 21, 230);
        }
      }
    
    public static Color TileCompleted
      {
      get
        {
        return Color.FromNonPremultiplied(0, 142, 23, 255);
        }
      }
    
    public static Color TileAvailable
      {
      get
        {
        return Color.FromNonPremultiplied(211, 72, 38, 255);
        }
      }
    
    public static Color TileUnavailable
      {
      get
        {
        return Color.FromNonPremultiplied(175, 25, 63, 255);
        }
      }
    
    public static Color TileCurrent
      {
      get
        {
        return Color.FromNonPremultiplied(214, 180, 0, 255);
        }
      }
    
    public static Color TileUnavailableTrial
      {
      get
        {
        return Color.FromNonPremultiplied(64, 64, 64, 255);
        }
      }
    
    /// <summary>
    /// The two touch-button colors share alpha 196 and differ only in the red-tinted pressed
    /// variant.
    /// </summary>
    public static Color TouchButtonNormal
      {
      get
        {
        return Color.FromNonPremultiplied(255, 255, 255, 196);
        }
      }
    
    public static Color TouchButtonPressed
      {
      get
        {
        return Color.FromNonPremultiplied(255, 128, 128, 196);
        }
      }
    
    /// <summary>
    /// Fully opaque, unlike the translucent button colors above.
    /// </summary>
    public static Color TouchJoystickCenterActive
      {
      get
        {
        return Color.FromNonPremultiplied(255, 128, 128, 255);
        }
      }
    }
  }
