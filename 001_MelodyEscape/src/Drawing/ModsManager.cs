/*
 * Finds user content under ./Mods/, passes it to the skin, hairstyle and color palette managers it
 * owns, and manages the folders of workshop mods on disk. CheckForMods walks every top-level
 * folder whose name does not start with an underscore. A folder that contains files is a local mod
 * with ID 0. A folder with no files and exactly one subfolder is a workshop mod: its ID is parsed
 * from a "workshop-<id>" name and its files are read from that subfolder. CheckForModFiles then
 * matches the expected file names and hands the paths on, and the other methods map IDs to folder
 * names and create, test or delete those folders.
 */
using MelodyEngine;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MelodyEscape.Drawing
{
    /// <summary>
    /// Manages custom data files that can come from the base game's "Mods" folder.
    /// </summary>
    public class ModsManager
    {
        /// <summary>
        /// Compared with == against bare file names, so matching is exact and case-sensitive; index
        /// 0 is the image and index 1 the XML description.
        /// </summary>
        public static string[] SKIN_FILENAMES = {"character_skin.png", "skin_sprites_areas.xml"};
        public static string[] HAIRSTYLE_FILENAMES = {"hairstyle.png", "hairstyle.xml"};

        /// <summary>
        /// A relative path, resolved against the process's current working directory.
        /// </summary>
        public const string ROOT_FOLDERNAME = "./Mods/";

        public const string COLOR_PALETTE_FILENAME = "colors.txt";

        public SkinsManager SkinsManager;
        public HairStylesManager HairStylesManager;
        public ColorPalettesManager ColorPalettesManager;



        public ModsManager()
        {
            SkinsManager = new SkinsManager();
            HairStylesManager = new HairStylesManager();
            ColorPalettesManager = new ColorPalettesManager();
        }

        /// <summary>
        /// Loads the built-in content into the three managers; skins and hairstyles load through
        /// the track scene.
        /// </summary>
        public void LoadDefaultData()
        {
            SkinsManager.LoadDefaultSkins(MGame.Instance.TrackScene);
            HairStylesManager.LoadDefaultHairStyles(MGame.Instance.TrackScene);
            ColorPalettesManager.LoadDefaultColorPalettes();
        }

        /// <summary>
        /// Folders that hold neither files nor exactly one subfolder are skipped without a message.
        /// ApplyColorPalette runs after the scan even when no Mods folder exists.
        /// </summary>
        public void CheckForMods()
        {
            Console.WriteLine("\n=== Checking for mods ===\n");

            if (Directory.Exists(ROOT_FOLDERNAME))
            {
                string[] dirs = Directory.GetDirectories(ROOT_FOLDERNAME);

                foreach (string dir in dirs)
                {
                    string simpleDir = new DirectoryInfo(dir).Name;

                    if (simpleDir[0] != '_')
                    {
                        string[] paths = Directory.GetFiles(dir);
                        
                        if (paths.Length > 0)
                        {
                            Console.WriteLine("Mod dir found: \"{0}\" ({1} files)", dir, paths.Length);
                            
                            CheckForModFiles(dir, paths, 0);
                        }
                        else // check if it's a subdir
                        {
                            string[] subdirs = Directory.GetDirectories(dir);

                            if (subdirs.Length == 1)
                            {
                                // "workshop-42" gives 42; 0 means the name did not parse, and the
                                // mod is skipped.
                                ulong uniqueID = GetModIDFromDirectoryName(simpleDir);

                                if (uniqueID > 0)
                                {
                                    paths = Directory.GetFiles(subdirs[0]);

                                    Console.WriteLine("Mod sub-dir found: \"{0}\" ({1} files)", subdirs[0], paths.Length);

                                    CheckForModFiles(subdirs[0], paths, uniqueID);
                                }
                                else
                                    Console.WriteLine("Mod \"{0}\" could not be loaded, invalid Workshop ID", simpleDir);
                            }
                        }
                        
                    }
                }
            }

            MGame.Instance.ApplyColorPalette();

            Console.WriteLine("\n=== Mods check end ===\n");
        }

        /// <summary>
        /// Bare file names are used for matching and full paths for loading. The display name is
        /// the folder name, with " [ws]" added for workshop mods, so subfolder "Foo" of a workshop
        /// mod is listed as "Foo [ws]". One folder can supply a skin, a hairstyle and a palette at
        /// once; the check results are not used here.
        /// </summary>
        public void CheckForModFiles(string dir, string[] paths, ulong uniqueID)
        {
            string[] fileNames = new string[paths.Length];

            for (int i = 0; i < paths.Length; i++)
                fileNames[i] = Path.GetFileName(paths[i]);

            string name = new DirectoryInfo(dir).Name;

            if (uniqueID > 0)
                name += " [ws]";

            // 1. check for skins
            CheckForSkinsInFolder(name, paths, fileNames, uniqueID);

            // 2. check for hairstyles
            CheckForHairstylesInFolder(name, paths, fileNames, uniqueID);

            // 3. check for color palette
            CheckForColorPalettesInFolder(name, paths, fileNames, uniqueID);
        }

        /// <summary>
        /// A skin needs character_skin.png; the XML is optional and null is passed without it.
        /// Returns whether a skin was handed to SkinsManager.
        /// </summary>
        private bool CheckForSkinsInFolder(string name, string[] paths, string[] fileNames, ulong uniqueID)
        {
            int? atlasID = null;
            int? definitionID = null;

            for (int i = 0; i < fileNames.Length; i++)
            {
                if (fileNames[i] == SKIN_FILENAMES[0])
                {
                    atlasID = i;
                }
                else if (fileNames[i] == SKIN_FILENAMES[1])
                {
                    definitionID = i;
                }
            }

            if (atlasID.HasValue)
            {
                string atlasPath = paths[atlasID.Value];
                string definitionPath = null;

                if (definitionID.HasValue)
                    definitionPath = paths[definitionID.Value];

                SkinsManager.LoadSkin(name, atlasPath, definitionPath, uniqueID);

                return true;
            }

            return false;
        }

        /// <summary>
        /// A hairstyle needs hairstyle.xml, and the image is optional. The local atlasPath holds
        /// the XML path and definitionPath holds the PNG path or null, so LoadHairStyleDefinition
        /// gets the PNG path second and the XML path third.
        /// </summary>
        private bool CheckForHairstylesInFolder(string name, string[] paths, string[] fileNames, ulong uniqueID)
        {
            int? atlasID = null;
            int? definitionID = null;

            for (int i = 0; i < fileNames.Length; i++)
            {
                if (fileNames[i] == HAIRSTYLE_FILENAMES[0])
                {
                    atlasID = i;
                }
                else if (fileNames[i] == HAIRSTYLE_FILENAMES[1])
                {
                    definitionID = i;
                }
            }

            if (definitionID.HasValue)
            {
                string atlasPath = paths[definitionID.Value];
                string definitionPath = null;

                if (atlasID.HasValue)
                    definitionPath = paths[atlasID.Value];

                HairStylesManager.LoadHairStyleDefinition(name, definitionPath, atlasPath, uniqueID);
            }

            return false;
        }

        private bool CheckForColorPalettesInFolder(string name, string[] paths, string[] fileNames, ulong uniqueID)
        {
            for (int i = 0; i < fileNames.Length; i++)
            {
                if (fileNames[i] == COLOR_PALETTE_FILENAME)
                {
                    // Only the first colors.txt in the folder is loaded.
                    ColorPalettesManager.LoadColorPalette(name, paths[i], uniqueID);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets all the workshop folders root path
        /// </summary>
        public string[] GetWorkshopDirectories()
        {
            // A first run has no Mods folder yet.
            Directory.CreateDirectory(ROOT_FOLDERNAME);
            // Returns full paths under the root, not bare folder names.
            return Directory.GetDirectories(ROOT_FOLDERNAME, "workshop-*");
        }

        /// <summary>
        /// Gets the name of the folder that should contain files for a mod ID
        /// </summary>
        public string GetLocalModDirectory(ulong modID)
        {
            // ID 42 gives "workshop-42"; GetModIDFromDirectoryName does the reverse.
            return "workshop-" + modID.ToString();
        }

        /// <summary>
        /// Gets the mod ID from a folder name starting with "workshop-"
        /// </summary>
        public ulong GetModIDFromDirectoryName(string dir)
        {
            ulong id = 0;

            // 9 is the length of the "workshop-" prefix.
            if (dir.Length >= 9 && dir.Substring(0, 9) == "workshop-")
            {
                dir = dir.Substring(9, dir.Length - 9);

                // NumberStyles.None accepts digits only, so a sign, a space, letters or an empty
                // suffix make parsing fail and give 0; 0 therefore also means "no valid ID".
                bool success = ulong.TryParse(dir, NumberStyles.None, CultureInfo.InvariantCulture, out id);

                if (!success)
                    id = 0;
            }
            else
            {
                // Logged for any name without the prefix; CheckForMods then logs its own message
                // too.
                Console.WriteLine("Mod \"{0}\" has an invalid folder structure (non-workshop folders should not have a subfolder)", dir);
            }

            return id;
        }

        /// <summary>
        /// Checks if a workshop mod is on disk
        /// </summary>
        public bool IsModOnDisk(ulong modID, out uint timeModified)
        {
            timeModified = 0;

            string path = Path.Combine(ROOT_FOLDERNAME, GetLocalModDirectory(modID));

            if (Directory.Exists(path))
            {
                // The folder's UTC creation time as whole seconds since the Unix epoch, truncated
                // to uint; it stays 0 when the folder is missing.
                timeModified = (uint) (Directory.GetCreationTimeUtc(path) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes a workshop mod's items and deletes its folder from disk
        /// </summary>
        public void DeleteModOnDisk(ulong modID)
        {
            // ID 0 belongs to local mods, and this method refuses it with an exception.
            if (modID > 0)
            {
                // remove items
                SkinsManager.RemoveItemID(modID);
                HairStylesManager.RemoveItemID(modID);
                ColorPalettesManager.RemoveItemID(modID);

                /* delete correct folder */
                string path = Path.Combine(ROOT_FOLDERNAME, GetLocalModDirectory(modID));

                if (Directory.Exists(path))
                {
                    try
                    {
                        // Recursive delete. An error is logged and swallowed, and the items
                        // already removed from the managers stay removed.
                        Directory.Delete(path, true);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error while trying to delete mod folder: \"" + path + "\": " + e.Message);
                    }
                }
            }
            else
            {
                throw new Exception("Trying to use DeleteModOnDisk on an invalid modID: " + modID);
            }
        }

        /// <summary>
        /// Creates the folders for a workshop mod and returns the mod's content folder
        /// </summary>
        public string CreateModFolders(ulong modID, string modName)
        {
            // ID 42 with name "Foo" gives "./Mods/workshop-42/Foo"; each missing level is created
            // in turn.
            string dir = Path.Combine(ROOT_FOLDERNAME, GetLocalModDirectory(modID));

            string result = Path.Combine(dir, modName);

            if (!Directory.Exists(ROOT_FOLDERNAME))
                Directory.CreateDirectory(ROOT_FOLDERNAME);

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            if (!Directory.Exists(result))
                Directory.CreateDirectory(result);

            return result;
        }
    }
}
