/*
 * Defines the XML description of a hairstyle: HairStyleData holds a front and a back
 * HairStyleDefinition, each with an offset, gravity, static sprite area and an optional list of
 * HairLockDefinition entries. Load and Save round-trip the whole graph through XmlSerializer,
 * which writes public fields and read-write properties and skips members marked XmlIgnore, so
 * texture, tags, name and unique ID are never stored. Category and Description are metadata for
 * property-grid editors, and Browsable(false) keeps the lock list out of them.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace MelodyHairStyle
{
    public class HairStyleData : CustomItemData
    {
        // The front hair style sprite (defaults to blank/empty)
        public HairStyleDefinition FrontHairStyle;

        public bool HideHeadphones;

        // The back hair style sprite (defaults to blank/empty)
        public HairStyleDefinition BackHairStyle;

        // The texture to use when rendering this item
        [XmlIgnore]
        public Texture2D Texture { get; set; }

        [XmlIgnore]
        public object Tag;

        /// <summary>
        /// Throws on a missing or malformed file; the result keeps the constructor's name "Unnamed"
        /// because Name is not serialized.
        /// </summary>
        public static HairStyleData Load(string filePath)
        {
            return DeserializeXML(filePath);
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it also seeds both definitions so a
        /// new style starts with blank front and back parts.
        /// </summary>
        public HairStyleData() : base("Unnamed")
        {
            Name = "Unnamed";
            HideHeadphones = false;
            FrontHairStyle = new HairStyleDefinition();
            BackHairStyle = new HairStyleDefinition();
        }

        public void Save(string filePath)
        {
            SerializeXML(filePath);
        }

        #region Haircuts serialization
        private static HairStyleData DeserializeXML(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(HairStyleData));
            using (TextReader reader = new StreamReader(filePath))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are skipped and no resolver is set, so the reader fetches no external DTD
                // or entity.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(reader, settings);
                return (HairStyleData)serializer.Deserialize(xmlReader);
            }
        }

        private void SerializeXML(string filePath)
        {
            // A bare file name gives an empty directory, which is treated as the current one and
            // left alone.
            string directoryPath = Path.GetDirectoryName(filePath);
            bool exists = directoryPath == "" || Directory.Exists(directoryPath);
            if (!exists)
            {
                Directory.CreateDirectory(directoryPath);
            }
            XmlSerializer serializer = new XmlSerializer(typeof(HairStyleData));
            // StreamWriter replaces any existing file at this path.
            using (TextWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, this);
            }
        }
        #endregion
    }

    public class HairStyleDefinition
    {
        [XmlIgnore]
        public object Tag;

        [Category("Hairstyle Definition")]
        [Description("The position/offset of the hairstyle static sprite")]
        public Vector2 Offset { get; set; }

        [Description("The gravity to apply to each dynamic hairlocks")]
        [Category("Hairstyle Definition")]
        public Vector2 Gravity { get; set; }

        [Description("The area of the spritesheet containing the desired static sprite to act as the base of the hairstyle. Can be set to 0 to hide.")]
        [Category("Hairstyle Definition")]
        public Rectangle StaticSpriteArea { get; set; }

        /// <summary>
        /// Null by default; a null list is written as no element, so it loads back as null rather
        /// than empty.
        /// </summary>
        [Browsable(false)]
        public List<HairLockDefinition> HairLocks { get; set; }

        public HairStyleDefinition()
        {
            Offset = Vector2.Zero;
            // Default gravity pulls straight down with no sideways part.
            Gravity = new Vector2(0, 1.75f);
            // A zero-size area is the blank default.
            StaticSpriteArea = new Rectangle(0, 0, 0, 0);
            HairLocks = null;
        }
    }

    public class HairLockDefinition
    {
        [XmlIgnore]
        public object Tag;

        [Description("The name of this hairlock")]
        [Category("Hairlock")]
        public string Name { get; set; }

        [Category("Hairlock")]
        [Description("The number of verlet nodes to simulate hair movement, ranges from 2 (static) to 20.")]
        public int TotalNodes { get; set; }

        [Category("Hairlock")]
        [Description("The angle at which the hairlock is oriented (from 0 to 360)")]
        public float DirectionAngle { get; set; }

        [Category("Hairlock")]
        [Description("The factor by which to multiply impulses from Melody's movement, from 0 (static, won't react) to 1")]
        public float ImpulseFactor { get; set; }

        [Category("Hairlock")]
        [Description("The position of the hairlock on the haircut")]
        public Vector2 AnchorPosition { get; set; }

        [Description("The area of the spritesheet containing the desired hairlock sprite")]
        [Category("Hairlock")]
        public Rectangle SpriteArea { get; set; }

        [Description("Override the local hairstyle gravity")]
        [Category("Hairlock")]
        public Vector2? GravityOverride { get; set; }

        /// <summary>
        /// Required by XmlSerializer to create instances while loading.
        /// </summary>
        public HairLockDefinition() { }

        /// <summary>
        /// Note the argument order: impulseFactor comes before direction, unlike the property
        /// order.
        /// </summary>
        public HairLockDefinition(string name, int totalNodes, float impulseFactor, float direction,
            Vector2 anchorPos, Rectangle spriteArea)
        {
            Name = name;
            TotalNodes = totalNodes;
            DirectionAngle = direction;
            ImpulseFactor = impulseFactor;
            AnchorPosition = anchorPos;
            SpriteArea = spriteArea;
            // Null leaves the lock on the hairstyle's own gravity.
            GravityOverride = null;
        }
    }
}
