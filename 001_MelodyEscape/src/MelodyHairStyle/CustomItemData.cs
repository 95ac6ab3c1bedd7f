using System.Globalization;
using System.Xml.Serialization;

namespace MelodyHairStyle
{
    public class CustomItemData
    {
        [XmlIgnore]
        public string Name;

        [XmlIgnore]
        public ulong UniqueID;

        /// <summary>
        /// The parameterless constructor gives a placeholder name and ID zero.
        /// </summary>
        public CustomItemData()
        {
            Name = "[unitialized]";
            UniqueID = 0;
        }

        public CustomItemData(string name, ulong uniqueID = 0)
        {
            Name = name;
            UniqueID = uniqueID;
        }

        /// <summary>
        /// Returns 0 for any text that is not a valid unsigned integer, including null, so 0 also
        /// means no ID.
        /// </summary>
        public static ulong GetIDFromString(string id)
        {
            try
            {
                return ulong.Parse(id, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        public string GetDisplayName()
        {
            return Name;
        }

        public override string ToString()
        {
            // Items without an ID are identified by name, others by their ID in text form.
            if (UniqueID == 0)
            {
                return Name;
            }

            return UniqueID.ToString();
        }
    }
}
