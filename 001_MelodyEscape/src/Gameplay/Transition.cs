using System;
using MelodyReactor;

namespace MelodyEscape.Gameplay
{
    /// <summary>
    /// A change of intensity level between two samples of the track (an angel jump when the
    /// character leaps over a quiet section).
    /// </summary>
    public struct Transition
    {
        public int Start;
        public int End;

        public IntensityLevel StartIntensityLevel;
        public IntensityLevel EndIntensityLevel;

        public bool IsAngelJump;

        /// <summary>
        /// Number of samples the transition spans.
        /// </summary>
        public int Length
        {
            get
            {
                return End - Start;
            }
        }

        /// <summary>
        /// Progress of the sample through the transition, clamped to 0..1.
        /// </summary>
        public float GetProgress(int sampleID)
        {
            if (Length <= 0)
            {
                return sampleID >= Start ? 1f : 0f;
            }

            float progress = (float)(sampleID - Start) / (float)Length;

            return Math.Max(0f, Math.Min(1f, progress));
        }

        /// <summary>
        /// Reads the intensity level written in a track cache file as its value digit ('0' is the
        /// lowest level).
        /// </summary>
        public static IntensityLevel GetIntensityLevelFromTextID(char textID)
        {
            int level = textID - '0';

            if (level < 0 || level > 3)
            {
                throw new Exception("Invalid intensity level ID: '" + textID + "'");
            }

            return (IntensityLevel)level;
        }
    }
}
