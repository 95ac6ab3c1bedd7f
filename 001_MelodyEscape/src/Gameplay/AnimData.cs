/*
 * Holds one animation's name, order number, fail flag, an optional follow-up animation with the
 * frame it starts at, and an optional end animation; the constructor leaves the optional links
 * unset.
 */
using System;

namespace MelodyEscape.Gameplay
{
    public struct AnimData
    {
        public String Name;
        public int OrderID;
        public Anim? NextAnim;
        public int NextAnimStartFrame;
        public Anim? EndAnim;
        public bool IsFailAnim;

        public AnimData(string name, int orderID)
        {
            this.Name = name;
            this.OrderID = orderID;

            this.NextAnim = null;
            this.NextAnimStartFrame = 0;
            this.EndAnim = null;
            this.IsFailAnim = false;
        }

        /// <summary>
        /// Omitting endAnim clears any EndAnim set earlier, so call SetEndAnim after this to keep
        /// one.
        /// </summary>
        public void SetNextAnim(Anim nextAnim, int startFrame, Anim? endAnim = null)
        {
            this.NextAnim = nextAnim;
            this.NextAnimStartFrame = startFrame;
            this.EndAnim = endAnim;
        }

        public void SetEndAnim(Anim endAnim)
        {
            this.EndAnim = endAnim;
        }
    }
}
