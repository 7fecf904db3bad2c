// Plain stand-in for the character-motor asset's core (KinematicCharacterController): the controller base whose callbacks the motor calls each physics step.
using UnityEngine;

namespace KinematicCharacterController
{
    public abstract class BaseCharacterController : MonoBehaviour
    {
        public KinematicCharacterMotor Motor { get; internal set; }

        /// <summary>
        /// In this stub the callbacks are empty virtual defaults a controller may skip, whereas the
        /// asset's base class declares them abstract.
        /// </summary>
        public virtual void BeforeCharacterUpdate(float deltaTime)
        {
        }

        public virtual void PostGroundingUpdate(float deltaTime)
        {
        }

        public virtual void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
        }

        public virtual void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
        }

        public virtual void AfterCharacterUpdate(float deltaTime)
        {
        }

        public virtual bool IsColliderValidForCollisions(Collider coll)
        {
            return true;
        }

        public virtual void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }

        public virtual void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }

        public virtual void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
        {
        }
    }
}
