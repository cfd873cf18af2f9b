/*
 * Keeps the user's display, sound, speed and touch-control options, with defaults from the field
 * initializers. The options round-trip through an XML "settings" element: ToString writes each
 * field as an attribute, and LoadFromString reads them back, keeping the current value for any
 * attribute that is absent. SetProperty and GetPropertyValue expose the same ten fields by name
 * for IUpdatableObject, and CreateCopy and CopyFrom duplicate them field by field.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

using MissionLib.Forms.Controls;

namespace MissionLib
  {
  public class GameSettings : IUpdatableObject
    {
    /// <summary>
    /// Static and read only when an instance's field initializers run, so changing it affects only
    /// instances created afterwards.
    /// </summary>
    public static float DefaultScale= 0.75f;

    public float Scale= DefaultScale;

    public bool ShowItemsMenu= true;
    public bool ItemsMenuIsDown= true;
    public float ItemsMenuScale= 0.4f;

    public bool Sound= true;
    public float SoundVolume= 1.0f;

    public float Speed= 1.0f;

    public bool ShowTouchControls= true;
    public bool JoistickIsRight= true;
    public float JoystickScale= 0.66f;

    /// <summary>
    /// Every field is a value type, so the copy shares no state with this instance.
    /// </summary>
    public GameSettings CreateCopy()
      {
      GameSettings copy= new GameSettings();
      copy.CopyFrom(this);
      return copy;
      }

    /// <summary>
    /// A null source throws. Any new option has to be added here, in ToString, in LoadFromString
    /// and in both property methods, or it will be lost on copy, save or load.
    /// </summary>
    public void CopyFrom(GameSettings source)
      {
      this.Scale= source.Scale;
      this.ShowItemsMenu= source.ShowItemsMenu;
      this.ItemsMenuIsDown= source.ItemsMenuIsDown;
      this.ItemsMenuScale= source.ItemsMenuScale;
      this.Sound= source.Sound;
      this.SoundVolume= source.SoundVolume;
      this.Speed= source.Speed;
      this.ShowTouchControls= source.ShowTouchControls;
      this.JoistickIsRight= source.JoistickIsRight;
      this.JoystickScale= source.JoystickScale;
      }

    /// <summary>
    /// XAttribute converts float and bool values with XML formatting, which is culture-independent,
    /// so the numbers can be read back by the invariant-culture parsing in LoadFromString.
    /// </summary>
    public string ToString()
      {
      XElement result= new XElement("settings");
      result.SetAttributeValue("scale", this.Scale);
      result.SetAttributeValue("showItemsMenu", this.ShowItemsMenu);
      result.SetAttributeValue("itemsMenuIsDown", this.ItemsMenuIsDown);
      result.SetAttributeValue("itemsMenuScale", this.ItemsMenuScale);
      result.SetAttributeValue("sound", this.Sound);
      result.SetAttributeValue("soundVolume", this.SoundVolume);
      result.SetAttributeValue("speed", this.Speed);
      result.SetAttributeValue("showTouchControls", this.ShowTouchControls);
      result.SetAttributeValue("joistickIsRight", this.JoistickIsRight);
      result.SetAttributeValue("joystickScale", this.JoystickScale);
      return result.ToString();
      }

    /// <summary>
    /// Null or empty input leaves every field unchanged. Each field passes its current value, as
    /// text, as the fallback for a missing attribute. Any exception is swallowed, but fields
    /// assigned before the failing one keep their new values, so bad data partway through leaves a
    /// mix of loaded and previous settings.
    /// </summary>
    public void LoadFromString(string settings)
      {
      if (String.IsNullOrEmpty(settings))
        return;
      try
        {
        XElement xSettings= XElement.Parse(settings);
        // Floats are formatted and parsed with the invariant culture, so a '.' decimal separator
        // works whatever the device locale. Convert.ToBoolean reads "true" and "True" alike.
        this.Scale= Convert.ToSingle(Loader.AttVal(xSettings, "scale", Convert.ToString(this.Scale, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        this.ShowItemsMenu= Convert.ToBoolean(Loader.AttVal(xSettings, "showItemsMenu", Convert.ToString(this.ShowItemsMenu)));
        this.ItemsMenuIsDown= Convert.ToBoolean(Loader.AttVal(xSettings, "itemsMenuIsDown", Convert.ToString(this.ItemsMenuIsDown)));
        this.ItemsMenuScale= Convert.ToSingle(Loader.AttVal(xSettings, "itemsMenuScale", Convert.ToString(this.ItemsMenuScale, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        this.Sound= Convert.ToBoolean(Loader.AttVal(xSettings, "sound", Convert.ToString(this.Sound)));
        this.SoundVolume= Convert.ToSingle(Loader.AttVal(xSettings, "soundVolume", Convert.ToString(this.SoundVolume, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        this.Speed= Convert.ToSingle(Loader.AttVal(xSettings, "speed", Convert.ToString(this.Speed, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        this.ShowTouchControls= Convert.ToBoolean(Loader.AttVal(xSettings, "showTouchControls", Convert.ToString(this.ShowTouchControls)));
        this.JoistickIsRight= Convert.ToBoolean(Loader.AttVal(xSettings, "joistickIsRight", Convert.ToString(this.JoistickIsRight)));
        this.JoystickScale= Convert.ToSingle(Loader.AttVal(xSettings, "joystickScale", Convert.ToString(this.JoystickScale, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }
      catch
        {
        }
      }

    #region IUpdatableObject
    /// <summary>
    /// The value is unboxed with a direct cast, so it must be a boxed float or bool of exactly that
    /// type; a boxed double or int throws InvalidCastException. An unknown name is ignored.
    /// </summary>
    public void SetProperty(string propertyName, object value)
      {
      switch (propertyName)
        {
        case "Scale":
          Scale= (float) value;
          break;
        case "ShowItemsMenu":
          ShowItemsMenu= (bool) value;
          break;
        case "ItemsMenuIsDown":
          ItemsMenuIsDown= (bool) value;
          break;
        case "ItemsMenuScale":
          ItemsMenuScale= (float) value;
          break;
        case "Sound":
          Sound= (bool) value;
          break;
        case "SoundVolume":
          SoundVolume= (float) value;
          break;
        case "Speed":
          Speed= (float) value;
          break;
        case "ShowTouchControls":
          ShowTouchControls= (bool) value;
          break;
        case "JoistickIsRight":
          JoistickIsRight= (bool) value;
          break;
        case "JoystickScale":
          JoystickScale= (float) value;
          break;
        }
      }

    /// <summary>
    /// Returns the field boxed, or null when the name matches no case.
    /// </summary>
    public object GetPropertyValue(string propertyName)
      {
      object result= null;
      switch (propertyName)
        {
        case "Scale":
          result= Scale;
          break;
        case "ShowItemsMenu":
          result= ShowItemsMenu;
          break;
        case "ItemsMenuIsDown":
          result= ItemsMenuIsDown;
          break;
        case "ItemsMenuScale":
          result= ItemsMenuScale;
          break;
        case "Sound":
          result= Sound;
          break;
        case "SoundVolume":
          result= SoundVolume;
          break;
        case "Speed":
	        result= Speed;
          break;
        case "ShowTouchControls":
	        result= ShowTouchControls;
          break;
        case "JoistickIsRight":
	        result= JoistickIsRight;
          break;
        case "JoystickScale":
	        result= JoystickScale;
          break;
        }
      return result;
      }
    #endregion
    }
  }
