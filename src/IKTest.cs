using UnityEngine;

/// <summary>
/// Adjusts bones after animation so the body follows the aim in first person. Initialize must run
/// before ExternalLateUpdate, which expects headTarget and the animator to be set.
/// </summary>
public class IKTest : MonoBehaviour
{
    private KinematicCharacterController.Examples.ExampleCharacterCamera camera;

    protected Animator animator;
    public bool ikActive;

    //Head
    Vector3 originalHeadScale = Vector3.one;
    //Vertical distance between head and camera pivot point
    float headClearance = 0.1f;
    //Forward distance between head and camera pivot point, towards direction facing
    float headOffset = 0.04f;

    //Forward distance between arm and camera pivot point, towards direction facing
    float armForwardOffset = 0.12f;

    //Forward offset for leg movement
    float legForwardOffset = 0.2f;

    //Downward offset for leg movement
    float legDownOffset = 0.2f;

    //Maximum angle for coordinated hip rotation (in degrees)
    float maxHipAngle = 90;

    //Minimum angle for coordinated hip rotation (in degrees)
    float minHipAngle = 35;

    /// <summary>
    /// Seconds taken to blend the hip and leg adjustment out when sprinting starts and back in when
    /// it stops.
    /// </summary>
    float sprintDuration = 0.3f;

    //The transform of the actual character head
    Transform headTransform;

    //Transform of the point that FP camera will follow
    Transform headTarget;

    //The neck bone of the character. May be the head bone if the neck isn't defined
    Transform neckBone;

    Transform rightArmBone;

    Transform leftArmBone;

    //The hip bone of the character if it exists. Used for ik animations
    Transform hipBone;

    Transform leftLegBone;

    Transform rightLegBone;

    Renderer[] allRenders;

    //Direction the player is facing
    private Vector3 camForward;

    private Vector3 characterForward;

    //Position of the head target when camera is in third person
    Vector3 defaultHeadPosition;

    //Position of the head target when camera is in first person
    Vector3 fpHeadPosition;

    Vector3 leftArmOffset;

    Vector3 rightArmOffset;

    //Amount we are in first person. 0 is 3rd person, 1 is fully first person
    private float fpCamRatio = 0;

    /// <summary>
    /// Extra height added to the first person head target, and taken back off when the capsule is
    /// moved to line the head up with it.
    /// </summary>
    private float fpCamHeightBoost;

    //Handles smooth animation on hips during sprinting
    //Goes from sprintDuration to 0 when sprinting. Then goes from 0 to sprintDuration when not sprinting
    float sprintTimer;

    /// <summary>
    /// Is character using a ranged weapon
    /// </summary>
    bool ranged;

    /// <summary>
    /// True if currently in vehicle, influences camera placement
    /// </summary>
    bool vehicle;

    /// <summary>
    /// True if we died
    /// </summary>
    bool dead;

    // has references?
    private bool hasHead;

    /// <summary>
    /// Never assigned here, so it stays false and non-humanoid rigs use the head itself as the
    /// neck.
    /// </summary>
    private bool fpShrinkNeck;
    private bool setArms;
    private bool hasArms;
    private bool hasHip;
    private bool hasLegs;
    private bool hasNeck;
    private bool scaleHead;

    /// <summary>
    /// Whether player is currently sprinting
    /// </summary>
    private bool sprinting;




    // initialize stuff
    public void Initialize(Transform headTarget, Transform head, CharacterSetup3.FpsStuff camStuff, KinematicCharacterController.Examples.ExampleCharacterCamera camera, bool vehicle, bool ranged)
    {
        this.camera = camera;
        this.vehicle = vehicle;
        this.ranged = ranged;
        dead = false;
        ikActive = true;
        animator = GetComponent<Animator>();
        this.headTarget = headTarget;
        headTransform = head;
        // The head is only scaled when the avatar settings don't ask to keep it visible in first
        // person.
        scaleHead = !camStuff.FpsNoHeadCull;
        fpCamHeightBoost = camStuff.FpsCamHeightBoost;

        if (ranged)
        {
            // Ranged units get larger leg correction and use the wider maxHipAngle limit for
            // downward aim as well as upward.
            legForwardOffset *= 1.5f;
            legDownOffset *= 1.75f;
            minHipAngle = maxHipAngle;
        }

        //Determine positions of head target camera should track in 3p and fp
        if (headTransform == null)
        {
            hasHead = false;
            // With no head bone, the head target's own height plus the boosts sets the camera
            // height in both views.
            defaultHeadPosition = new Vector3(headTarget.localPosition.x, headTarget.localPosition.y + camStuff.ThirdPersonCamHeightBoost, headTarget.localPosition.z);
            fpHeadPosition = new Vector3(0, headTarget.localPosition.y + fpCamHeightBoost, 0);
        }
        else
        {
            hasHead = true;
            // The head's height above the root decides camera height. Third person uses 90% of it,
            // so a head at 1.8 with a 0.2 boost gives 1.82.
            defaultHeadPosition = new Vector3(headTarget.localPosition.x, (headTransform.position.y - transform.position.y) * 0.9f + camStuff.ThirdPersonCamHeightBoost, headTarget.localPosition.z);
            fpHeadPosition = new Vector3(0, (headTransform.position.y - transform.position.y) + fpCamHeightBoost, 0);
        }


        //Get all bones to reference
        if (animator.isHuman)
        {
            // These lookups return null for bones the rig doesn't map, which the has* flags below
            // guard against.
            neckBone = animator.GetBoneTransform(HumanBodyBones.Neck);
            hipBone = animator.GetBoneTransform(HumanBodyBones.Spine);
            leftLegBone = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            rightLegBone = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            rightArmBone = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
            leftArmBone = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);

            //handle localPositions

            leftArmOffset = leftArmBone.localPosition;
            // Kept from the bind pose, though the update code never reads it.
            rightArmOffset = rightArmBone.localPosition;
        }
        else if (hasHead)
        {
            if (fpShrinkNeck)
            {
                neckBone = headTransform.parent;
            }

            else
            {
                neckBone = headTransform;
            }
        }

        //Only can shrink head if we have a neck defined
        if (scaleHead && neckBone != null)
        {
            hasNeck = true;
            originalHeadScale = neckBone.localScale;
        }
        if (hipBone != null)
        {
            hasHip = true;
        }
        if (leftLegBone != null && rightLegBone != null)
        {
            hasLegs = true;
        }
        if (leftArmBone != null && rightArmBone != null)
        {
            hasArms = true;
        }
    }

    /// <summary>
    /// Make capsule follow the camera or lock it onto head and make hands follow the direction player aims
    /// </summary>
    /// <param name="sprint">True if player is sprinting</param>
    public void SetArms(bool sprint)
    {
        // Only lasts one frame. ExternalLateUpdate clears it, so SetArms must be called every
        // frame before it for hips and arms to follow the aim.
        setArms = true;
        sprinting = sprint;
    }

    /// <summary>
    /// Shrink head if applicable, rotate hips to aim weapon, make legs follow movement direction and make hands and capsule follow camera direction
    /// </summary>
    public void ExternalLateUpdate()
    {
        if (animator)
        {
            if (dead)
            {
                //Keep capsule, head and neck where they are when we died
                transform.localPosition = Vector3.zero;
                // Snaps the capsule and camera target back to third person and restores the head
                // size, so a shrunken head isn't left on the body.
                headTarget.localPosition = defaultHeadPosition;

                if (scaleHead && hasNeck)
                {
                    neckBone.transform.localScale = originalHeadScale;
                }
            }

            //Ik not active (vehicle), so vehicle code handles placement of objects
            else if (ikActive)
            {

                //Only run if we should do something first person
                if (fpCamRatio > 0)
                {
                    if (headTarget != null)
                    {
                        //Timer is used to smoothly transition between sprint and nonsprint animations
                        //Makes timer go down to 0 if sprinting and up to max duration if not
                        if (sprinting)
                        {
                            // Clamped to 0..sprintDuration, so the SprintPerc below stays between
                            // 0 and 1.
                            sprintTimer = Mathf.Max(sprintTimer - Time.deltaTime, 0);
                        }
                        else
                        {
                            sprintTimer = Mathf.Min(sprintTimer + Time.deltaTime, sprintDuration);
                        }

                        //Sprintperc is between 0 and 1: goes from 1 when not sprinting to 0 when sprinting
                        //Used to blend between the different animations for sprinting and not sprinting
                        float SprintPerc = sprintTimer / sprintDuration;


                        if (scaleHead && hasNeck)
                        {
                            // Resets the scale each frame before deciding whether to shrink again
                            // below.
                            neckBone.localScale = originalHeadScale;
                        }

                        // An exact equality, so hips and legs only get the full correction once
                        // the blend has fully reached first person.
                        if (fpCamRatio == 1)
                        {
                            headTarget.localPosition = fpHeadPosition;

                            //Rotate hips to aim weapon and put legs back to where they would be without IK
                            if (setArms && hasHip && SprintPerc > 0)
                            {

                                //Get the angle and axis of rotation between aiming direction and body direction

                                Quaternion fromToRotation = Quaternion.FromToRotation(Vector3.ProjectOnPlane(camForward, Vector3.up).normalized, camForward);
                                float RotationAngle;
                                Vector3 RotationAxis;
                                // The angle is the pitch between the aim and its flat projection,
                                // so it is always between 0 and 180 degrees.
                                fromToRotation.ToAngleAxis(out RotationAngle, out RotationAxis);

                                //Clamp aim rotation to between minhipangle and maxhipangle degrees
                                if (Vector3.Dot(camForward, Vector3.up) > 0)
                                {
                                    // Looking up allows up to maxHipAngle of hip pitch. Looking
                                    // down is limited to minHipAngle, or to maxHipAngle for ranged
                                    // units.
                                    RotationAngle = Mathf.Clamp(RotationAngle, -maxHipAngle, maxHipAngle);
                                }

                                else
                                {
                                    RotationAngle = Mathf.Clamp(RotationAngle, -minHipAngle, minHipAngle);
                                }


                                //Rotate hips to aim weapon and keep body facing forwards, scaled by how far out of sprinting we are
                                fromToRotation = Quaternion.AngleAxis(RotationAngle * SprintPerc, RotationAxis);
                                // Applied in world space after the animation pose, so the added
                                // pitch carries up into the chest and arms.
                                hipBone.rotation = fromToRotation * hipBone.rotation;


                                //Adjust leg positions to make them still face forwards
                                if (hasLegs)
                                {
                                    // Only looking down moves the legs, because the dot product is
                                    // zero or negative when aiming level or up. It pushes them
                                    // back against the tilted hips.
                                    leftLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * SprintPerc;
                                    rightLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * SprintPerc;
                                }


                            }

                            // In a vehicle the capsule isn't moved. The camera is placed on the
                            // head instead.
                            if (vehicle)
                            {
                                if (hasHead)
                                {
                                    camera.transform.position = headTransform.position;
                                }

                                //Handled in car code
                            }

                            else
                            {
                                if (hasHead)
                                {
                                    // Moves the whole capsule so the animated head sits at the
                                    // camera target, slightly back along the aim and without the
                                    // height boost. Otherwise the camera would see the inside of
                                    // the head.
                                    transform.position += (headTarget.position - headTransform.position - camForward * headOffset - Vector3.up * fpCamHeightBoost);
                                }
                            }

                            if (scaleHead && hasNeck)
                            {
                                //Shrink head to stop it clipping or being in the way
                                neckBone.transform.localScale = 0.001f * originalHeadScale;
                            }

                            if (hasArms && setArms)
                            {
                                // The arms are pushed forward along the aim so the weapon stays in
                                // front of the first person camera.
                                rightArmBone.transform.position += camForward * armForwardOffset;
                                leftArmBone.transform.position += camForward * armForwardOffset;
                            }
                        }

                        else
                        {

                            //Gradually blend into first person depending on how much player is aiming
                            headTarget.localPosition = Vector3.Lerp(defaultHeadPosition, fpHeadPosition, fpCamRatio);

                            if (setArms && hasHip && SprintPerc > 0)
                            {
                                //Direction character facing
                                Vector3 origDirection = Vector3.ProjectOnPlane(camForward, Vector3.up).normalized;
                                //Gradually interpolate camForward to between the character direction and the camera direction depending on how much we are aiming
                                Vector3 camForwardD = Vector3.Lerp(origDirection, camForward, fpCamRatio);


                                // This rotation is already scaled by the blend before the clamp,
                                // unlike the full first person branch.
                                Quaternion fromToRotation = Quaternion.FromToRotation(origDirection, camForwardD);
                                float RotationAngle;
                                Vector3 RotationAxis;
                                fromToRotation.ToAngleAxis(out RotationAngle, out RotationAxis);

                                //Clamp aim rotation to between minhipangle and maxhipangle degrees
                                if (Vector3.Dot(camForward, Vector3.up) > 0)
                                {
                                    RotationAngle = Mathf.Clamp(RotationAngle, -maxHipAngle, maxHipAngle);
                                }

                                else
                                {
                                    RotationAngle = Mathf.Clamp(RotationAngle, -minHipAngle, minHipAngle);
                                }

                                //Rotate hips to aim weapon and keep body facing forwards, scaled by how far out of sprinting we are
                                fromToRotation = Quaternion.AngleAxis(RotationAngle * SprintPerc, RotationAxis);
                                hipBone.rotation = fromToRotation * hipBone.rotation;

                                //Adjust leg positions to make them still face forwards
                                if (hasLegs)
                                {
                                    //Move legs up and forward
                                    leftLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * fpCamRatio * SprintPerc;
                                    rightLegBone.position += (characterForward * legForwardOffset + Vector3.down * legDownOffset) * Vector3.Dot(camForward, Vector3.down) * fpCamRatio * SprintPerc;
                                }
                            }

                            if (vehicle)
                            {
                                if (hasHead)
                                {
                                    // Moves the camera a fraction of the way to the head each
                                    // frame, so at a constant ratio below one it converges on the
                                    // head rather than holding a fixed blend.
                                    camera.transform.position = Vector3.Lerp(camera.transform.position, headTransform.position, fpCamRatio);
                                }

                                //Handled in car code
                            }

                            else
                            {
                                if (hasHead)
                                {
                                    //Move capsule towards direction of camera
                                    transform.position += (headTarget.position - headTransform.position - camForward * headOffset - Vector3.up * fpCamHeightBoost) * fpCamRatio +
                                        (1 - fpCamRatio) * (transform.parent.position - transform.position);
                                }
                            }

                            // The head only shrinks past the halfway point of the blend, so in
                            // mostly third person it stays visible.
                            if (fpCamRatio > 0.5f && scaleHead && hasNeck)
                            {
                                //Shrink head to stop it clipping or being in the way
                                neckBone.transform.localScale = 0.001f * originalHeadScale;
                            }

                            if (hasArms && setArms)
                            {
                                rightArmBone.transform.position += camForward * armForwardOffset * fpCamRatio;
                                leftArmBone.transform.position += camForward * armForwardOffset * fpCamRatio;
                            }
                        }
                    }
                }

                else
                {
                    //Move capsule, neck and head back to default position
                    transform.localPosition = Vector3.zero;
                    headTarget.localPosition = defaultHeadPosition;

                    if (scaleHead && hasNeck)
                    {
                        neckBone.transform.localScale = originalHeadScale;
                    }

                }
            }
        }

        // Cleared even when the animator or IK is inactive, so an arm request never carries over
        // into a later frame.
        setArms = false;
    }

    /// <summary>
    /// Update direction player is facing for rotations in ExternalLateUpdate
    /// </summary>
    /// <param name="camRatio">How much the player is in first person. 0 is third person, 1 is first person</param>
    /// <param name="camForward">Direction the player is facing</param>
    public void CameraUpdate(float camRatio, Vector3 camForward, Vector3 characterForward)
    {
        // Stored only. The values are used by the next ExternalLateUpdate, so this must be called
        // before it in the same frame.
        fpCamRatio = camRatio;
        this.camForward = camForward;
        this.characterForward = characterForward;
    }

    public void Death()
    {
        // One-way. Nothing here clears it except a later Initialize call.
        dead = true;
    }
}
