/*
 * Holds a link's or button's Text, Href, and the area DrawText last drew.
 */
namespace MissionLib
{
  public class TextUrl
  {
    public string Text;
    public string Href;
    public RectangleF Area;
    public bool IsButton;
  }
}
