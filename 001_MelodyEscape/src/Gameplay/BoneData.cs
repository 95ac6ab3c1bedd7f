/*
 * Links a named bone of a composite entity to its transform in one keyframe and records that
 * transform's starting rotation, which later rotations are measured from.
 */
using MelodyEngine.SceneItems;
using MelodyEngine;

namespace MelodyEscape.Gameplay
{
    public struct BoneData
    {
        public CompositeBone Bone;
        public CompositeBoneTransform BoneTransform;
        public float BaseRotation;

        public BoneData(CompositeEntity entity, CompositeKeyFrame keyFrame, string boneRef)
        {
            this.Bone = entity.FindBone(boneRef);
            this.BoneTransform = keyFrame.GetBoneTransform(boneRef);
            // Both rotation methods work from this saved value, so repeated calls don't add up.
            this.BaseRotation = this.BoneTransform.Rotation;
        }

        /// <summary>
        /// Turns the bone of an entity by the specified angle relative to its base rotation.
        /// </summary>
        public void RotateBone(float newAngle)
        {
            this.BoneTransform.Rotation = this.BaseRotation + newAngle;
        }

        public void LerpBoneRotation(float targetAngle, float progress)
        {
            // Here targetAngle is an absolute rotation, unlike RotateBone's offset from the base.
            this.BoneTransform.Rotation = IceMath.Lerp(this.BaseRotation, targetAngle, progress, false);
        }
    }
}
