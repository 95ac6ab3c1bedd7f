/*
 * Keeps the list of selectable skins. LoadDefaultSkins rebuilds it from built-in materials found
 * in a scene, and LoadSkin appends skins read from image files, each with an optional area
 * definition file. A skin's position in the list is the index GetSkinID returns, looking it up by
 * numeric ID or, failing that, by name. Default skins carry ID 0, so they are found only by name
 * and RemoveItemID never removes them.
 */
using MelodyEngine;
using MelodyEngine.Drawing;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelodyHairStyle;

namespace MelodyEscape.Drawing
{
    public class SkinsManager
    {
        public const string SKINS_FOLDERNAME = "Mods/";
        /// <summary>
        /// Appended to a skin name to form its material name, e.g. "Melody" becomes
        /// "MelodySprites".
        /// </summary>
        public const string MATERIAL_SUFFIX = "Sprites";

        public List<CustomSkinData> Skins = new List<CustomSkinData>();

        public static string[] DEFAULT_SKINS = new string[]
        {
            "Melody",
            "Melody (Inverted)",
            "Prototype",
            "Prototype (Inverted)",
            "White Dress",
            "Black Dress",
            "Auroserore",
            "Uniform"
        };

        public SkinsManager()
        {
        }

        public void LoadDefaultSkins(IceScene trackScene)
        {
            // Clearing first means each call also drops custom skins loaded earlier, so those have
            // to be loaded after this.
            Skins.Clear();
            foreach (string defaultSkin in DEFAULT_SKINS)
            {
                Material defSkinMaterial = trackScene.GetMaterial(defaultSkin + MATERIAL_SUFFIX);
                // A built-in name whose material the scene lacks is skipped, so the list may hold
                // fewer entries than DEFAULT_SKINS.
                if (defSkinMaterial != null)
                {
                    // ID 0 marks a built-in skin.
                    Skins.Add(new CustomSkinData(defaultSkin, defSkinMaterial, 0));
                }
            }
        }

        /// <summary>
        /// Reads the image, rejects it if either side exceeds 2048 pixels, and otherwise registers
        /// a track-scoped material both in the global material list and in Skins. Returns the new
        /// skin, or null when the size check fails or any step throws; the error only goes to the
        /// console.
        /// </summary>
        public CustomSkinData LoadSkin(string name, string filePath, string xmlPath, ulong uniqueID)
        {
            try
            {
                Texture2D texture;
                using (FileStream file = File.OpenRead(filePath))
                {
                    texture = Texture2D.FromStream(DrawingManager.GraphicsDevice, file);
                }

                // Both sides are checked, e.g. 2048x1024 passes while 2049x16 is rejected.
                if (texture.Width <= 2048 && texture.Height <= 2048)
                {
                    // Alpha is premultiplied before the material wraps the texture.
                    DrawingManager.PreMultiplyAlphas(texture);
                    Material skinMaterial = new Material(name + MATERIAL_SUFFIX, texture, AssetScope.Track);
                    // Areas are loaded before the material is published globally, so it is never
                    // listed without them.
                    LoadMaterialAreas(skinMaterial, xmlPath);
                    SceneManager.GlobalDataHolder.Materials.Add(skinMaterial);

                    CustomSkinData newSkin = new CustomSkinData(name, skinMaterial, uniqueID);
                    Skins.Add(newSkin);
                    Console.WriteLine("Loaded Custom Skin \"{0}\" (id: {1})", name, uniqueID);

                    return newSkin;
                }
                else
                {
                    Console.WriteLine("Texture size of Custom Skin \"{0}\" is above 2048x2048", name);
                    // The rejected texture is disposed because nothing else holds it.
                    texture.Dispose();
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to load custom skins \"{0}\": {1}",
                    filePath, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses the skin's own XML when it exists and gives it a "belt" area, a 1x1 rectangle at
        /// the origin with zero offset, if the file defines none. Without a file the built-in
        /// Melody sprite definition is loaded, and no belt area is added.
        /// </summary>
        private void LoadMaterialAreas(Material material, string xmlFilePath)
        {
            if (File.Exists(xmlFilePath))
            {
                material.LoadAreasDefinition(xmlFilePath);

                if (!material.Areas.Keys.Contains("belt"))
                {
                    material.Areas["belt"] = new MaterialAreaDefinition(new Rectangle(0, 0, 1, 1), Vector2.Zero);
                }
            }
            else
            {
                material.LoadAreasDefinition("Content/Characters/melody_sprites.xml");
            }
        }

        /// <summary>
        /// Returns the list index or -1. A name that parses as a positive integer is matched only
        /// against UniqueID, e.g. "42" finds the skin with ID 42 even if another skin is named
        /// "42"; any other name, "0" included, is compared with Name.
        /// </summary>
        public int GetSkinID(string name)
        {
            ulong uniqueId = CustomItemData.GetIDFromString(name);
            for (int i = 0; i < Skins.Count; i++)
            {
                if (uniqueId > 0)
                {
                    if (Skins[i].UniqueID == uniqueId)
                    {
                        return i;
                    }
                }
                else if (Skins[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes only the first skin whose non-zero ID equals itemID; an itemID of 0 removes
        /// nothing, so built-in skins stay.
        /// </summary>
        public void RemoveItemID(ulong itemID)
        {
            for (int i = 0; i < Skins.Count; i++)
            {
                if (Skins[i].UniqueID > 0 && Skins[i].UniqueID == itemID)
                {
                    Skins.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
