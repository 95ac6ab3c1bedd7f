/*
 * Base record for named items that may carry a numeric unique ID, where ID 0 means the item is
 * identified by its name alone.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;

namespace MelodyHairStyle
{
    public class CustomItemData
    {
        /// <summary>
        /// Both fields are skipped by XmlSerializer, so subclasses saved to XML do not store them.
        /// </summary>
        [XmlIgnore]
        public string Name;
        [XmlIgnore]
        public ulong UniqueID;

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
        /// Returns 0 for any input that is not a plain unsigned integer, including null, negatives
        /// and values above ulong's range.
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

        /// <summary>
        /// Gives the string GetIDFromString turns back into the same ID, or the name when there is
        /// no ID.
        /// </summary>
        public override string ToString()
        {
            if (UniqueID == 0)
            {
                return Name;
            }
            else
            {
                return UniqueID.ToString();
            }
        }
    }
}
