/*
 * Describes one item type, including its graphics, properties and sounds. Sprites are created from
 * it by its Id.
 */
namespace MissionLib
{
    public class ItemData
    {
        public string Id;
        public string Name;
        public string Description;
        public bool Visible;
        public ItemGraphic Graphic;
        public ItemProperites Properties;
        public ItemSounds Sounds;
        
        public ItemData(string id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Returns Id, the same key used to look items up and to save sprites.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }
    }
}
