/*
 * Drives a character's torso animation on a Unity Animator and adds per-clip bone rotation offsets
 * on top of the pose the Animator produces. Initialize must run first. It stores the clip lists
 * and speed multipliers, builds one offset set per entry of characterMesh.Animations, and starts
 * an idle clip. Each Animate call picks a clip index for the requested state, sets animator.speed,
 * and then either replays the clip in phase or crossfades to it. It passes the new index to
 * CrossfadeOffsets, so the old clip's offsets ramp out while the new ones ramp in, and
 * ExternalLateUpdate advances those ramps and writes the offsets onto the bones.
 */
using System.Collections.Generic;
using UnityEngine;
using static CharacterSetup3;

public class CharacterAnimator : MonoBehaviour {

    Animator animator;

    CharacterMesh characterMesh;
    Army.AnimationList animationList;

    /// <summary>
    /// torsoState is the state from the last Animate call that actually chose a clip. Animate
    /// compares against it to decide whether to keep the running clip, replay in phase or
    /// crossfade. Once it is Death, both Animate overloads change nothing and return -1.
    /// </summary>
    AnimationState torsoState, legState;

    AnimationState nextTorsoState, nextLegState;

    float speedTolerance = .01f;

    float torsoPlaySpeed = 1.0f, legPlaySpeed = 1.0f;

    /// <summary>
    /// One entry per characterMesh.Animations index, filled by SetupOffsets. The clip index in
    /// torsoAnimationInt selects which set a new BoneOffsetHandler receives.
    /// </summary>
    BoneOffsets[] boneOffsets;
    /// <summary>
    /// Handlers that are ramping offsets in, holding them, or ramping them out. Several can be live
    /// at once during a crossfade, and each one is removed after its fade-out reaches zero.
    /// </summary>
    List<BoneOffsetHandler> activeOffsets;

    bool hasHead;
    bool ragdoll = false;
    /// <summary>
    /// True when the combat idle index equals the first plain idle index. In that case Idle and
    /// IdleCombat count as the same running state, so switching between them does not restart the
    /// clip.
    /// </summary>
    bool sameIdle;
    bool needLegs;
    bool inCombat;

    /// <summary>
    /// One-frame flag raised by SetArms and cleared after the next ExternalLateUpdate. It selects
    /// the full-set mode of BoneOffsetHandler.Update.
    /// </summary>
    bool setArms = false;

    struct BoneOffsets {
       public OffSets[] offsets;
    }

    bool crossfading = false;
    float walkSpeed, jogSpeed, runSpeed;
    float idleSpeedMult, walkSpeedMult, jogSpeedMult, runSpeedMult, strafeSpeedMult;

    string previousAnimation = "", torsoAnimation;
    /// <summary>
    /// Indices into characterMesh.Animations for the current and previous torso clip.
    /// CrossfadeOffsets uses previousAnimationInt to find the handlers to fade out.
    /// </summary>
    int torsoAnimationInt = -1, previousAnimationInt = -1;
    float fadeTimer, crossfadeTime;

    int fullBodyLayer, torsoLayer, legLayer;

    /// <summary>
    /// Source of the random pick among clip variants in GetAnimation(int[]).
    /// </summary>
    System.Random rnd;

    //BONE OFFSET HANDLER
    private class BoneOffsetHandler
    {
        /// <summary>
        /// One handler applies one clip's offsets. It ramps linearly from zero to full over
        /// duration while active, then holds full. After FadeOut it ramps back down from wherever
        /// timer stood, so an interrupted fade-in reverses smoothly instead of jumping.
        /// </summary>
        OffSets[] offsets;
        /// <summary>
        /// The offset each limb received on the previous Update. The non-full-set path subtracts
        /// it, so only the change since last frame is added.
        /// </summary>
        Vector3[] prevOffsets;

        int animID;

        /// <summary>
        /// Runs from 0 up to duration while active and back down to 0 after FadeOut. timer /
        /// duration is the fraction of OffsetRotation applied.
        /// </summary>
        float timer = 0;
        float duration;

        bool active = true;

        /// <summary>
        /// Copies each Limb/OffsetRotation pair into fresh OffSets entries, so the handler does not
        /// share entries with the boneOffsets array. The Limb transforms themselves are shared.
        /// </summary>
        public BoneOffsetHandler(OffSets[] offsets, int animID, float duration)
        {
            this.animID = animID;
            this.duration = duration;

            this.offsets = new OffSets[offsets.Length];
            prevOffsets = new Vector3[offsets.Length];

            for (int i = 0; i < offsets.Length; i++)
            {
                this.offsets[i] = new OffSets() { Limb = offsets[i].Limb, OffsetRotation = offsets[i].OffsetRotation };
            }
        }

        /// <summary>
        /// Returns true once a faded-out handler reaches zero and should be dropped from
        /// activeOffsets. With fullSet, the whole current offset is added to the limb's rotation.
        /// Without it, the limb still carries last frame's offset, so only the current offset minus
        /// prevOffsets is added, leaving the total equal to the current offset.
        /// </summary>
        public bool Update(float deltaTime, bool fullSet)
        {
            if (active)
            {
                // The ramp is finished, so the full offset keeps being reapplied. A duration of
                // zero lands here straight away, which also keeps the division below from running
                // with a zero divisor.
                if (timer >= duration)
                {
                    for (int i = 0; i < offsets.Length; i++)
                    {
                        if (fullSet)
                        {
                            offsets[i].Limb.eulerAngles = offsets[i].Limb.eulerAngles + offsets[i].OffsetRotation;
                            prevOffsets[i] = offsets[i].OffsetRotation;
                        }
                        else
                        {
                            offsets[i].Limb.eulerAngles = offsets[i].Limb.eulerAngles + offsets[i].OffsetRotation - prevOffsets[i];
                            prevOffsets[i] = offsets[i].OffsetRotation;
                        }
                    }
                }
                else
                {
                    // Clamped so percent never exceeds 1. Example: duration 0.2, deltaTime 0.05
                    // and OffsetRotation (0, 40, 0) give timer 0.05, percent 0.25 and an applied
                    // offset of (0, 10, 0) on the first frame.
                    timer = Mathf.Min(timer + deltaTime, duration);

                    float percent = timer / duration;

                    for (int i = 0; i < offsets.Length; i++)
                    {
                        if (fullSet)
                        {
                            // In full-set mode the ramp value is stored first and then added whole
                            // to the limb's rotation.
                            prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, percent);
                            offsets[i].Limb.eulerAngles = offsets[i].Limb.eulerAngles + prevOffsets[i];
                        }
                        else
                        {
                            offsets[i].Limb.eulerAngles = offsets[i].Limb.eulerAngles + Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, percent) - prevOffsets[i];
                            prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, percent);
                        }
                    }
                }
            }
            else
            {
                // Fading out counts down from the current timer, which is below duration if
                // FadeOut arrived mid-ramp.
                timer = timer - deltaTime;

                if (timer <= 0)
                {
                    // Without a full set the limb still holds prevOffsets, so that offset is taken
                    // off here. With a full set there is nothing to undo.
                    if(!fullSet)
                    {
                        for (int i = 0; i < offsets.Length; i++)
                        {
                            offsets[i].Limb.eulerAngles = offsets[i].Limb.eulerAngles - prevOffsets[i];
                        }
                    }

                    return true;
                }

                // The fraction falls toward 0 as timer drops. For example, duration 0.2 and timer
                // 0.1 apply half of OffsetRotation.
                float percent = timer / duration;

                for (int i = 0; i < offsets.Length; i++)
                {
                    if(fullSet)
                    {
                        prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, percent);
                        offsets[i].Limb.eulerAngles = offsets[i].Limb.eulerAngles + prevOffsets[i];
                    }
                    else
                    {
                        offsets[i].Limb.eulerAngles = offsets[i].Limb.eulerAngles + Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, percent) - prevOffsets[i];
                        prevOffsets[i] = Vector3.Lerp(Vector3.zero, offsets[i].OffsetRotation, percent);
                    }                    
                }
            }

            return false;
        }

        /// <summary>
        /// Only a handler whose clip index matches starts fading. Handlers for other indices,
        /// including those already fading, are left alone.
        /// </summary>
        public void FadeOut(int id)
        {
            if (animID == id)
                active = false;
        }
    }
    

    /// <summary>
    /// Must be called before Animate or ExternalLateUpdate, because it assigns the animator, mesh,
    /// clip list and random source they use. A strafe index of 0 counts as no clip: canStrafe is
    /// false unless both side strafes are non-zero, and canBackstep is false when strafeBack is 0.
    /// </summary>
    public void Initialize(Animator anim, Transform headBone, CharacterMesh charMesh, Army.AnimationList animList,
        float walkSpeed, float jogSpeed, float runSpeed, float crossfadeTime,
        out bool canStrafe, out bool canBackstep)
    {
        canStrafe = true;
        canBackstep = true;

        animator = anim;
        characterMesh = charMesh;
        this.animationList = animList;
        this.walkSpeed = walkSpeed;
        this.jogSpeed = jogSpeed;
        this.runSpeed = runSpeed;
        this.crossfadeTime = crossfadeTime;

        idleSpeedMult = animList.IdleSpeedMult;
        walkSpeedMult = animList.WalkSpeedMult;
        jogSpeedMult = animList.JogSpeedMult;
        runSpeedMult = animList.RunSpeedMult;
        strafeSpeedMult = animList.StrafeSpeedMult;

        sameIdle = animationList.IdleCombat == animationList.Idle[0];

        rnd = new System.Random();

        activeOffsets = new List<BoneOffsetHandler>();

        SetupOffsets(headBone);

        if (animationList.strafeLeft == 0 || animList.strafeRight == 0)
        {
            canStrafe = false;
        }

        if (animList.strafeBack == 0)
        {
            canBackstep = false;
        }

        // The first clip starts with Animator.Play, without a crossfade or offset handler. Its
        // offsets only begin once an Animate call chooses a new clip.
        if (inCombat)
        {
            torsoAnimation = GetAnimation(animationList.IdleCombat, out torsoAnimationInt);

            animator.Play(torsoAnimation);
            nextTorsoState = AnimationState.IdleCombat;
            nextLegState = AnimationState.IdleCombat;
        }
        else
        {
            torsoAnimation = GetAnimation(animationList.Idle, out torsoAnimationInt);

            animator.Play(torsoAnimation);
            nextTorsoState = AnimationState.Idle;
            nextLegState = AnimationState.Idle;
        }
    }

    /// <summary>
    /// Builds boneOffsets so that index i mirrors characterMesh.Animations[i]. When a head bone
    /// exists and the clip has a non-zero HeadLookOffset, slot 0 is the head and the clip's other
    /// offsets follow from slot 1; otherwise only the other offsets are stored. Each other offset's
    /// Limb is matched by name against this object's hierarchy, taking the first match, so the
    /// stored transform belongs to this character.
    /// </summary>
    void SetupOffsets(Transform head)
    {
        if (head != null)
            hasHead = true;

        Transform child = null;

        boneOffsets = new BoneOffsets[characterMesh.Animations.Length];

        for(int i = 0; i < boneOffsets.Length; i++)
        {
            if(hasHead && characterMesh.Animations[i].HeadLookOffset != Vector3.zero)
            {
                boneOffsets[i].offsets = new OffSets[1 + characterMesh.Animations[i].OtherOffsets.Length];

                boneOffsets[i].offsets[0] = new OffSets() { Limb = head, OffsetRotation = characterMesh.Animations[i].HeadLookOffset };

                for(int j = 0; j < characterMesh.Animations[i].OtherOffsets.Length; j++)
                {
                    Transform[] children = transform.GetComponentsInChildren<Transform>();

                    foreach (Transform c in children)
                    {
                        if (c.name == characterMesh.Animations[i].OtherOffsets[j].Limb.name)
                        {
                            child = c;
                            break;
                        }
                    }

                    boneOffsets[i].offsets[j + 1] = new OffSets() { Limb = child, OffsetRotation = characterMesh.Animations[i].OtherOffsets[j].OffsetRotation };
                }
            }
            else
            {
                boneOffsets[i].offsets = new OffSets[characterMesh.Animations[i].OtherOffsets.Length];

                for (int j = 0; j < characterMesh.Animations[i].OtherOffsets.Length; j++)
                {
                    Transform[] children = transform.GetComponentsInChildren<Transform>();

                    foreach (Transform c in children)
                    {
                        if (c.name == characterMesh.Animations[i].OtherOffsets[j].Limb.name)
                        {
                            child = c;
                            break;
                        }
                    }

                    boneOffsets[i].offsets[j] = new OffSets() { Limb = child, OffsetRotation = characterMesh.Animations[i].OtherOffsets[j].OffsetRotation };
                }
            }
        }
    }

    //UPDATES
    public void SetArms()
    {
        // Requests full-set mode for the next ExternalLateUpdate only.
        setArms = true;
    }

    /// <summary>
    /// Advances every offset handler by deltaTime and adds their rotations to the bones' current
    /// rotations. The offsets therefore only show if this runs after the Animator has posed the
    /// skeleton for the frame.
    /// </summary>
    public void ExternalLateUpdate(float deltaTime)
    {
        ManageOffsets(deltaTime, setArms);
        setArms = false;
    }
    
    void ManageOffsets(float deltaTime, bool fullSet)
    {
        // Walks backwards so RemoveAt does not shift handlers that have not been visited yet.
        for (int i = activeOffsets.Count - 1; i > -1; i--)
        {
            if (activeOffsets[i].Update(deltaTime, fullSet))
                activeOffsets.RemoveAt(i);
        }
    }

    /// <summary>
    /// Must run after torsoAnimationInt and previousAnimationInt are updated. The new handler ramps
    /// over crossfadeTime from Initialize, not over the fadeTime given to Animate.
    /// </summary>
    void CrossfadeOffsets()
    {
        for (int i = 0; i < activeOffsets.Count; i++)
        {
            activeOffsets[i].FadeOut(previousAnimationInt);
        }

        activeOffsets.Add(new BoneOffsetHandler(boneOffsets[torsoAnimationInt].offsets, torsoAnimationInt, crossfadeTime));
    }

    //ANIMATE
    public float Animate(AnimationState state, float playSpeed, float fadeTime)
    {
        // Picks a clip for the state and sets animator.speed to playSpeed times the state's
        // multiplier times the clip's length per keyframe times a per-state constant. Returns the
        // chosen clip's length, or -1 when no new clip was chosen. Example: a 1.2 s walk clip with
        // 30 keyframes, playSpeed 1 and walkSpeedMult 1 gives 1.2 / 30 * 9 = 0.36.
        bool hasAnim = false;
        string curAnim = "";

        int num = -1;

        // After Death no other state can replace it, so every later call falls through and returns
        // -1.
        if (torsoState != AnimationState.Death)
        {
            switch (state)
            {
                case AnimationState.Idle:

                    if (sameIdle)
                    {
                        // Keeps the running clip unless it is within one frame of its end. For
                        // example, a 2 s clip with deltaTime 0.02 gives a limit of 1 - 0.01 =
                        // 0.99. With sameIdle, either idle state counts as already playing.
                        if ((torsoState == AnimationState.Idle || torsoState == AnimationState.IdleCombat) && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                            break;
                    }
                    else
                    {
                        if (torsoState == AnimationState.Idle && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                            break;
                    }
                    

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Idle, out num);

                    animator.speed = playSpeed * idleSpeedMult * ((characterMesh.Animations[num].Clip.length / characterMesh.Animations[num].KeyFrames) * 10);

                    break;

                case AnimationState.IdleCombat:

                    if (sameIdle)
                    {
                        if ((torsoState == AnimationState.Idle || torsoState == AnimationState.IdleCombat) && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                            break;
                    }
                    else
                    {
                        if (torsoState == AnimationState.IdleCombat && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                            break;
                    }
                    

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.IdleCombat, out num);

                    animator.speed = playSpeed * idleSpeedMult * ((characterMesh.Animations[num].Clip.length / characterMesh.Animations[num].KeyFrames) * 10);

                    break;

                case AnimationState.Walk:

                    if (torsoState == AnimationState.Walk)
                    {
                        // Same state and mid-cycle: only the speed is refreshed from the current
                        // clip, so a playSpeed change applies without restarting it.
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            animator.speed = playSpeed * walkSpeedMult * ((characterMesh.Animations[torsoAnimationInt].Clip.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 9);
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Walk, out num);

                    animator.speed = playSpeed * walkSpeedMult * ((characterMesh.Animations[num].Clip.length / characterMesh.Animations[num].KeyFrames) * 9);

                    break;

                case AnimationState.Jog:

                    if (torsoState == AnimationState.Jog)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            animator.speed = playSpeed * jogSpeedMult * ((characterMesh.Animations[torsoAnimationInt].Clip.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 6.5f * 1.1f);
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Jog, out num);

                    animator.speed = playSpeed * jogSpeedMult * ((characterMesh.Animations[num].Clip.length / characterMesh.Animations[num].KeyFrames) * 6.5f * 1.1f);
                    break;

                case AnimationState.Run:

                    if (torsoState == AnimationState.Run)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            animator.speed = playSpeed * runSpeedMult * ((characterMesh.Animations[torsoAnimationInt].Clip.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 5);
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Run, out num);

                    animator.speed = playSpeed * runSpeedMult * ((characterMesh.Animations[num].Clip.length / characterMesh.Animations[num].KeyFrames) * 5);

                    break;

                case AnimationState.StrafeLeft:

                    if (torsoState == AnimationState.StrafeLeft)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            animator.speed = playSpeed * strafeSpeedMult * ((characterMesh.Animations[torsoAnimationInt].Clip.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 20);
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.strafeLeft, out num);

                    animator.speed = playSpeed * strafeSpeedMult * ((characterMesh.Animations[num].Clip.length / characterMesh.Animations[num].KeyFrames) * 20);

                    break;

                case AnimationState.StrafeRight:

                    if (torsoState == AnimationState.StrafeRight)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            animator.speed = playSpeed * strafeSpeedMult * ((characterMesh.Animations[torsoAnimationInt].Clip.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 20);
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.strafeRight, out num);

                    animator.speed = playSpeed * strafeSpeedMult * ((characterMesh.Animations[num].Clip.length / characterMesh.Animations[num].KeyFrames) * 20);

                    break;

                case AnimationState.StrafeBack:

                    if (torsoState == AnimationState.StrafeBack)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            animator.speed = playSpeed * strafeSpeedMult * ((characterMesh.Animations[torsoAnimationInt].Clip.length / characterMesh.Animations[torsoAnimationInt].KeyFrames) * 20);
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.strafeBack, out num);

                    animator.speed = playSpeed * strafeSpeedMult * ((characterMesh.Animations[num].Clip.length / characterMesh.Animations[num].KeyFrames) * 20);

                    break;

                case AnimationState.Attack:

                    // Attacks and charge attacks always restart with a freshly chosen clip, even
                    // while one is still playing.
                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Attacks, out num);

                    animator.speed = playSpeed;

                    break;

                case AnimationState.ChargeAttack:

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.ChargeAttacks, out num);

                    animator.speed = playSpeed;
                    break;

                case AnimationState.Block:

                    // Block sets the speed before the continuity check, so the speed changes even
                    // when the running block clip is kept.
                    animator.speed = playSpeed;

                    if (torsoState == AnimationState.Block && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        break;

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Block, out num);

                    break;

                // Death picks a random clip, and the guard above then blocks every later state.
                case AnimationState.Death:

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Deaths, out num);

                    animator.speed = playSpeed;
                    break;
            }
        }

        // A new clip was chosen. The offset bookkeeping runs here, while torsoState still holds
        // the old state for the replay-or-crossfade choice below.
        if (hasAnim)
        {
            previousAnimation = torsoAnimation;
            previousAnimationInt = torsoAnimationInt;

            torsoAnimation = curAnim;
            torsoAnimationInt = num;
            CrossfadeOffsets();

            // Same state: the new variant starts at the phase one frame ahead, keeping only the
            // fractional part. For example, 0.995 + 0.01 = 1.005 plays from 0.005.
            if (torsoState == state)
            {
                float normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime + (Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length);

                animator.Play(curAnim, 0, normalizedTime - (int)normalizedTime);
            }
            else
            {
                crossfading = true;

                fadeTimer = 0;
                // The blend length in seconds is fadeTime scaled by the speed just set. For
                // example, fadeTime 0.2 at speed 0.36 gives 0.072.
                animator.CrossFadeInFixedTime(curAnim, fadeTime * animator.speed);
            }


            torsoState = state;
            legState = state;

            // This is the clip's own length. When animator.speed is not 1, the real playing time
            // differs.
            return characterMesh.Animations[torsoAnimationInt].Clip.length; 
        }

        return -1;
    }

    public float Animate(float playDuration, AnimationState state, float fadeTime)
    {
        // Uses the same clip selection as the other overload, but sets the speed afterwards so the
        // chosen clip lasts playDuration seconds. In the keep-running cases animator.speed is left
        // unchanged. Returns playDuration, or -1 when nothing changed.
        bool hasAnim = false;
        string curAnim = "";

        int num = -1;

        if (torsoState != AnimationState.Death)
        {
            switch (state)
            {
                case AnimationState.Idle:

                    if (sameIdle)
                    {
                        if ((torsoState == AnimationState.Idle || torsoState == AnimationState.IdleCombat) && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                            break;
                    }
                    else
                    {
                        if (torsoState == AnimationState.Idle && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                            break;
                    }


                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Idle, out num);

                    break;

                case AnimationState.IdleCombat:

                    if (sameIdle)
                    {
                        if ((torsoState == AnimationState.Idle || torsoState == AnimationState.IdleCombat) && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                            break;
                    }
                    else
                    {
                        if (torsoState == AnimationState.IdleCombat && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                            break;
                    }


                    hasAnim = true;
                    curAnim = GetAnimation(animationList.IdleCombat, out num);

                    break;

                case AnimationState.Walk:

                    if (torsoState == AnimationState.Walk)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Walk, out num);

                    break;

                case AnimationState.Jog:

                    if (torsoState == AnimationState.Jog)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Jog, out num);

                    break;

                case AnimationState.Run:

                    if (torsoState == AnimationState.Run)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Run, out num);

                    break;

                case AnimationState.StrafeLeft:

                    if (torsoState == AnimationState.StrafeLeft)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.strafeLeft, out num);

                    break;

                case AnimationState.StrafeRight:

                    if (torsoState == AnimationState.StrafeRight)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.strafeRight, out num);

                    break;

                case AnimationState.StrafeBack:

                    if (torsoState == AnimationState.StrafeBack)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        {
                            break;
                        }
                    }

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.strafeBack, out num);

                    break;

                case AnimationState.Attack:

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Attacks, out num);

                    break;

                case AnimationState.ChargeAttack:

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.ChargeAttacks, out num);
                    break;

                case AnimationState.Block:

                    if (torsoState == AnimationState.Block && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 - Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length)
                        break;

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Block, out num);

                    break;

                case AnimationState.Death:

                    hasAnim = true;
                    curAnim = GetAnimation(animationList.Deaths, out num);
                    
                    break;
            }
        }

        if (hasAnim)
        {
            previousAnimation = torsoAnimation;
            previousAnimationInt = torsoAnimationInt;

            torsoAnimation = curAnim;
            torsoAnimationInt = num;
            CrossfadeOffsets();

            // Example: a 1.5 s clip with playDuration 0.75 plays at speed 2, and the crossfade
            // below then lasts fadeTime * 2.
            animator.speed = characterMesh.Animations[torsoAnimationInt].Clip.length / playDuration;

            if (torsoState == state)
            {
                float normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime + (Time.deltaTime / animator.GetCurrentAnimatorStateInfo(0).length);

                animator.Play(curAnim, 0, normalizedTime - (int)normalizedTime);
            }
            else
            {
                crossfading = true;

                fadeTimer = 0;
                animator.CrossFadeInFixedTime(curAnim, fadeTime * animator.speed);
            }


            torsoState = state;
            legState = state;

            return playDuration;
        }

        return -1;
    }
    
    /// <summary>
    /// Fixed-index variant: num is exactly the given index.
    /// </summary>
    string GetAnimation(int i, out int num)
    {
        num = i;
        return characterMesh.Animations[i].Clip.name;
    }

    string GetAnimation(int[] i, out int num)
    {
        // Uniform pick from the listed indices. The array must be non-empty, because an empty
        // array is still indexed at 0 and throws.
        num = i[rnd.Next(i.Length)];

        return characterMesh.Animations[num].Clip.name;
    }
}
