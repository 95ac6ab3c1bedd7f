using System;

namespace MelodyHairStyle
{
    /// <summary>
    /// Verlet distance constraint between two points: solving moves both points back toward the
    /// length they had when the stick was made, each in proportion to its inverse mass, so a point
    /// with InvMass 0 stays where it is.
    /// </summary>
    public class VStick
    {
        public VPoint PointA;
        public VPoint PointB;

        /// <summary>
        /// Rest length, taken from the points' positions at construction.
        /// </summary>
        public float Length;

        /// <summary>
        /// Distance between the points as last measured by SolveConstraints.
        /// </summary>
        public float CurrentLength;

        public VStick(VPoint pointA, VPoint pointB)
        {
            PointA = pointA;
            PointB = pointB;
            Length = CurrentLength = GetDistance();
        }

        private float GetDistance()
        {
            float dx = PointB.X - PointA.X;
            float dy = PointB.Y - PointA.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public void SolveConstraints()
        {
            float dx = PointB.X - PointA.X;
            float dy = PointB.Y - PointA.Y;
            CurrentLength = (float)Math.Sqrt(dx * dx + dy * dy);

            float totalInvMass = PointA.InvMass + PointB.InvMass;

            // Two fixed points, or two points on top of each other, give no direction to move in.
            if (totalInvMass <= 0f || CurrentLength <= 0f)
                return;

            float difference = (CurrentLength - Length) / (CurrentLength * totalInvMass);

            PointA.X += dx * difference * PointA.InvMass;
            PointA.Y += dy * difference * PointA.InvMass;
            PointB.X -= dx * difference * PointB.InvMass;
            PointB.Y -= dy * difference * PointB.InvMass;
        }
    }
}
