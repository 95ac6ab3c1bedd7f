/*
 * Pairs a skin's display name and unique ID with the material used to draw it.
 */
using MelodyEngine;
using MelodyHairStyle;

namespace MelodyEscape.Drawing
{
    public class CustomSkinData : CustomItemData
    {
        public Material Material;

        public CustomSkinData(string name, Material material, ulong uniqueID) : base(name, uniqueID)
        {
            Material = material;
        }
    }
}
