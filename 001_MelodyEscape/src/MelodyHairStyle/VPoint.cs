/*
 * Moves a point by position Verlet integration. Velocity is never stored: it is the gap between
 * X,Y and the previous position, and each Refresh extrapolates from that gap. StoreOrigin records
 * a rest position, and ResetToOrigin snaps back to it.
 */
using System.Xml.Serialization;

namespace MelodyHairStyle
{
    public class VPoint
    {
        public float X;
        public float Y;
        public float InvMass;

        /// <summary>
        /// Damping is left out of XML, so a point loaded through the parameterless constructor
        /// keeps damping 0.
        /// </summary>
        [XmlIgnore]
        public float Damping;

        float oldX, oldY;
        internal float origX, origY;

        public VPoint()
        {
        }
        public VPoint(float x, float y)
            : this(x, y, 1, 0)
        {
        }
        public VPoint(float x, float y, float invMass, float damping)
        {
            this.X = x;
            this.Y = y;
            this.StoreOrigin();
            this.InvMass = invMass;
            this.Damping = damping;
        }

        public void StoreOrigin()
        {
            origX = oldX = X;
            origY = oldY = Y;
        }

        public void SetPos(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void CancelVelocity()
        {
            origX = oldX = X;
            origY = oldY = Y;
        }

        public void Refresh()
        {
            // The next position is X + (X − old)·(1 − Damping). For example, with X=10 and old=8,
            // damping 0 gives 12 and damping 0.5 gives 11.
            float current = 2f - this.Damping;
            float previous = 1f - this.Damping;

            float tempx = this.X;
            float tempy = this.Y;
            this.X = this.X * current - this.oldX * previous;
            this.Y = this.Y * current - this.oldY * previous;
            this.oldX = tempx;
            this.oldY = tempy;
        }

        public void ResetToOrigin()
        {
            this.X = this.origX;
            this.Y = this.origY;
        }

        public override string ToString()
        {
            return "{" + X + "; " + Y + "}";
        }
    }
}
