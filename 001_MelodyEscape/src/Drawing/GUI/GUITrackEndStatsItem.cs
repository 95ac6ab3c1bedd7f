using MelodyEngine;
using MelodyEngine.Drawing;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing.GUI
{
    /// <summary>
    /// The frame of the results screen, drawn in the interface text colour.
    /// </summary>
    public class GUITrackEndStatsItem : SceneItem
    {
        public GUITrackEndStatsItem()
        {
            // These bounds leave a 20-pixel margin on a 1280x720 screen.
            Position = new Vector2(20f, 20f);
            BoundingRectSize = new Vector2(1240f, 680f);
        }

        public override void Draw(float elapsed)
        {
            DrawingManager.DrawRectangleOutline(2, Position, BoundingRectSize, 4f, MGame.Instance.InterfaceTextColor);

            base.Draw(elapsed);
        }
    }
}
