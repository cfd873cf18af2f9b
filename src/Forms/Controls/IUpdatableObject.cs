namespace MissionLib.Forms.Controls
{
    /// <summary>
    /// An object whose values the form controls read and write by property name.
    /// </summary>
    public interface IUpdatableObject
    {
        void SetProperty(string propertyName, object value);

        object GetPropertyValue(string propertyName);
    }
}
