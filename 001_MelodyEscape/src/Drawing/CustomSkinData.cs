using MelodyEngine;
using MelodyHairStyle;

namespace MelodyEscape.Drawing
{
    /// <summary>
    /// Pairs a skin's material with its name and unique ID.
    /// </summary>
    public class CustomSkinData : CustomItemData
    {
        public Material Material;

        public CustomSkinData(string name, Material material, ulong uniqueID)
            : base(name, uniqueID)
        {
            Material = material;
        }
    }
}
