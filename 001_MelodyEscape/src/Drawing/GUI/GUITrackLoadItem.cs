using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyHairStyle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelodyEscape.Drawing.GUI
{
    public class GUITrackLoadItem : SceneItem
    {
        private Color backgroundColor = new Color(85, 98, 112);
        private Color secondaryColor = new Color(236, 208, 120);

        private Color lightColor = Color.White;
        private Color darkColor = new Color(64, 64, 64);
        private Color transparentDarkColor = new Color(0, 0, 0, 64);

        public GUITrackLoadItem()
        {
            // These bounds leave a 20-pixel margin on a 1280x720 screen.
            Position = new Vector2(20f, 20f);
            BoundingRectSize = new Vector2(1240f, 680f);
        }

        public override void OnRegister()
        {
            base.OnRegister();
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
        }

        public override void Draw(float elapsed)
        {
            // A 4-pixel outline in the light color is drawn around the bounds, which sit at 20,20
            // with size 1240x680, before the base drawing.
            DrawingManager.DrawRectangleOutline(2, Position, BoundingRectSize, 4f, lightColor);
            
            base.Draw(elapsed);
        }
    }
}
