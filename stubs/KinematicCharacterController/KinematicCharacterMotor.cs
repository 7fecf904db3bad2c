// Plain stand-in for the character-motor asset's core (KinematicCharacterController): the motor. Each
// physics step it calls its controller's callbacks in the asset's order (before-update, ground probe,
// post-grounding, rotation, velocity, move, after-update). The ground probe and the movement checks
// are sphere casts of the capsule's radius through the physics stand-in; the capsule's own collider is
// switched off while they are cast.
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public BaseCharacterController CharacterController;
        public CapsuleCollider Capsule;
        public float CapsuleRadius = 0.5f;
        public float CapsuleHeight = 2f;
        public float CapsuleYOffset = 1f;
        public float MaxStableSlopeAngle = 60f;
        public float GroundDetectionExtraDistance = 0f;
        public float GroundSnappingDistance = 0.5f;
        public LayerMask CollidableLayers = -1;

        [System.NonSerialized] public CharacterGroundingReport GroundingStatus;
        [System.NonSerialized] public CharacterTransientGroundingReport LastGroundingStatus;

        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; }
        /// <summary>
        /// This is only the base velocity, whereas the asset's Velocity also adds the velocity of a
        /// rigidbody the character stands on.
        /// </summary>
        public Vector3 Velocity { get { return baseVelocity; } }
        public Vector3 CharacterUp { get { return TransientRotation * Vector3.up; } }
        public Vector3 CharacterForward { get { return TransientRotation * Vector3.forward; } }

        // The gap kept between the capsule and the ground or a wall, as the asset's collision offset.
        private const float SkinWidth = 0.01f;
        // How far below the capsule ground still counts as found when not snapping.
        private const float GroundProbeMargin = 0.05f;
        private const int MaxIgnoredHits = 8;

        private Vector3 baseVelocity;
        private float mustUngroundTimer;
        private List<Collider> castDisabled = new List<Collider>();

        private void Awake()
        {
            if (CharacterController == null)
            {
                CharacterController = GetComponent<BaseCharacterController>();
            }
            if (CharacterController != null)
            {
                CharacterController.Motor = this;
            }
            if (Capsule == null)
            {
                Capsule = GetComponent<CapsuleCollider>();
            }
            if (Capsule == null)
            {
                Capsule = gameObject.AddComponent<CapsuleCollider>();
            }
            SetCapsuleDimensions(CapsuleRadius, CapsuleHeight, CapsuleYOffset);
            TransientPosition = transform.position;
            TransientRotation = transform.rotation;
            GroundingStatus = UngroundedReport(CharacterUp, TransientPosition);
        }

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            CapsuleRadius = radius;
            CapsuleHeight = Mathf.Max(height, radius * 2f);
            CapsuleYOffset = yOffset;
            Capsule.radius = CapsuleRadius;
            Capsule.height = CapsuleHeight;
            Capsule.center = new Vector3(0f, CapsuleYOffset, 0f);
        }

        /// <summary>
        /// bypassInterpolation is ignored in this stub, which does no interpolation, whereas the
        /// asset uses it to reset the interpolated pose too.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true)
        {
            TransientPosition = position;
            TransientRotation = rotation;
            transform.position = position;
            transform.rotation = rotation;
        }

        public void ForceUnground(float time = 0.1f)
        {
            mustUngroundTimer = time;
        }

        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal)
        {
            Vector3 directionRight = Vector3.Cross(direction, CharacterUp);
            return Vector3.Cross(surfaceNormal, directionRight).normalized;
        }

        public int CharacterOverlap(Vector3 position, Quaternion rotation, Collider[] overlappedColliders, LayerMask layers, QueryTriggerInteraction triggerInteraction, float inflate = 0f)
        {
            Vector3 bottom = position + rotation * new Vector3(0f, CapsuleYOffset - CapsuleHeight * 0.5f + CapsuleRadius, 0f);
            Vector3 top = position + rotation * new Vector3(0f, CapsuleYOffset + CapsuleHeight * 0.5f - CapsuleRadius, 0f);
            Collider[] found = Physics.OverlapCapsule(bottom, top, CapsuleRadius + inflate, layers, triggerInteraction);
            int count = 0;
            for (int i = 0; i < found.Length && count < overlappedColliders.Length; i++)
            {
                if (IsValidCollider(found[i]))
                {
                    overlappedColliders[count] = found[i];
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// This stub steps itself in its own FixedUpdate and writes the transform at once, whereas
        /// in the asset a shared simulation system steps the motors and interpolates their
        /// transforms between steps.
        /// </summary>
        private void FixedUpdate()
        {
            if (CharacterController == null)
            {
                return;
            }
            float deltaTime = Time.deltaTime;
            // Whatever moved the transform since the last step (a teleport) is taken as the start.
            TransientPosition = transform.position;
            TransientRotation = transform.rotation;

            CharacterController.BeforeCharacterUpdate(deltaTime);

            LastGroundingStatus.CopyFrom(GroundingStatus);
            TransientPosition = ProbeGrounding(TransientPosition, TransientRotation);
            CharacterController.PostGroundingUpdate(deltaTime);

            Quaternion rotation = TransientRotation;
            CharacterController.UpdateRotation(ref rotation, deltaTime);
            TransientRotation = rotation;

            CharacterController.UpdateVelocity(ref baseVelocity, deltaTime);
            TransientPosition = Move(TransientPosition, TransientRotation, deltaTime);

            transform.position = TransientPosition;
            transform.rotation = TransientRotation;

            CharacterController.AfterCharacterUpdate(deltaTime);

            if (mustUngroundTimer > 0f)
            {
                mustUngroundTimer -= deltaTime;
            }
        }

        // Finds the ground under the capsule, fills GroundingStatus, and snaps onto stable ground.
        private Vector3 ProbeGrounding(Vector3 position, Quaternion rotation)
        {
            Vector3 up = rotation * Vector3.up;
            if (mustUngroundTimer > 0f)
            {
                GroundingStatus = UngroundedReport(up, position);
                return position;
            }
            float below = (LastGroundingStatus.IsStableOnGround ? GroundSnappingDistance : GroundProbeMargin) + GroundDetectionExtraDistance;
            RaycastHit hit;
            if (!CastGround(position, up, CapsuleRadius, below, out hit))
            {
                GroundingStatus = UngroundedReport(up, position);
                return position;
            }
            HitStabilityReport report = new HitStabilityReport();
            report.IsStable = Vector3.Angle(up, hit.normal) <= MaxStableSlopeAngle;
            CharacterController.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, position, rotation, ref report);

            CharacterGroundingReport grounding = new CharacterGroundingReport();
            grounding.FoundAnyGround = true;
            grounding.IsStableOnGround = report.IsStable;
            // This is always false here, along with inner and outer normals equal to the hit
            // normal, whereas the asset sets them from its ledge checks.
            grounding.SnappingPrevented = false;
            grounding.GroundNormal = hit.normal;
            grounding.InnerGroundNormal = hit.normal;
            grounding.OuterGroundNormal = hit.normal;
            grounding.GroundPoint = hit.point;
            GroundingStatus = grounding;

            CharacterController.OnGroundHit(hit.collider, hit.normal, hit.point, ref report);
            if (report.IsStable)
            {
                position += up * (CapsuleRadius - hit.distance + SkinWidth);
            }
            return position;
        }

        // Moves by the velocity: the sideways part stops at walls (sliding along them), and the
        // capsule never ends in the ground; on stable ground it follows the ground down.
        private Vector3 Move(Vector3 position, Quaternion rotation, float deltaTime)
        {
            // This stub makes one sweep with one slide, whereas the asset's solver repeats sweeps
            // over several movement iterations.
            Vector3 up = rotation * Vector3.up;
            Vector3 displacement = baseVelocity * deltaTime;
            Vector3 lateral = Vector3.ProjectOnPlane(displacement, up);
            RaycastHit hit;
            if (lateral.sqrMagnitude > 0f)
            {
                Vector3 center = position + up * CapsuleYOffset;
                float length = lateral.magnitude;
                Vector3 direction = lateral / length;
                if (Cast(center, direction, length + SkinWidth, out hit))
                {
                    HitStabilityReport report = new HitStabilityReport();
                    report.IsStable = Vector3.Angle(up, hit.normal) <= MaxStableSlopeAngle;
                    CharacterController.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, position, rotation, ref report);
                    if (!report.IsStable)
                    {
                        CharacterController.OnMovementHit(hit.collider, hit.normal, hit.point, ref report);
                        Vector3 wallNormal = Vector3.ProjectOnPlane(hit.normal, up).normalized;
                        float allowed = Mathf.Max(0f, hit.distance - SkinWidth);
                        Vector3 remaining = lateral - direction * allowed;
                        lateral = direction * allowed + Vector3.ProjectOnPlane(remaining, wallNormal);
                        if (Vector3.Dot(baseVelocity, wallNormal) < 0f)
                        {
                            baseVelocity = Vector3.ProjectOnPlane(baseVelocity, wallNormal);
                        }
                    }
                }
            }
            float vertical = Vector3.Dot(displacement, up);
            position += lateral + up * vertical;

            bool snapping = mustUngroundTimer <= 0f && GroundingStatus.IsStableOnGround;
            float above = CapsuleRadius + Mathf.Max(0f, -vertical);
            if (CastGround(position, up, above, snapping ? GroundSnappingDistance : 0f, out hit))
            {
                bool inGround = hit.distance < above;
                bool stable = Vector3.Angle(up, hit.normal) <= MaxStableSlopeAngle;
                if (inGround || (snapping && stable))
                {
                    position += up * (above - hit.distance + SkinWidth);
                    if (Vector3.Dot(baseVelocity, hit.normal) < 0f)
                    {
                        baseVelocity = Vector3.ProjectOnPlane(baseVelocity, hit.normal);
                    }
                }
            }
            return position;
        }

        // Sweeps the capsule's bottom sphere down, from `above` over where it is to `below` under it.
        private bool CastGround(Vector3 position, Vector3 up, float above, float below, out RaycastHit hit)
        {
            Vector3 bottomSphere = position + up * (CapsuleYOffset - CapsuleHeight * 0.5f + CapsuleRadius);
            return Cast(bottomSphere + up * above, -up, above + below, out hit);
        }

        // The nearest valid hit of a sphere of the capsule's radius: the capsule and colliders the
        // controller rejects are switched off while casting, then switched back on.
        private bool Cast(Vector3 origin, Vector3 direction, float distance, out RaycastHit hit)
        {
            bool capsuleWasEnabled = Capsule.enabled;
            Capsule.enabled = false;
            bool found = false;
            hit = new RaycastHit();
            for (int i = 0; i < MaxIgnoredHits; i++)
            {
                // This casts a sphere from the given point, whereas the asset sweeps the whole
                // capsule.
                if (!Physics.SphereCast(origin, CapsuleRadius, direction, out hit, distance, CollidableLayers, QueryTriggerInteraction.Ignore))
                {
                    break;
                }
                if (IsValidCollider(hit.collider))
                {
                    found = true;
                    break;
                }
                hit.collider.enabled = false;
                castDisabled.Add(hit.collider);
            }
            for (int i = 0; i < castDisabled.Count; i++)
            {
                castDisabled[i].enabled = true;
            }
            castDisabled.Clear();
            Capsule.enabled = capsuleWasEnabled;
            return found;
        }

        private bool IsValidCollider(Collider coll)
        {
            if (coll == Capsule)
            {
                return false;
            }
            for (Transform t = coll.transform; t != null; t = t.parent)
            {
                if (t == transform)
                {
                    return false;
                }
            }
            return CharacterController.IsColliderValidForCollisions(coll);
        }

        private static CharacterGroundingReport UngroundedReport(Vector3 up, Vector3 position)
        {
            CharacterGroundingReport report = new CharacterGroundingReport();
            report.GroundNormal = up;
            report.InnerGroundNormal = up;
            report.OuterGroundNormal = up;
            report.GroundPoint = position;
            return report;
        }
    }
}
