/*
 * Point for Verlet integration: velocity is not stored but implied by the gap between the current
 * and the previous position, which Refresh uses to step the point and SetPos, CancelVelocity and
 * ResetToOrigin change. The origin fields keep a rest position to return to.
 */
using Microsoft.Xna.Framework;
using System.ComponentModel.Design;
using System.Xml.Serialization;

namespace MelodyHairStyle
{
    public class VPoint
    {
        public float X, Y;

        public float InvMass;           // Reversed mass used for verlet (e.g. 0=infinite, 1=normal, N=N times lighter)
        [XmlIgnore]
        public float Damping;

        /// <summary>
        /// Private, so XmlSerializer does not store the previous position or the origin.
        /// </summary>
        float oldX, oldY;
        internal float origX;
        internal float origY;

        public VPoint()
        {
        }

        public VPoint(float x, float y) : this(x, y, 1f, 0f)
        {
        }

        public VPoint(float x, float y, float invMass, float damping)
        {
            X = x;
            Y = y;
            // Origin and previous position both take the start, so the point begins at rest.
            StoreOrigin();

            InvMass = invMass;
            Damping = damping;
        }

        public void StoreOrigin()
        {
            origX = oldX = X;
            origY = oldY = Y;

        }

        /// <summary>
        /// Leaves the previous position alone, so the jump becomes velocity on the next Refresh.
        /// </summary>
        public void SetPos(float x, float y)
        {
            X = x;
            Y = y;
        }

        // Does the same as storing the position
        public void CancelVelocity()
        {
            origX = oldX = X;
            origY = oldY = Y;
        }

        public void Refresh()
        {
            // Computes X + (X - oldX) * (1 - Damping), e.g. X=10, oldX=8, Damping=0.5 gives 10*1.5
            // - 8*0.5 = 11; Damping 0 keeps full speed and 1 stops the point.
            float nDamping = 2f - Damping;
            float nDamping2 = 1 - Damping;

            float newX = X;
            float newY = Y;

            X = X * nDamping - oldX * nDamping2;
            Y = Y * nDamping - oldY * nDamping2;

            oldX = newX;
            oldY = newY;
        }

        public void ResetToOrigin()
        {
            // The previous position is kept, so the next Refresh moves the point by (origX - oldX)
            // * (1 - Damping).
            X = origX;
            Y = origY;
        }

        public override string ToString()
        {
            return "{" + X + "; " + Y + "}";
        }
    }
}
