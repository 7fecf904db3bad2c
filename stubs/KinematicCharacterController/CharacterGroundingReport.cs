// Plain stand-in for the character-motor asset's core (KinematicCharacterController): the grounding and hit-stability reports.
using UnityEngine;

namespace KinematicCharacterController
{
    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public bool SnappingPrevented;
        public Vector3 GroundNormal;
        public Vector3 InnerGroundNormal;
        public Vector3 OuterGroundNormal;
        public Vector3 GroundPoint;
    }

    public struct CharacterTransientGroundingReport
    {
        public bool IsStableOnGround;

        /// <summary>
        /// This copies only stability, whereas the asset's transient report also keeps found ground
        /// and the normals.
        /// </summary>
        public void CopyFrom(CharacterGroundingReport groundingReport)
        {
            IsStableOnGround = groundingReport.IsStableOnGround;
        }
    }

    public struct HitStabilityReport
    {
        public bool IsStable;
    }
}
