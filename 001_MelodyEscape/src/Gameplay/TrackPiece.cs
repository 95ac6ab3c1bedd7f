/*
 * Holds the state of one track segment: its top corners, angle and slow-motion factor, drawing and
 * transition flags, side holes, intensity level, and an optional obstacle with its scene items and
 * vertices.
 */
using Microsoft.Xna.Framework;
using MelodyEngine;
using MelodyReactor;

namespace MelodyEscape.Gameplay
{
    /// <summary>
    /// Because this is a struct, assigning a piece copies it, and changing a field on the copy
    /// leaves the stored piece unchanged.
    /// </summary>
    public struct TrackPiece
    {
        public int SampleID;

        public Vector2 TopLeft;
        public Vector2 TopRight;
        public float SlowMoFactor;
        public float Angle;

        public bool Draw;
        public Transition? Transition;
        public float TransitionProgress;

        public bool HasLeftHole;
        public bool HasRightHole;

        public IntensityLevel IntensityLevel;

        public MelodyEscape.Gameplay.Obstacle Obstacle;
        public bool IsObstaclePreZone;

        public Color Color;
        public ObstacleSceneItem? ObstacleIndicatorSceneItem;
        public ObstacleSceneItem? ObstacleActionSceneItem;
        public ObstactleVertexPositionTexturColor[] ObstacleVertices;

        public bool IgnoreMelodyAngle;

        /// <summary>
        /// Reports only the two top corners and leaves every other field out of the text.
        /// </summary>
        public override string ToString()
        {
            return "{TopLeft:" + TopLeft + "; TopRight: " + TopRight + "}";
        }
    }
}
