using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyHairStyle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelodyEscape.Drawing
{
    public class SkinsManager
    {
        public List<CustomSkinData> Skins = new List<CustomSkinData>();

        public const string SKINS_FOLDERNAME = "Mods/";

        public const string MATERIAL_SUFFIX = "Sprites";

        /// <summary>
        /// Built-in skins are found by caption; the material name is the caption followed by the
        /// Sprites suffix.
        /// </summary>
        public static string[] DEFAULT_SKINS = new string[] {
            "Melody", "Melody (Inverted)", "Prototype", 
            "Prototype (Inverted)", "White Dress", "Black Dress",
            "Auroserore", "Uniform"};

        public SkinsManager()
        {
        }

        public void LoadDefaultSkins(IceScene trackScene)
        {
            // Clearing first makes the default skins occupy the first indices of the list; custom
            // skins are appended after them.
            Skins.Clear();

            foreach (var itemCaption in DEFAULT_SKINS)
            {
                Material m = trackScene.GetMaterial(itemCaption + String.Concat(MATERIAL_SUFFIX));

                // A default skin whose material is missing from the scene is skipped without any
                // error.
                if (m != null)
                    Skins.Add(new CustomSkinData(itemCaption, m, 0));
            }
        }

        /// <summary>
        /// Returns null when the texture is larger than 2048 on either side or when loading throws;
        /// only a successful load is registered globally and added to the list.
        /// </summary>
        public CustomSkinData LoadSkin(string name, string filePath, string xmlPath, ulong uniqueID)
        {
            CustomSkinData skin = null;

            try
            {
                Texture2D newSpriteSheet;

                // The stream is closed even if decoding throws; the exception is caught below.
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    newSpriteSheet = Texture2D.FromStream(DrawingManager.GraphicsDevice, fileStream);
                }

                if (newSpriteSheet.Width > 2048 || newSpriteSheet.Height > 2048)
                {
                    Console.WriteLine("Texture size of Custom Skin \"{0}\" is above 2048x2048", name);
                    newSpriteSheet.Dispose();

                    // We want to avoid textures that are too large...
                    return null;
                }

                // The texture's alpha is premultiplied before the material is built from it.
                DrawingManager.PreMultiplyAlphas(newSpriteSheet);

                // Create Material
                Material melodyMaterial = new Material(string.Concat(name, MATERIAL_SUFFIX), newSpriteSheet);

                // Load areas from optional xml data
                LoadMaterialAreas(melodyMaterial, xmlPath);

                SceneManager.GlobalDataHolder.Materials.Add(melodyMaterial);

                skin = new CustomSkinData(name, melodyMaterial, uniqueID);

                Skins.Add(skin);

                Console.WriteLine("Loaded Custom Skin \"{0}\" (id: {1})", name, uniqueID);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to load custom skins \"{0}\": {1}", filePath, e.Message);
            }

            return skin;
        }

        private void LoadMaterialAreas(Material material, string xmlFilePath)
        {
            if (File.Exists(xmlFilePath))
            {
                material.LoadAreasDefinition(xmlFilePath);

                // A custom area file without a belt area gets a 1x1 placeholder, so lookups for
                // that key still succeed.
                if (!material.Areas.Keys.Contains("belt"))
                {
                    material.Areas["belt"] = new MaterialAreaDefinition(
                        new Rectangle(0, 0, 1, 1), new Vector2(0f, 0f));
                }
            }
            else
            {
                // Fallback for Melody Areas
                material.LoadAreasDefinition("Content/Characters/melody_sprites.xml");
            }
        }

        /// <summary>
        /// A name that parses as a nonzero number is matched by unique ID, any other name by
        /// display name; returns -1 if nothing matches.
        /// </summary>
        public int GetSkinID(string name)
        {
            ulong itemID = CustomItemData.GetIDFromString(name);

            for (int i = 0; i < Skins.Count; i++)
            {
                if (itemID > 0)
                {
                    if (Skins[i].UniqueID == itemID)
                    {
                        return i;
                    }
                }
                else
                {
                    if (Skins[i].Name == name)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        public void RemoveItemID(ulong itemID)
        {
            for (int i = 0; i < Skins.Count; i++)
            {
                // Entries with ID zero, the default skins, are never removed; only the first match
                // is removed.
                if (Skins[i].UniqueID > 0 && Skins[i].UniqueID == itemID)
                {
                    Skins.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
