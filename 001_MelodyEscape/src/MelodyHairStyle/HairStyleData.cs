using System.Xml.Serialization;
using System.IO;

using Microsoft.Xna.Framework.Graphics;

namespace MelodyHairStyle
{
	public class HairStyleData : CustomItemData
	{
		public bool HideHeadphones;
		public HairStyleDefinition FrontHairStyle;
		public HairStyleDefinition BackHairStyle;

		[XmlIgnore]
		public object Tag;

		/// <summary>
		/// The texture is runtime-only and is not written to the file, so after Load it stays null
		/// until set.
		/// </summary>
		[XmlIgnore]
		public Texture2D Texture { get; set; }

		public static HairStyleData Load(string filePath)
		{
			return DeserializeXML(filePath);
		}

		public HairStyleData() : base("Unnamed", 0)
		{
			// Name is set again after the base constructor, so it reads "Unnamed" even if the base
			// stores it another way.
			Name = "Unnamed";
			HideHeadphones = false;
			// Both hairstyles always start non-null, each with an empty lock list left null.
			FrontHairStyle = new HairStyleDefinition();
			BackHairStyle = new HairStyleDefinition();
		}

		public void Save(string filePath)
		{
			SerializeXML(filePath);
		}

		static private HairStyleData DeserializeXML(string filePath)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(HairStyleData));
			// If the file is missing or the XML is invalid, the exception passes to the caller; the
			// reader is closed either way.
			using (TextReader sr = new StreamReader(filePath))
			{
				return (HairStyleData)serializer.Deserialize(sr);
			}
		}

		private void SerializeXML(string filePath)
		{
			string dirName = Path.GetDirectoryName(filePath);
			// Creates any missing folders first, because StreamWriter fails when the directory
			// does not exist. A bare file name has no folder to create.
			bool dirExists = dirName == "" || Directory.Exists(dirName);
			if (!dirExists)
				Directory.CreateDirectory(dirName);

			XmlSerializer serializer = new XmlSerializer(typeof(HairStyleData));
			// StreamWriter overwrites an existing file at this path.
			using (TextWriter sw = new StreamWriter(filePath))
			{
				serializer.Serialize(sw, this);
			}
		}
	}
}
