/*
 * Holds the ordered list of color palettes the player can pick from, and a static helper that
 * brightens a color past a threshold. LoadDefaultColorPalettes clears the list and adds four
 * built-in palettes, so it has to run before any LoadColorPalette call, or the palettes loaded
 * from files are wiped. LoadColorPalette parses a palette file and appends the result. A
 * CustomColorPaletteData constructor fills every color with the default scheme, so each palette
 * only overrides the colors that differ. GetColorPaletteID and RemoveItemID find entries by unique
 * ID or by name, and a palette's position in the list is the ID that callers receive.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using MelodyEngine;
using MelodyEngine.SceneItems;

using System.Xml.Serialization;

using MelodyHairStyle;

namespace MelodyEscape.Drawing
{
    public class ColorPalettesManager
    {
        public const int COLOR_DESC_MAX_LENGTH = 80;

        /// <summary>
        /// Bloom is worked out per channel on a 0..1 scale: bloom = clamp((c - threshold) / (1 -
        /// threshold) * intensity, 0, 1), and the result is c * (1 - bloom) + bloom. With threshold
        /// 0.35 and intensity 1.25, a channel of 0.5 gives bloom ≈ 0.288 and ends near 0.644, while
        /// 1.0 stays 1.0. Channels at or below the threshold clamp to a bloom of 0 and keep their
        /// value. The threshold must stay below 1 so the divisor is not zero or negative. The input
        /// alpha is not read, and the three-float Color constructor returns an opaque color.
        /// </summary>
        public static Color GetBloomedColor(Color input, float threshold, float intensity)
        {
            Vector3 color = new Vector3((float)input.R / 255.0f, (float)input.G / 255.0f, (float)input.B / 255.0f);

            Vector3 bloomColor = color;
            bloomColor.X = MathHelper.Clamp((color.X - threshold) / (1 - threshold) * intensity, 0, 1.0f);
            bloomColor.Y = MathHelper.Clamp((color.Y - threshold) / (1 - threshold) * intensity, 0, 1.0f);
            bloomColor.Z = MathHelper.Clamp((color.Z - threshold) / (1 - threshold) * intensity, 0, 1.0f);

            color.X *= 1.0f - bloomColor.X;
            color.Y *= 1.0f - bloomColor.Y;
            color.Z *= 1.0f - bloomColor.Z;

            Vector3 finalColor = color + bloomColor;

            Color bloomedColor = new Color(
                MathHelper.Clamp(finalColor.X, 0.0f, 1.0f), 
                MathHelper.Clamp(finalColor.Y, 0.0f, 1.0f),
                MathHelper.Clamp(finalColor.Z, 0.0f, 1.0f));

            return bloomedColor;
        }

        /// <summary>
        /// Track colors take the bloom settings threshold 0.35 and intensity 1.25. The call is made
        /// only when shouldBloom is true, and otherwise the input is returned unchanged.
        /// </summary>
        public static Color GetTrackBloomColor(Color color)
        {
            bool shouldBloom = false;
            if (shouldBloom == true)
            {
                color = GetBloomedColor(color, 0.35f, 1.25f);
            }
            return color;
        }

        /// <summary>
        /// The list index is the palette ID handed out by GetColorPaletteID. Because of that,
        /// removing an entry shifts the IDs of every palette after it.
        /// </summary>
        public List<CustomColorPaletteData> ColorPalettes = new List<CustomColorPaletteData>();

        public ColorPalettesManager()
        {
        }

        public void LoadDefaultColorPalettes()
        {
            ColorPalettes.Clear();

            // The built-ins are created with unique ID 0, so GetColorPaletteID can only match them
            // by name, and RemoveItemID never removes them. The "Default" palette keeps every
            // constructor default unchanged.
            CustomColorPaletteData defaultPalette = new CustomColorPaletteData("Default", 0UL);
            defaultPalette.Description = "Official colors (recommended for beginners)";
            ColorPalettes.Add(defaultPalette);

            CustomColorPaletteData psxDefaultPalette = new CustomColorPaletteData("Default (PSX Controller)", 0UL);
            psxDefaultPalette.Description = "Default colors, adapted for PlayStation controllers";
            psxDefaultPalette.ObstacleColors[0] = new Color(143, 220, 60);  // forward
            psxDefaultPalette.ObstacleColors[1] = new Color(105, 192, 255); // down
            psxDefaultPalette.ObstacleColors[2] = new Color(255, 80, 192);  // left
            psxDefaultPalette.ObstacleColors[3] = new Color(255, 80, 100);  // right
            ColorPalettes.Add(psxDefaultPalette);

            // Compared with the constructor defaults, this palette changes only the four intensity
            // colors and the interface background. Every other value set here repeats the
            // defaults.
            CustomColorPaletteData darkPalette = new CustomColorPaletteData("Dark", 0UL);
            darkPalette.Description = "A much darker, high contrast, version of the default scheme";
            darkPalette.ObstacleColors[0] = new Color(255, 192, 30);   // forward
            darkPalette.ObstacleColors[1] = new Color(143, 220, 60);   // down
            darkPalette.ObstacleColors[2] = new Color(105, 192, 255);  // left
            darkPalette.ObstacleColors[3] = new Color(255, 80, 192);   // right
            darkPalette.ObstacleDirectionColor = new Color(163, 126, 249);
            darkPalette.IntensityColors[0] = new Color(46, 76, 102); // blue-ish
            darkPalette.IntensityColors[1] = new Color(49, 91, 73);  // green-ish
            darkPalette.IntensityColors[2] = new Color(116, 79, 24); // orange-ish
            darkPalette.IntensityColors[3] = new Color(97, 52, 86);  // pink-ish
            darkPalette.GroundColor = new Color(0, 0, 0);
            darkPalette.OutlineColor = new Color(0, 0, 0);
            darkPalette.ObstacleActivedColor = new Color(255, 255, 255);
            darkPalette.ObstacleFailedColor = new Color(115, 115, 115);
            darkPalette.ObstacleGraceColor = new Color(209, 230, 255);
            darkPalette.InterfaceBackgroundColor = new Color(40, 65, 109);
            darkPalette.InterfaceTextColor = new Color(255, 255, 255);
            darkPalette.InterfaceSpecialTextColor = new Color(236, 208, 120);
            darkPalette.InterfaceMenuBackgroundColor = new Color(0, 0, 0);
            darkPalette.HUDColor = new Color(255, 255, 255);
            ColorPalettes.Add(darkPalette);

            CustomColorPaletteData vintagePinkPalette = new CustomColorPaletteData("Vintage Pink", 0UL);
            vintagePinkPalette.Description = "Enjoy life through rose-tinted glasses";
            vintagePinkPalette.ObstacleColors[0] = new Color(255, 228, 120);  // forward
            vintagePinkPalette.ObstacleColors[1] = new Color(148, 255, 120);  // down
            vintagePinkPalette.ObstacleColors[2] = new Color(120, 228, 255);  // left
            vintagePinkPalette.ObstacleColors[3] = new Color(255, 120, 228);  // right
            vintagePinkPalette.ObstacleDirectionColor = new Color(225, 235, 255);
            vintagePinkPalette.IntensityColors[0] = new Color(162, 074, 147);
            vintagePinkPalette.IntensityColors[1] = new Color(176, 080, 159);
            vintagePinkPalette.IntensityColors[2] = new Color(183, 093, 167);
            vintagePinkPalette.IntensityColors[3] = new Color(113, 023, 104);
            vintagePinkPalette.GroundColor = new Color(115, 37, 102);
            vintagePinkPalette.OutlineColor = new Color(160, 52, 141);
            vintagePinkPalette.ObstacleActivedColor = new Color(225, 150, 255);
            vintagePinkPalette.ObstacleFailedColor = new Color(094, 030, 080);
            vintagePinkPalette.ObstacleGraceColor = new Color(255, 255, 205);
            vintagePinkPalette.InterfaceBackgroundColor = new Color(176, 080, 159);
            vintagePinkPalette.InterfaceTextColor = new Color(255, 255, 180);
            vintagePinkPalette.InterfaceSpecialTextColor = new Color(255, 255, 255);
            vintagePinkPalette.InterfaceMenuBackgroundColor = new Color(0, 0, 0);
            vintagePinkPalette.HUDColor = new Color(255, 255, 255);
            ColorPalettes.Add(vintagePinkPalette);
        }

        public CustomColorPaletteData LoadColorPalette(String name, String filePath, ulong uniqueID)
        {
            try
            {
                int nbColorProperties = 20;
                CustomColorPaletteData colorPalette = new CustomColorPaletteData(name, uniqueID);

                String[] lines = File.ReadAllLines(filePath);
                for (int i = 0; i < nbColorProperties; i++)
                {
                    // The description line sits outside the per-line try, so a file with fewer
                    // than 19 lines throws here and the whole load fails. Only the text between
                    // the first and second '=' is kept. For example "Description = a=b" yields
                    // "a", and a line with no '=' leaves the description empty.
                    if (i == 18)
                    {
                        String descriptionDef = lines[18].Trim();
                        String[] propertyValue = descriptionDef.Split('=');
                        if (propertyValue.Length > 1)
                        {
                            colorPalette.Description = propertyValue[1].Trim();
                            // File descriptions are cut to 80 characters, while built-in
                            // descriptions are not checked.
                            if (colorPalette.Description.Length > COLOR_DESC_MAX_LENGTH)
                            {
                                colorPalette.Description = colorPalette.Description.Substring(0, COLOR_DESC_MAX_LENGTH);
                            }
                        }
                        continue;
                    }

                    // Color.White has alpha 255, and only R, G and B are overwritten, so loaded
                    // colors are always opaque.
                    Color part = Color.White;

                    // Each color line is expected as "anything = R, G, B" with decimal bytes. A
                    // missing line, a missing '=' or comma, a non-number or a value outside 0-255
                    // throws. The catch then resets the whole color to white, even if some
                    // channels had already parsed. That covers colors 18-19 in a file of exactly
                    // 19 lines, which ends up with a white direction color.
                    try
                    {
                        String parsedLine = lines[i].Trim();
                        String[] line = parsedLine.Split('=');
                        String colorLine = line[1].Trim();
                        String[] rgbValues = colorLine.Split(',');
                        part.R = byte.Parse(rgbValues[0].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                        part.G = byte.Parse(rgbValues[1].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                        part.B = byte.Parse(rgbValues[2].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        part = Color.White;
                    }

                    if (i < 4)
                    {
                        colorPalette.ObstacleColors[i] = part;
                    }
                    else if (i < 8)
                    {
                        colorPalette.IntensityColors[i - 4] = part;
                    }
                    else
                    {
                        switch (i)
                        {
                            case 8: colorPalette.GroundColor = part; break;
                            case 9: colorPalette.OutlineColor = part; break;
                            case 10: colorPalette.ObstacleActivedColor = part; break;
                            case 11: colorPalette.ObstacleFailedColor = part; break;
                            case 12: colorPalette.ObstacleGraceColor = part; break;
                            case 13: colorPalette.InterfaceBackgroundColor = part; break;
                            case 14: colorPalette.InterfaceTextColor = part; break;
                            case 15: colorPalette.InterfaceSpecialTextColor = part; break;
                            case 16: colorPalette.InterfaceMenuBackgroundColor = part; break;
                            case 17: colorPalette.HUDColor = part; break;
                            case 19: colorPalette.ObstacleDirectionColor = part; break;
                        }
                    }
                }

                ColorPalettes.Add(colorPalette);
                Console.WriteLine("Loaded Custom Color Palette \"{0}\"", name);
                return colorPalette;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to load custom custom palette \"{0}\": {1}", filePath, e.Message);
                return null;
            }
        }

        /// <summary>
        /// The name is passed through CustomItemData.GetIDFromString. If that gives a positive ID,
        /// only UniqueID is compared. Otherwise the plain name is compared, which is how the
        /// built-ins (ID 0) are found. The method returns the first matching index, or -1 when
        /// nothing matches or the list is empty.
        /// </summary>
        public int GetColorPaletteID(String name)
        {
            ulong id = CustomItemData.GetIDFromString(name);
            for (int i = 0; i < ColorPalettes.Count; i++)
            {
                if (id > 0)
                {
                    if (ColorPalettes[i].UniqueID == id) return i;
                }
                else
                {
                    if (ColorPalettes[i].Name == name) return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Only the first palette with a nonzero UniqueID equal to itemID is removed, and any later
        /// duplicates stay. An itemID of 0 removes nothing.
        /// </summary>
        public void RemoveItemID(ulong itemID)
        {
            for (int i = 0; i < ColorPalettes.Count; i++)
            {
                if (ColorPalettes[i].UniqueID > 0 && ColorPalettes[i].UniqueID == itemID)
                {
                    ColorPalettes.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// One palette's full set of colors, stored as plain fields that are read and written directly.
    /// The two arrays always hold four entries after construction. Obstacle colors are indexed
    /// forward, down, left, right, as the built-in palettes label them.
    /// </summary>
    public class CustomColorPaletteData : CustomItemData
    {
        public String Description = null;
        public Color[] ObstacleColors = null;
        public Color[] IntensityColors = null;
        public Color ObstacleDirectionColor;
        public Color GroundColor;
        public Color OutlineColor;
        public Color ObstacleActivedColor;
        public Color ObstacleFailedColor;
        public Color ObstacleGraceColor;
        public Color InterfaceBackgroundColor;
        public Color InterfaceTextColor;
        public Color InterfaceSpecialTextColor;
        public Color InterfaceMenuBackgroundColor;
        public Color HUDColor;

        /// <summary>
        /// Every field gets a value here, so a palette built with no further assignments equals the
        /// "Default" built-in. The palette loaders rely on this, overwriting only some of the
        /// fields.
        /// </summary>
        public CustomColorPaletteData(String name, ulong uniqueID) : base(name, uniqueID)
        {
            Name = name;
            Description = String.Empty;
            ObstacleColors = new Color[4];
            IntensityColors = new Color[4];
            ObstacleColors[0] = new Color(255, 192, 30);
            ObstacleColors[1] = new Color(143, 220, 060);
            ObstacleColors[2] = new Color(105, 192, 255);
            ObstacleColors[3] = new Color(255, 080, 192);
            ObstacleDirectionColor = new Color(163, 126, 249);
            IntensityColors[0] = new Color(80, 130, 176); // blue-ish
            IntensityColors[1] = new Color(80, 150, 120); // green-ish
            IntensityColors[2] = new Color(190, 130, 040); // orange-ish
            IntensityColors[3] = new Color(166, 90, 147); // pink -ish
            GroundColor = new Color(0, 0, 0);
            OutlineColor = new Color(0, 0, 0);
            ObstacleActivedColor = new Color(255, 255, 255);
            ObstacleFailedColor = new Color(115, 115, 115);
            ObstacleGraceColor = new Color(209, 230, 255);
            InterfaceBackgroundColor = new Color(53, 86, 145);
            InterfaceTextColor = new Color(255, 255, 255);
            InterfaceSpecialTextColor = new Color(236, 208, 120);
            InterfaceMenuBackgroundColor = new Color(0, 0, 0);
            HUDColor = new Color(255, 255, 255);
        }
    }
}
