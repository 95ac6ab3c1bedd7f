using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyHairStyle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelodyEscape.Drawing
{
    public class HairStylesManager
    {
        public List<HairStyleData> HairStyles = new List<HairStyleData>();

        /// <summary>
        /// The track scene material holding the default hair sprites; hair styles without their own
        /// texture use it.
        /// </summary>
        public const string DEFAULT_MATERIAL_NAME = "DefaultHairsSprites";

        private Texture2D defaultTexture;

        public HairStylesManager()
        {
        }

        /// <summary>
        /// Clearing first makes the default hair style occupy the first index of the list; custom
        /// hair styles are appended after it.
        /// </summary>
        public void LoadDefaultHairStyles(IceScene trackScene)
        {
            HairStyles.Clear();

            Material m = trackScene.GetMaterial(DEFAULT_MATERIAL_NAME);

            if (m != null)
            {
                defaultTexture = m.Texture;
                HairStyles.Add(CreateDefaultHairStyle(defaultTexture));
            }
        }

        /// <summary>
        /// The built-in hair style: four front locks and three back locks on the default texture.
        /// </summary>
        private HairStyleData CreateDefaultHairStyle(Texture2D texture)
        {
            HairStyleData hairStyle = new HairStyleData();
            hairStyle.Name = "Default";
            hairStyle.Texture = texture;

            // Front hairs
            hairStyle.FrontHairStyle.Offset = new Vector2(222, 100);
            hairStyle.FrontHairStyle.StaticSpriteArea = new Rectangle(0, 5, 86, 80);
            hairStyle.FrontHairStyle.HairLocks = new List<HairLockDefinition>();
            hairStyle.FrontHairStyle.HairLocks.Add(new HairLockDefinition("Lock A", 8, 1.00f, 0, new Vector2(19, 33),
                new Rectangle(11, 94, 53, 160)));
            hairStyle.FrontHairStyle.HairLocks.Add(new HairLockDefinition("Lock B", 8, 0.75f, 0, new Vector2(32, 16),
                new Rectangle(90, 96, 42, 156)));
            hairStyle.FrontHairStyle.HairLocks.Add(new HairLockDefinition("Lock C", 6, 0.10f, 0, new Vector2(60, 15),
                new Rectangle(224, 192, 35, 54)));
            hairStyle.FrontHairStyle.HairLocks.Add(new HairLockDefinition("Lock D", 8, 0.18f, 0, new Vector2(76, 16),
                new Rectangle(144, 159, 42, 90)));

            // Back hairs
            hairStyle.BackHairStyle.Offset = new Vector2(732, 100);
            hairStyle.BackHairStyle.HairLocks = new List<HairLockDefinition>();
            hairStyle.BackHairStyle.HairLocks.Add(new HairLockDefinition("Lock A", 8, 0.75f, 0, new Vector2(52, 20),
                new Rectangle(11, 94, 53, 160)));
            hairStyle.BackHairStyle.HairLocks.Add(new HairLockDefinition("Lock B", 8, 0.70f, 0, new Vector2(65, 33),
                new Rectangle(223, 5, 42, 156)));
            hairStyle.BackHairStyle.HairLocks.Add(new HairLockDefinition("Lock C", 8, 0.40f, 0, new Vector2(72, 21),
                new Rectangle(160, 6, 34, 119)));

            return hairStyle;
        }

        /// <summary>
        /// The definition (xml) is required and the texture optional: without it the default hair
        /// texture is used. Returns null when the texture is larger than 2048 on either side or
        /// when loading throws; only a successful load is added to the list.
        /// </summary>
        public HairStyleData LoadHairStyleDefinition(string name, string texturePath, string xmlPath, ulong uniqueID)
        {
            HairStyleData hairStyle = null;

            try
            {
                HairStyleData data = HairStyleData.Load(xmlPath);
                data.Name = name;
                data.UniqueID = uniqueID;
                data.Texture = defaultTexture;

                // File.Exists returns false for a null path, which covers a missing texture.
                if (File.Exists(texturePath))
                {
                    Texture2D texture;
                    using (FileStream fileStream = File.OpenRead(texturePath))
                    {
                        texture = Texture2D.FromStream(DrawingManager.GraphicsDevice, fileStream);
                    }

                    if (texture.Width > 2048 || texture.Height > 2048)
                    {
                        Console.WriteLine("Texture size of Custom Hair Style \"{0}\" is above 2048x2048", name);
                        texture.Dispose();

                        return null;
                    }

                    DrawingManager.PreMultiplyAlphas(texture);

                    data.Texture = texture;
                }

                HairStyles.Add(data);
                hairStyle = data;

                Console.WriteLine("Loaded Custom Hair Style \"{0}\" (id: {1})", name, uniqueID);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to load custom hair style \"{0}\": {1}", xmlPath, e.Message);
            }

            return hairStyle;
        }

        /// <summary>
        /// A name that parses as a nonzero number is matched by unique ID, any other name by
        /// display name; returns -1 if nothing matches.
        /// </summary>
        public int GetHairStyleID(string name)
        {
            ulong itemID = CustomItemData.GetIDFromString(name);

            for (int i = 0; i < HairStyles.Count; i++)
            {
                if (itemID > 0)
                {
                    if (HairStyles[i].UniqueID == itemID)
                    {
                        return i;
                    }
                }
                else
                {
                    if (HairStyles[i].Name == name)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        public void RemoveItemID(ulong itemID)
        {
            for (int i = 0; i < HairStyles.Count; i++)
            {
                // The default hair style, with ID zero, is never removed; only the first match is
                // removed.
                if (HairStyles[i].UniqueID > 0 && HairStyles[i].UniqueID == itemID)
                {
                    HairStyles.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
