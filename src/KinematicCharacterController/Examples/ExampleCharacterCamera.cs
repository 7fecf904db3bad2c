/*
 * Awake fills in the camera and the default pitch and distance. SetFollowTransform starts
 * following a target from its flattened heading, and the owner then calls UpdateWithInput every
 * frame with its own delta time and input. Each update turns the shared heading and pitch, eases
 * the distance toward its target and moves the follow point. It then shortens the arm where a
 * raycast meets a collider, places the camera and reports the aim ratio to the character.
 * VehicleTurn rotates the same heading between updates, and StopPossession clears the target so
 * later updates return at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    // Orbit camera of the possessed character (a child of the character prefab). Mouse input turns
    // it around the follow point, the wheel zooms from MaxDistance down to first person (distance 0),
    // and obstacles between the follow point and the camera pull it in. Below CombatDistance the
    // zoom becomes the aim ratio sent to the character (0 out, exactly 1 at first person).
    public class ExampleCharacterCamera : MonoBehaviour
    {
        [Header("Framing")]
        public Camera Camera;
        /// <summary>
        /// At this sharpness the follow blend 1 - exp(-10000 * deltaTime) is 1 for any usual frame
        /// time (0.016 s gives exp(-160)), so the follow point keeps up at once.
        /// </summary>
        public float FollowingSharpness = 10000f;

        [Header("Distance")]
        public float DefaultDistance = 6f;
        public float MinDistance = 0f;
        public float MaxDistance = 10f;
        public float DistanceMovementSpeed = 5f;
        /// <summary>
        /// Each frame currentDistance closes 1 - exp(-sharpness * deltaTime) of the gap to
        /// targetDistance: a sharpness of 10 at 0.02 s closes about 18%.
        /// </summary>
        public float DistanceMovementSharpness = 10f;
        public float CombatDistance = 2f;

        [Header("Rotation")]
        public bool InvertX = false;
        public bool InvertY = false;
        public float DefaultVerticalAngle = 20f;
        public float MinVerticalAngle = -80f;
        public float MaxVerticalAngle = 80f;
        public float RotationSpeed = 1f;

        [Header("Obstruction")]
        public float ObstructionCheckRadius = 0.2f;
        public LayerMask ObstructionLayers = -1;
        public List<Collider> IgnoredColliders = new List<Collider>();

        private const int MaxIgnoredHits = 8;

        private Transform followTransform;
        private ExampleCharacterController character;
        private float characterSize;
        private Vector3 planarDirection = Vector3.forward;
        private float targetVerticalAngle;
        private float targetDistance;
        private float currentDistance;
        private Vector3 currentFollowPosition;
        private List<Collider> castDisabled = new List<Collider>();

        private void Awake()
        {
            if (Camera == null)
            {
                Camera = GetComponentInChildren<Camera>();
            }
            targetVerticalAngle = DefaultVerticalAngle;
            targetDistance = DefaultDistance;
            currentDistance = DefaultDistance;
        }

        // size widens the zoom range for bigger units (ExamplePlayer passes 0.5 plus the unit's
        // grid space beyond one).
        public void SetFollowTransform(Transform t, ExampleCharacterController character, float size)
        {
            followTransform = t;
            this.character = character;
            characterSize = size;
            // Flattening gives a zero vector when the target looks straight up or down, and the
            // heading then falls back to world forward.
            planarDirection = Vector3.ProjectOnPlane(t.forward, Vector3.up).normalized;
            if (planarDirection.sqrMagnitude == 0f)
            {
                planarDirection = Vector3.forward;
            }
            currentFollowPosition = t.position;
            targetVerticalAngle = DefaultVerticalAngle;
            targetDistance = DefaultDistance + characterSize;
            currentDistance = targetDistance;
            if (Camera)
            {
                Camera.enabled = true;
            }
        }

        public void UpdateWithInput(float deltaTime, float zoomInput, Vector3 rotationInput, Vector3 turretForward)
        {
            if (followTransform == null)
            {
                return;
            }
            if (InvertX)
            {
                rotationInput.x *= -1f;
            }
            if (InvertY)
            {
                rotationInput.y *= -1f;
            }

            planarDirection = (Quaternion.AngleAxis(rotationInput.x * RotationSpeed, Vector3.up) * planarDirection).normalized;
            // Positive vertical input lowers the pitch. A positive pitch looks down, which puts
            // the camera above the follow point.
            targetVerticalAngle = Mathf.Clamp(targetVerticalAngle - rotationInput.y * RotationSpeed, MinVerticalAngle, MaxVerticalAngle);
            Quaternion rotation = Quaternion.LookRotation(planarDirection, Vector3.up) * Quaternion.Euler(targetVerticalAngle, 0f, 0f);

            // Positive zoom input lengthens the arm: 0.2 at speed 5 adds one unit.
            targetDistance = Mathf.Clamp(targetDistance + zoomInput * DistanceMovementSpeed, MinDistance, MaxDistance + characterSize);
            currentDistance = Mathf.Lerp(currentDistance, targetDistance, 1f - Mathf.Exp(-DistanceMovementSharpness * deltaTime));
            // Snaps the last thousandth so first person is reached exactly.
            if (Mathf.Abs(currentDistance - targetDistance) < 0.001f)
            {
                currentDistance = targetDistance;
            }

            currentFollowPosition = Vector3.Lerp(currentFollowPosition, followTransform.position, 1f - Mathf.Exp(-FollowingSharpness * deltaTime));

            Vector3 forward = rotation * Vector3.forward;
            float distance = currentDistance;
            RaycastHit hit;
            // The cast is skipped at distance 0, so first person casts nothing. The ray reaches
            // past the arm by ObstructionCheckRadius, and the camera stops that far short of the
            // hit: an arm of 6 with a hit at 3 and radius 0.2 gives 2.8.
            if (distance > 0f && CastIgnoring(currentFollowPosition, -forward, distance + ObstructionCheckRadius, out hit))
            {
                distance = Mathf.Max(0f, hit.distance - ObstructionCheckRadius);
            }
            transform.rotation = rotation;
            transform.position = currentFollowPosition - forward * distance;

            // The ratio uses the eased distance, not the shortened arm, so an obstruction does not
            // change the aim: distance 1 with CombatDistance 2 gives 0.5. With CombatDistance 0 or
            // less, the ratio is 1 only at first person.
            float ratio = CombatDistance > 0f ? Mathf.Clamp01(1f - currentDistance / CombatDistance) : (currentDistance <= 0f ? 1f : 0f);
            // character is only set by SetFollowTransform, so that call must come before any
            // update.
            character.CombatCameraUpdate(currentFollowPosition, forward, ratio);
        }

        // Turns the orbit with the vehicle hull, so the view keeps its heading relative to it.
        public void VehicleTurn(Quaternion delta)
        {
            // A turn that leaves the heading vertical keeps the old heading.
            Vector3 turned = Vector3.ProjectOnPlane(delta * planarDirection, Vector3.up);
            if (turned.sqrMagnitude > 0f)
            {
                planarDirection = turned.normalized;
            }
        }

        public void StopPossession()
        {
            followTransform = null;
            character = null;
            if (Camera)
            {
                Camera.enabled = false;
            }
        }

        // The nearest hit that is not an ignored collider: ignored ones are switched off while
        // casting, then switched back on.
        private bool CastIgnoring(Vector3 origin, Vector3 direction, float distance, out RaycastHit hit)
        {
            bool found = false;
            hit = new RaycastHit();
            // After MaxIgnoredHits ignored colliders in a row, the search gives up and reports no
            // hit.
            for (int i = 0; i < MaxIgnoredHits; i++)
            {
                if (!Physics.Raycast(origin, direction, out hit, distance, ObstructionLayers, QueryTriggerInteraction.Ignore))
                {
                    break;
                }
                if (!IgnoredColliders.Contains(hit.collider))
                {
                    found = true;
                    break;
                }
                hit.collider.enabled = false;
                castDisabled.Add(hit.collider);
            }
            // This runs whether or not a hit was found, so no ignored collider is left switched
            // off.
            for (int i = 0; i < castDisabled.Count; i++)
            {
                castDisabled[i].enabled = true;
            }
            castDisabled.Clear();
            return found;
        }
    }
}
