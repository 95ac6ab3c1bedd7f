using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelodyEngine;
using MelodyEscape;
using MelodyEscape.Drawing;
using System.Timers;
using MelodyEscape.SceneComponents;

namespace MelodyEscape.Gameplay
{
    /// <summary>
    /// Deterministic seeded random value generator
    /// </summary>
    public class TrackRandomizer
    {
        #region Values

        private Random generator;

        #endregion

        /// <summary>
        /// Creates a new generator
        /// </summary>
        /// <param name="seed">Seed value for deterministic behaviour</param>
        public TrackRandomizer(int seed)
        {
            // The same seed always gives the same sequence of values, provided calls are made in
            // the same order.
            generator = new Random(seed);
        }

        /// <summary>
        /// Random floating point value in range a..b
        /// </summary>
        /// <param name="a">Start of range</param>
        /// <param name="b">End of range</param>
        /// <returns>Pseudo random floating point value within specified range</returns>
        public float Float(float a, float b)
        {
            // NextDouble lies in [0, 1), so the result never equals b; if a is greater than b the
            // range simply runs backwards.
            return MathHelper.Lerp(a, b, (float)generator.NextDouble());
        }

        /// <summary>
        /// Random integer value in range a..b, inclusive
        /// </summary>
        /// <param name="a">Start of range</param>
        /// <param name="b">End of range</param>
        /// <returns>Pseudo random integer value within specified range</returns>
        public int Integer(int a, int b)
        {
            // b is increased by 1 because Random.Next treats its upper bound as exclusive; b equal
            // to int.MaxValue overflows, and an a greater than b throws.
            return generator.Next(a, b + 1);
        }

        /// <summary>
        /// Random color value in range 0..255
        /// </summary>
        /// <returns>Pseudo random color</returns>
        public Color Color()
        {
            // Each channel uses one generator call, in R, G, B order, so changing this order
            // alters every value drawn after it.
            return new Color(Integer(0, 255), Integer(0, 255), Integer(0, 255));
        }

        /// <summary>
        /// Random angle in degrees in range 0..360, exclusive, allows for full rotation
        /// </summary>
        /// <returns>Pseudo random angle in degrees</returns>
        public float AngleInDegrees()
        {
            return 360.0f * (float)generator.NextDouble();
        }

        /// <summary>
        /// Random angle in radians in range 0..2*PI, exclusive, allows for full rotation
        /// </summary>
        /// <returns>Pseudo random angle in radians</returns>
        public float AngleInRadians()
        {
            return MathHelper.TwoPi * (float)generator.NextDouble();
        }
    }
}
