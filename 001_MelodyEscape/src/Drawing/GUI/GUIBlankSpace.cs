using MelodyEngine;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing.GUI
{
    /// <summary>
    /// A spacer used in menu layouts: it takes up space but cannot be selected or confirmed.
    /// </summary>
    public class GUIBlankSpace : GUIItem
    {
        public GUIBlankSpace(Vector2 size)
        {
            // The size given to the constructor sets the layout area the spacer reserves.
            BoundingRectSize = size;

            IsConfirmable = false;
            IsEnabled = false;
        }

        public override void Load(IceScene scene)
        {
            // The spacer calls Idle once when it is loaded.
            Idle();
            base.Load(scene);
        }
    }
}
