/*
 * Drives a character on a kinematic motor through four states: Default, Attack, ChargeAttack and
 * Dead. SetInputs turns player input into world-space move and look vectors. The motor's callbacks
 * then set rotation and velocity for the current state, and afterwards handle jump grace timers
 * and uncrouching. StandardUpdate runs separately each frame: it advances the attack and state
 * timers, fires the damage point of an attack, returns to Default when an action animation ends
 * and picks locomotion animations. PossessUnit must run before any of these, because it fetches
 * the combat controller, animator and IK components and loads the unit stats that set every speed,
 * duration and cooldown. LateUpdate runs the muzzle-flash burst that PlayAttackStuff starts.
 */
using KinematicCharacterController;
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    public class ExampleCharacterController : BaseCharacterController
    {
		/// <summary>
		/// Every per-state switch reads this value, and only TransitionToState assigns it.
		/// </summary>
		public CharacterState CurrentCharacterState { get; private set; }

        [Header("Stable Movement")]
        public float MaxStableMoveSpeed = 10f;
        /// <summary>
        /// Sets how fast ground velocity approaches its target: each step closes a fraction 1 -
        /// exp(-k·dt) of the gap. At 15 and dt 0.02 that is about 0.26 of the gap per step,
        /// whatever the frame rate.
        /// </summary>
        public float StableMovementSharpness = 15f;
        /// <summary>
        /// Uses the same exponential form for turning. The Default-state turning branches run only
        /// while this is above zero, so at 0 the character keeps its facing in Default.
        /// </summary>
        public float OrientationSharpness = 10f;
        /// <summary>
        /// Sets how fast vehicleUp follows the ground normal in UpdateRotation. At 4 and dt 0.02,
        /// each step moves about 0.077 of the way.
        /// </summary>
        private float vehicleOrientationSharpness = 4f;
        /// <summary>
        /// SetInputs reads this to decide whether _lookInputVector follows the camera's planar
        /// direction or the movement direction.
        /// </summary>
        public OrientationMethod OrientationMethod = OrientationMethod.TowardsCamera;

        [Header("Air Movement")]
        public float AirAccelerationSpeed = 5f;
        /// <summary>
        /// Airborne velocity is divided by (1 + Drag·dt) each step. At 0.1 and dt 0.02 that is a
        /// division by 1.002, a very light damping.
        /// </summary>
        public float Drag = 0.1f;

        [Header("Jumping")]
        public bool AllowJumpingWhenSliding = false;
        public float JumpSpeed = 10f;
        /// <summary>
        /// This is how long a jump request stays alive waiting for ground. AfterCharacterUpdate
        /// clears the request once _timeSinceJumpRequested exceeds this value, so at 0 a request
        /// lasts a single motor update.
        /// </summary>
        public float JumpPreGroundingGraceTime = 0f;
        /// <summary>
        /// This is how long after losing jumpable ground a jump is still accepted. It is compared
        /// with _timeSinceLastAbleToJump in UpdateVelocity.
        /// </summary>
        public float JumpPostGroundingGraceTime = 0f;

        [Header("Misc")]
        public List<Collider> IgnoredColliders = new List<Collider>();
        /// <summary>
        /// When set, every state's rotation is finished by turning the character's up axis onto
        /// -Gravity.
        /// </summary>
        public bool OrientTowardsGravity = false;
        public Vector3 Gravity = new Vector3(0, -30f, 0);
        /// <summary>
        /// This transform's height is scaled to 0.5 while crouched and back to 1 when standing
        /// succeeds.
        /// </summary>
        public Transform MeshRoot;
        /// <summary>
        /// This point is the origin of the attack aim direction, and it is handed to the combat
        /// controller in PossessUnit.
        /// </summary>
        public Transform CameraFollowPoint;

        /// <summary>
        /// This is a scratch buffer for the standing-height overlap test. Only the hit count is
        /// used, so eight slots are enough to detect any obstruction.
        /// </summary>
        private Collider[] _probedColliders = new Collider[8];
        /// <summary>
        /// This is the world-space move direction. Player input is clamped to length 1, but AI
        /// input is stored as given.
        /// </summary>
        private Vector3 _moveInputVector;
        private Vector3 _lookInputVector;
        private bool _jumpRequested = false;
        private bool _jumpConsumed = false;
        private bool _jumpedThisFrame = false;
        /// <summary>
        /// This is time since the last jump press. It grows every Default velocity update and
        /// resets to 0 on a press.
        /// </summary>
        private float _timeSinceJumpRequested = Mathf.Infinity;
        private float _timeSinceLastAbleToJump = 0f;
        /// <summary>
        /// AddVelocity accumulates impulses here. They are applied once in the next Default
        /// velocity update and then cleared.
        /// </summary>
        private Vector3 _internalVelocityAdd = Vector3.zero;
        /// <summary>
        /// _shouldBeCrouching is the wanted posture and _isCrouching is the actual one. The two
        /// differ while something overhead blocks standing up.
        /// </summary>
        private bool _shouldBeCrouching = false;
        private bool _isCrouching = false;

        private ExampleCharacterCamera camera;
        private CharacterAnimator myAnimator;
        private CombatController myCombatController;
        private IKTest myIK;
        private Renderer[] muzzleFlash;
        /// <summary>
        /// fullAuto makes Attack fire without a click. canStrafeAttack keeps attacks inside the
        /// Default state. playSound is armed by Attack and consumed by PlayAttackStuff, so each
        /// attack makes at most one sound and one flash burst.
        /// </summary>
        private bool fullAuto, canChargeAttack, canStrafeAttack, canStrafe, canBackstep, playSound, hasMuzzleFlash, doMuzzleFlash, useDefaultAttackSound;
        /// <summary>
        /// These defaults are replaced from army data in ApplyUnitStats. MaxStableMoveSpeed ==
        /// runSpeed is the test used throughout for "sprinting".
        /// </summary>
        private float jogSpeed = 10f, runSpeed = 10f, walkSpeed = 10f, chargeAttackDuration = 1f, attackDuration = 1f, crossfadeTime = 0.3f, defaultCrossfadeTime = 0.3f;
        /// <summary>
        /// chargeAttackMoveRatio is the fraction of a charge attack's state duration during which
        /// movement is still driven. For example, at 0.7 and a 1 s charge, the character moves for
        /// 0.7 s and then brakes.
        /// </summary>
        private float chargeAttackMoveRatio = 0.7f, speedTolerance = 0.01f, inCombatDuration = 5f, cheerCooldown = 1f, flashDuration = 0.01f, cheerPitchAdd = 1f;
        /// <summary>
        /// PossessUnit sets this from the renderer's FourLegs flag. It switches on hull steering,
        /// ground-tilt tracking and the turret.
        /// </summary>
        [HideInInspector] public bool vehicle;
        /// <summary>
        /// turretTurnSpeed is in degrees per 1/60 s. At 3 and dt 1/60, the turret turns at most 3°
        /// per step, which is 180° per second.
        /// </summary>
        private float turretTurnSpeed = 3f, idleDurationMult;
        private Transform turret;
        private AudioSource attackSource, cheerSource;
        private AudioClip defaultAttackSound;
        private float swingVolume = 0.4f;
        private int soundLibrary;
        private System.Random rnd;
        /// <summary>
        /// fireAmount is the number of flashes in a burst. muzzFlashCounter counts how many have
        /// been shown so far.
        /// </summary>
        private int fireAmount, muzzFlashCounter;
        /// <summary>
        /// stateTimer measures time since the current action animation began, and stateDuration is
        /// the length the animator reported for it. Both decide when to return to Default.
        /// </summary>
        private float awareRange, attackCooldown, moveAxisForward, stateTimer, stateDuration, damageTimeNormalized, inCombatTimer = 0f, cheerTimer, burstDelay, muzzFlashTimer = 0f, flashTimer = 0;
        private float attackTimer;
        private float vehicleTurnSpeed;
        private Vector3 lastInnerNormal = Vector3.zero;
        private Vector3 lastOuterNormal = Vector3.zero;
        /// <summary>
        /// CombatCameraUpdate stores these. They define the aim point attackRange ahead of the
        /// camera.
        /// </summary>
        private Vector3 camPosition, camForward;
        /// <summary>
        /// While camDistRatio is above zero, the character faces the look direction (within 30°),
        /// sprints forward only, and idles in the combat pose.
        /// </summary>
        private float attackRange, camDistRatio;
        /// <summary>
        /// vehicleUp is the smoothed ground normal used to tilt the vehicle. turretForward is the
        /// turret's world heading, kept perpendicular to vehicleUp.
        /// </summary>
        [HideInInspector] public Vector3 vehicleUp = Vector3.zero, turretForward = Vector3.zero;
        /// <summary>
        /// This holds the turret's rest rotation relative to the avatar, stored by SetupTurret and
        /// reapplied every turret update.
        /// </summary>
        Quaternion turretRotation;

        void Start()
        {
            rnd = new System.Random();
            // This enters Default through the normal path. Neither the Default case nor its enter
            // or exit handlers touch the components that PossessUnit assigns later.
            TransitionToState(CharacterState.Default);
        }

        public void TransitionToState(CharacterState newState)
        {
            // Both attack states call StartAttack here, before the state changes. Re-entering
            // Attack from Attack therefore starts a new attack as well.
            switch (newState)
            {
                case CharacterState.ChargeAttack:
                    myCombatController.StartAttack();
                    break;
                case CharacterState.Attack:
                    myCombatController.StartAttack();
                    break;
                case CharacterState.Default:
                    break;
            }
            // The previous state is captured first so that exit sees the target state and enter
            // sees the source state. CurrentCharacterState changes only between the two calls.
            CharacterState tmpInitialState = CurrentCharacterState;
            OnStateExit(tmpInitialState, newState);
            CurrentCharacterState = newState;
            OnStateEnter(newState, tmpInitialState);
        }

        public void OnStateEnter(CharacterState state, CharacterState fromState)
        {
            // Only Dead has enter behaviour: it plays the death animation over one crossfade and
            // passes death to the IK component.
            switch (state)
            {
                case CharacterState.Dead:
                    {
                        myAnimator.Animate(AnimationState.Death, 1, crossfadeTime);
                        myIK.Death();
                        break;
                    }
            }
        }

        public void OnStateExit(CharacterState state, CharacterState toState)
        {
        }

        /// <summary>
        /// This is called every frame by PlayerCharacter in order to tell the character what its inputs are
        /// </summary>
        public void SetInputs(ref PlayerCharacterInputs inputs)
        {
            moveAxisForward = inputs.MoveAxisForward;
            // Clamping keeps diagonal input from being faster. For example, right 1 and forward 1
            // become about (0.707, 0, 0.707), not length 1.414.
            Vector3 moveInputVector = Vector3.ClampMagnitude(new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 1f);
            Vector3 cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.forward, Motor.CharacterUp).normalized;
            // When the camera looks straight along the character's up axis, its forward projects
            // to zero. The camera's up vector then supplies the planar heading instead.
            if (cameraPlanarDirection.sqrMagnitude == 0f)
                cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.up, Motor.CharacterUp).normalized;
            Quaternion cameraPlanarRotation = Quaternion.LookRotation(cameraPlanarDirection, Motor.CharacterUp);
            // For vehicles, movement is relative to the hull's own facing, not the camera. The
            // look direction is re-projected onto the tilted vehicleUp so the turret can aim on a
            // slope.
            if (vehicle)
            {
                cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.forward, vehicleUp).normalized;
                _moveInputVector = Quaternion.LookRotation(Motor.CharacterForward, Motor.CharacterUp) * moveInputVector;
            }
            else
            {
                _moveInputVector = cameraPlanarRotation * moveInputVector;
            }
            // _lookInputVector drives turning in UpdateRotation and, for vehicles, the turret aim.
            switch (OrientationMethod)
            {
                case OrientationMethod.TowardsCamera:
                    _lookInputVector = cameraPlanarDirection;
                    break;
                case OrientationMethod.TowardsMovement:
                    _lookInputVector = _moveInputVector.normalized;
                    break;
            }

            // Pressing sprint lets Sprint choose run or jog speed. Releasing it returns to jog
            // speed.
            if(inputs.sprintDown)
            {
                Sprint();
            }
            else if(inputs.sprintUp)
            {
                Jog();
            }
            // cheerTimer rises in LateUpdate until it reaches cheerCooldown, so cheers are spaced
            // by at least the cooldown.
            if (inputs.cheer && cheerTimer >= cheerCooldown)
            {
                cheerTimer = 0f;
                PlayCheerSound();
            }

            // Jump and crouch input are only read in Default; they are ignored during attacks and
            // death.
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    {
                        if (inputs.JumpDown)
                        {
                            // This starts the pre-grounding grace window. The request is consumed
                            // in UpdateVelocity or dropped in AfterCharacterUpdate.
                            _timeSinceJumpRequested = 0f;
                            _jumpRequested = true;
                        }

                        if (inputs.CrouchDown)
                        {
                            _shouldBeCrouching = true;

                            // Crouching applies at once by halving the capsule height and the mesh
                            // height. Standing up is deferred to AfterCharacterUpdate, which first
                            // checks for room.
                            if (!_isCrouching)
                            {
                                _isCrouching = true;
                                Motor.SetCapsuleDimensions(0.5f, 1f, 0.5f);
                                MeshRoot.localScale = new Vector3(1f, 0.5f, 1f);
                            }
                            // Crouching also drops the speed cap to walk speed.
                            Walk();
                        }
                        else if (inputs.CrouchUp)
                        {
                            _shouldBeCrouching = false;
                            // Releasing crouch restores jog speed at once, even if the body stays
                            // crouched because of an obstruction.
                            Jog();
                        }
                        break;
                    }
            }
        }

        public void StandardUpdate()
        {
            float tmpDeltaTime = Time.deltaTime;
            // attackTimer measures time since the last attack began. Attack resets it, and the
            // damage and cooldown checks read it.
            attackTimer += tmpDeltaTime;
            
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    // The damage point is the fraction min(damageTimeNormalized, (attackDuration -
                    // crossfadeTime) / attackDuration) of the attack. For example, with duration
                    // 1, crossfade 0.1 and damage time 0.95, damage lands at 0.9 s, before the
                    // crossfade out. In Default this applies only to strafe-attack units, which
                    // attack without leaving Default.
                    if ((canStrafeAttack && (attackTimer / attackDuration >= Mathf.Min(damageTimeNormalized, (attackDuration - crossfadeTime) / attackDuration))))
                    {
                        PlayAttackStuff();
                        // The aim direction runs from the follow point to a spot attackRange ahead
                        // of the camera, with the camera forward laid along the ground. The result
                        // is normalized.
                        myCombatController.Attack((Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * attackRange - CameraFollowPoint.position)));
                    }
                    break;
                case CharacterState.ChargeAttack:
                    // Once past the threshold, this condition stays true on later frames, so
                    // Attack is called each frame. playSound limits sound and flash to the first
                    // of these calls.
                    if (attackTimer/ attackDuration >= Mathf.Min(damageTimeNormalized, (attackDuration - crossfadeTime) / attackDuration))
                    {
                        PlayAttackStuff();
                        myCombatController.Attack((Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * attackRange - CameraFollowPoint.position)));
                    }
                    break;
                case CharacterState.Attack:
                    if (attackTimer / attackDuration >= Mathf.Min(damageTimeNormalized, (attackDuration - crossfadeTime) / attackDuration))
                    {
                        PlayAttackStuff();
                        myCombatController.Attack((Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * attackRange - CameraFollowPoint.position)));
                    }
                    break;
                case CharacterState.Dead:
                    break;
            }

            // Action states end one crossfade before their animation does, so the blend back to
            // locomotion overlaps the animation's tail.
            if(CurrentCharacterState != CharacterState.Dead && CurrentCharacterState != CharacterState.Default && stateTimer >= stateDuration - crossfadeTime)
            {
                // Subtracting instead of zeroing keeps the overshoot. For example, stateDuration
                // 1.2, crossfade 0.1 and stateTimer 1.12 leave 0.02, which the Default rotation
                // and idle logic then read.
                stateTimer -= stateDuration - crossfadeTime;
                TransitionToState(CharacterState.Default);
            }
            // The increment comes after the check, so a state entered this frame is compared
            // against a timer of 0.
            stateTimer += tmpDeltaTime;
            
            // Animation is chosen after any state change made above, so the return to Default
            // already picks locomotion in the same frame.
            HandleMovementAnimation(tmpDeltaTime);
        }

        public void SetInputs(ref AICharacterInputs inputs)
        {
            // AI vectors are taken as given, with no clamping, camera frame or orientation method
            // applied. Sprint, cheer, jump and crouch are not driven from this path.
            _moveInputVector = inputs.MoveVector;
            _lookInputVector = inputs.LookVector;
        }

        /// <summary>
        /// (Called by KinematicCharacterMotor during its update cycle)
        /// This is called before the character begins its movement update
        /// </summary>
        public override void BeforeCharacterUpdate(float deltaTime)
        {
        }

        /// <summary>
        /// (Called by KinematicCharacterMotor during its update cycle)
        /// This is where you tell your character what its rotation should be right now. 
        /// This is the ONLY place where you should set the character's rotation
        /// </summary>
        public override void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
            if(vehicle)
            {
                // vehicleUp eases toward the ground normal. The IK transform is tilted by it,
                // while the motor rotation itself keeps turning about CharacterUp.
                vehicleUp = Vector3.Slerp(vehicleUp, Motor.GroundingStatus.GroundNormal, 1f - Mathf.Exp(-vehicleOrientationSharpness * deltaTime)).normalized;
                myIK.transform.rotation = Quaternion.FromToRotation(Vector3.up, vehicleUp) * currentRotation;
            }
            // This stays zero unless a vehicle branch below sets it. The turret update reads it
            // afterwards to follow the hull's turn.
            Vector3 tmpHullModelForward = Vector3.zero;
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    {
                        if (OrientationSharpness > 0f)
                        {
                            if(vehicle)
                            {
                                // The hull turns toward the input times the sign of forward input,
                                // so reversing keeps the hull facing forward. Mathf.Sign(0) is 1,
                                // so pure sideways input turns the hull sideways. The 0.1 factor
                                // makes the hull turn ten times slower than OrientationSharpness
                                // alone.
                                tmpHullModelForward = Vector3.Slerp(Motor.CharacterForward, _moveInputVector * Mathf.Sign(moveAxisForward), 1 - Mathf.Exp(-OrientationSharpness * 0.1f * deltaTime)).normalized;
                                currentRotation = Quaternion.LookRotation(tmpHullModelForward, Motor.CharacterUp);
                            }
                            else if (camDistRatio > 0f)
                            {
                                // In aim mode the character turns twice as fast toward the look
                                // direction.
                                Vector3 tmpForward = Vector3.Slerp(Motor.CharacterForward, _lookInputVector, 1 - Mathf.Exp(-OrientationSharpness * 2f * deltaTime)).normalized;
                                // 0.866 is cos 30°. If the eased facing is still more than 30°
                                // from the look direction, it is rebuilt at exactly 30°, on the
                                // same side, as look·cos 30° + sideways·sin 30°. The character
                                // therefore never lags the aim by more than 30°.
                                if(Vector3.Dot(tmpForward, _lookInputVector) < 0.866f)
                                {
                                    tmpForward = Vector3.Normalize(_lookInputVector * 0.866f + (tmpForward - _lookInputVector * Vector3.Dot(tmpForward, _lookInputVector)).normalized * 0.5f);
                                }
                                currentRotation = Quaternion.LookRotation(tmpForward, Motor.CharacterUp);
                            }
                            else if(_moveInputVector != Vector3.zero)
                            {
                                Vector3 tmpForward;
                                // This order decides backwards movement. Sideways-only input with
                                // strafing faces the look direction. Running backwards turns to
                                // face the movement. Backstep units face away from the movement so
                                // they walk backwards. Everything else faces the movement.
                                if(moveAxisForward == 0f && canStrafe)
                                    tmpForward = Vector3.Slerp(Motor.CharacterForward, _lookInputVector, 1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;
                                else if(moveAxisForward < 0f && MaxStableMoveSpeed == runSpeed)
                                    tmpForward = Vector3.Slerp(Motor.CharacterForward, _moveInputVector, 1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;
                                else if (moveAxisForward < 0f && canBackstep && camDistRatio == 0)
                                    tmpForward = Vector3.Slerp(Motor.CharacterForward, -_moveInputVector, 1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;
                                else
                                    tmpForward = Vector3.Slerp(Motor.CharacterForward, _moveInputVector, 1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;
                                currentRotation = Quaternion.LookRotation(tmpForward, Motor.CharacterUp);
                            }
                            else if(stateTimer < defaultCrossfadeTime)
                            {
                                Vector3 tmpForward = Vector3.Slerp(Motor.CharacterForward, _lookInputVector, 1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;
                                currentRotation = Quaternion.LookRotation(tmpForward, Motor.CharacterUp);
                            }
                        }
                        if (OrientTowardsGravity)
                        {
                            // FromToRotation takes the current up axis onto -Gravity, and
                            // pre-multiplying applies that tilt on top of the heading chosen
                            // above.
                            currentRotation = (Quaternion.FromToRotation((currentRotation * Vector3.up), -Gravity) * currentRotation);
                        }
                        break;
                    }
                case CharacterState.ChargeAttack:
                    {
                        // A charge attack steers toward the look direction, but only while there
                        // is move input.
                        if (_moveInputVector != Vector3.zero && OrientationSharpness > 0f)
                        {
                            Vector3 tmpForward = Vector3.Slerp(Motor.CharacterForward, _lookInputVector, 1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;
                            currentRotation = Quaternion.LookRotation(tmpForward, Motor.CharacterUp);
                        }
                        
                        if (OrientTowardsGravity)
                        {
                            currentRotation = (Quaternion.FromToRotation((currentRotation * Vector3.up), -Gravity) * currentRotation);
                        }
                        break;
                    }
                case CharacterState.Attack:
                    {

                        // Vehicles keep steering the hull while attacking, and the turret does the
                        // aiming. Other characters turn toward the same aim point that
                        // StandardUpdate attacks along.
                        if (vehicle)
                        {
                            tmpHullModelForward = Vector3.Slerp(Motor.CharacterForward, _moveInputVector * Mathf.Sign(moveAxisForward), 1 - Mathf.Exp(-OrientationSharpness * 0.1f * deltaTime)).normalized;
                            currentRotation = Quaternion.LookRotation(tmpHullModelForward, Motor.CharacterUp);
                        }
                        else if (_lookInputVector != Vector3.zero && OrientationSharpness > 0f)
                        {
                            Vector3 tmpForward = Vector3.Slerp(Motor.CharacterForward, Vector3.Normalize(camPosition + Motor.GetDirectionTangentToSurface(camForward, Motor.GroundingStatus.GroundNormal) * attackRange - CameraFollowPoint.position), 1 - Mathf.Exp(-OrientationSharpness * deltaTime)).normalized;
                            currentRotation = Quaternion.LookRotation(tmpForward, Motor.CharacterUp);
                        }

                        if (OrientTowardsGravity)
                        {
                            currentRotation = (Quaternion.FromToRotation((currentRotation * Vector3.up), -Gravity) * currentRotation);
                        }
                        break;                        
                    }
            }
            if (vehicle)
            {
                // The turret first rides along with the hull's turn this step. Applying the
                // rotation from the old to the new hull forward and flattening with up × (v × up)
                // keeps turretForward perpendicular to vehicleUp. The camera is turned by the same
                // amount so the view follows the hull.
                Vector3 tmpTurretForward = turretForward;
                turretForward = Vector3.Cross(vehicleUp, (Vector3.Cross(Quaternion.FromToRotation(Motor.CharacterForward, tmpHullModelForward) * turretForward, vehicleUp))).normalized;
                camera.VehicleTurn(Quaternion.FromToRotation(tmpTurretForward, turretForward));
                // This is the look direction with its vehicleUp component removed. It is the
                // heading the turret turns toward.
                Vector3 tmpFlatLookDir = Vector3.Cross(vehicleUp, (Vector3.Cross (_lookInputVector, vehicleUp ))).normalized;
                // The turret turns about vehicleUp by at most turretTurnSpeed·dt·60 degrees, never
                // past the target angle. The sign of up · (turret × target) picks left or right.
                // For example, a 2° gap with a 3° step closes exactly.
                Quaternion tmpTurretTurn = Quaternion.Euler(vehicleUp * (Mathf.Min((turretTurnSpeed * deltaTime) * 60, Vector3.Angle(turretForward, tmpFlatLookDir)) * Mathf.Sign(Vector3.Dot(vehicleUp, (Vector3.Cross(turretForward, tmpFlatLookDir))))));
                turretForward = tmpTurretTurn * turretForward;
                // The world rotation is the turret heading on vehicleUp times the stored rest
                // offset.
                turret.rotation = Quaternion.LookRotation(turretForward, vehicleUp) * turretRotation;
            }
            // The final facing is published each motor update under a named key on Army.AiCompute.
            Army.AiCompute.SetVector("cpuplayerdir", currentRotation * Vector3.forward);
        }

        /// <summary>
        /// (Called by KinematicCharacterMotor during its update cycle)
        /// This is where you tell your character what its velocity should be right now. 
        /// This is the ONLY place where you can set the character's velocity
        /// </summary>
        public override void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    {
                        Vector3 targetMovementVelocity = Vector3.zero;
                        // On stable ground, velocity is first laid along the ground, so the blend
                        // below never points into or off the surface.
                        if (Motor.GroundingStatus.IsStableOnGround)
                        {
                            Vector3 tmpEffectiveGroundNormal;
                            OrientVelocityToGround(ref currentVelocity, out tmpEffectiveGroundNormal);

                            if (vehicle)
                            {
                                // Vehicles move only along the hull's forward, projected onto the
                                // ground, scaled by the signed forward axis. Sideways input turns
                                // the hull but adds no speed.
                                targetMovementVelocity = Vector3.Normalize(Motor.CharacterForward - tmpEffectiveGroundNormal * Vector3.Dot(Motor.CharacterForward, tmpEffectiveGroundNormal)) * (moveAxisForward) * MaxStableMoveSpeed;
                            }
                            else
                            {
                                // The double cross product carries the input's horizontal heading
                                // onto the slope and keeps its length. For example, input (0,0,1)
                                // with up (0,1,0): the first cross gives (-1,0,0), and crossing
                                // the flat normal (0,1,0) with it gives back (0,0,1).
                                Vector3 tmpReorientedInput = Vector3.Cross(_moveInputVector, Motor.CharacterUp);
                                targetMovementVelocity = Vector3.Cross(tmpEffectiveGroundNormal, tmpReorientedInput).normalized * _moveInputVector.magnitude * MaxStableMoveSpeed;
                            }
                            currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1f - Mathf.Exp(-StableMovementSharpness * deltaTime));
                        }
                        else
                        {
                            if (_moveInputVector.sqrMagnitude > 0f)
                            {
                                targetMovementVelocity = _moveInputVector * MaxStableMoveSpeed;
                                // On an unstable slope, tmpAirTangent is the horizontal direction
                                // of the slope's normal. Removing that component stops air control
                                // from pushing into the slope or away from it.
                                if (Motor.GroundingStatus.FoundAnyGround)
                                {
                                    Vector3 tmpAirTangent = Vector3.Cross(Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal), Motor.CharacterUp).normalized;
                                    targetMovementVelocity = Vector3.ProjectOnPlane(targetMovementVelocity, tmpAirTangent);
                                }

                                // Projecting onto the gravity plane means air control changes only
                                // horizontal velocity. Falling speed stays under gravity alone.
                                Vector3 tmpAirVelocity = Vector3.ProjectOnPlane((targetMovementVelocity - currentVelocity), Gravity);
                                currentVelocity += tmpAirVelocity * AirAccelerationSpeed * deltaTime;
                            }
                            currentVelocity += Gravity * deltaTime;
                            currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                        }

                        // _jumpedThisFrame is reset each step so AfterCharacterUpdate can tell
                        // whether a jump just happened.
                        _jumpedThisFrame = false;
                        _timeSinceJumpRequested += deltaTime;
                        if (_jumpRequested)
                        {
                            // A jump needs an unconsumed request and either jumpable ground now
                            // (any ground if sliding jumps are allowed, otherwise stable ground)
                            // or time within the post-grounding grace window.
                            if (!_jumpConsumed && ((AllowJumpingWhenSliding ? Motor.GroundingStatus.FoundAnyGround : Motor.GroundingStatus.IsStableOnGround) || _timeSinceLastAbleToJump <= JumpPostGroundingGraceTime))
                            {
                                Vector3 jumpDirection = Motor.CharacterUp;
                                // On ground that is found but unstable, the jump goes along the
                                // slope normal, pushing away from the slope instead of straight
                                // up.
                                if (Motor.GroundingStatus.FoundAnyGround && !Motor.GroundingStatus.IsStableOnGround)
                                {
                                    jumpDirection = Motor.GroundingStatus.GroundNormal;
                                }

                                // Ungrounding first stops the motor from snapping the character
                                // back to the ground on this update.
                                Motor.ForceUnground();

                                // The velocity component along up is replaced, not added to. For
                                // example, falling at -5 with JumpSpeed 10 ends at +10 upward, not
                                // +5.
                                currentVelocity += (jumpDirection * JumpSpeed) - Vector3.Project(currentVelocity, Motor.CharacterUp);
    
                                _jumpRequested = false;
                                _jumpConsumed = true;
                                _jumpedThisFrame = true;
                            }
                        }
                        if (_internalVelocityAdd.sqrMagnitude > 0f)
                        {
                            currentVelocity += _internalVelocityAdd;
                            _internalVelocityAdd = Vector3.zero;
                        }
                        break;
                    }
                case CharacterState.Attack:
                    {
                        Vector3 targetMovementVelocity = Vector3.zero;
                        // Strafe-attack units keep full movement while attacking. Other units
                        // brake to a stop on the ground, and in the air any input only pulls
                        // horizontal speed toward zero.
                        if (canStrafeAttack)
                        {
                            if (Motor.GroundingStatus.IsStableOnGround)
                            {
                                Vector3 tmpEffectiveGroundNormal;
                                OrientVelocityToGround(ref currentVelocity, out tmpEffectiveGroundNormal);

                                Vector3 tmpReorientedInput = Vector3.Cross(_moveInputVector, Motor.CharacterUp);
                                targetMovementVelocity = Vector3.Cross(tmpEffectiveGroundNormal, tmpReorientedInput).normalized * _moveInputVector.magnitude * MaxStableMoveSpeed;

                                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1f - Mathf.Exp(-StableMovementSharpness * deltaTime));
                            }
                            else
                            {
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    targetMovementVelocity = _moveInputVector * MaxStableMoveSpeed;
                                    if (Motor.GroundingStatus.FoundAnyGround)
                                    {
                                        Vector3 tmpAirTangent = Vector3.Cross(Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal), Motor.CharacterUp).normalized;
                                        targetMovementVelocity = Vector3.ProjectOnPlane(targetMovementVelocity, tmpAirTangent);
                                    }

                                    Vector3 tmpAirVelocity = Vector3.ProjectOnPlane((targetMovementVelocity - currentVelocity), Gravity);
                                    currentVelocity += tmpAirVelocity * AirAccelerationSpeed * deltaTime;
                                }
                                currentVelocity += Gravity * deltaTime;
                                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                            }
                        }
                        else
                        {
                            if (Motor.GroundingStatus.IsStableOnGround)
                            {
                                Vector3 tmpEffectiveGroundNormal;
                                OrientVelocityToGround(ref currentVelocity, out tmpEffectiveGroundNormal);

                                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1f - Mathf.Exp(-StableMovementSharpness * deltaTime));
                            }
                            else
                            {
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    targetMovementVelocity = Vector3.zero;


                                    Vector3 tmpAirVelocity = Vector3.ProjectOnPlane((targetMovementVelocity - currentVelocity), Gravity);
                                    currentVelocity += tmpAirVelocity * AirAccelerationSpeed * deltaTime;
                                }
                                currentVelocity += Gravity * deltaTime;
                                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                            }
                        }
                        break;
                    }
                case CharacterState.ChargeAttack:
                    {
                        // This compares the elapsed fraction of the charge animation with
                        // chargeAttackMoveRatio. Before that point the character drives at
                        // runSpeed; after it, the character brakes like a plain attack.
                        if (stateTimer / stateDuration < chargeAttackMoveRatio)
                        {
                            Vector3 targetMovementVelocity = Vector3.zero;
                            if (Motor.GroundingStatus.IsStableOnGround)
                            {
                                if(_moveInputVector.sqrMagnitude > 0f)
                                {
                                    Vector3 tmpEffectiveGroundNormal;
                                    OrientVelocityToGround(ref currentVelocity, out tmpEffectiveGroundNormal);

                                    Vector3 tmpReorientedInput = Vector3.Cross(_moveInputVector, Motor.CharacterUp);
                                    targetMovementVelocity = Vector3.Cross(tmpEffectiveGroundNormal, tmpReorientedInput).normalized * _moveInputVector.magnitude * runSpeed;

                                    currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1f - Mathf.Exp(-StableMovementSharpness * deltaTime));
                                }
                                else
                                {
                                    Vector3 tmpEffectiveGroundNormal;
                                    OrientVelocityToGround(ref currentVelocity, out tmpEffectiveGroundNormal);
                                    // With no input, the charge keeps running at runSpeed in the
                                    // current direction. A zero velocity normalizes to zero, so a
                                    // standing character stays put.
                                    currentVelocity = Vector3.Lerp(currentVelocity, currentVelocity.normalized * runSpeed, 1f - Mathf.Exp(-StableMovementSharpness * deltaTime));
                                }
                            }
                            else
                            {
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    targetMovementVelocity = _moveInputVector * runSpeed;
                                    if (Motor.GroundingStatus.FoundAnyGround)
                                    {
                                        Vector3 tmpAirTangent = Vector3.Cross(Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal), Motor.CharacterUp).normalized;
                                        targetMovementVelocity = Vector3.ProjectOnPlane(targetMovementVelocity, tmpAirTangent);
                                    }

                                    Vector3 tmpAirVelocity = Vector3.ProjectOnPlane((targetMovementVelocity - currentVelocity), Gravity);
                                    currentVelocity += tmpAirVelocity * AirAccelerationSpeed * deltaTime;
                                }
                                currentVelocity += Gravity * deltaTime;
                                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                            }
                        }
                        else
                        {
                            Vector3 targetMovementVelocity = Vector3.zero;
                            if (Motor.GroundingStatus.IsStableOnGround)
                            {
                                Vector3 tmpEffectiveGroundNormal;
                                OrientVelocityToGround(ref currentVelocity, out tmpEffectiveGroundNormal);

                                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1f - Mathf.Exp(-StableMovementSharpness * deltaTime));
                            }
                            else
                            {
                                if (_moveInputVector.sqrMagnitude > 0f)
                                {
                                    targetMovementVelocity = Vector3.zero;


                                    Vector3 tmpAirVelocity = Vector3.ProjectOnPlane((targetMovementVelocity - currentVelocity), Gravity);
                                    currentVelocity += tmpAirVelocity * AirAccelerationSpeed * deltaTime;
                                }
                                currentVelocity += Gravity * deltaTime;
                                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                            }
                        }
                        break;
                    }
                case CharacterState.Dead:
                    {
                        // A dead character brakes to rest on the ground, and in the air falls
                        // under gravity and drag with no control.
                        Vector3 targetMovementVelocity = Vector3.zero;
                        if (Motor.GroundingStatus.IsStableOnGround)
                        {
                            Vector3 tmpEffectiveGroundNormal;
                            OrientVelocityToGround(ref currentVelocity, out tmpEffectiveGroundNormal);


                            currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1f - Mathf.Exp(-StableMovementSharpness * deltaTime));
                        }
                        else
                        {

                            currentVelocity += Gravity * deltaTime;
                            currentVelocity *= (1f / (1f + (Drag * deltaTime)));
                        }
                        break;
                    }
            }
            // The combat controller is updated every motor step with the character forward laid
            // along the ground.
            myCombatController.CombatUpdate(Motor.GetDirectionTangentToSurface(Motor.CharacterForward, Motor.GroundingStatus.GroundNormal));
            // The per-step displacement, scaled by 16, is published under a named key on
            // Army.AiCompute.
            Army.AiCompute.SetVector("cpuplayermove", currentVelocity * deltaTime * 16f);
        }

        /// <summary>
        /// This redirects velocity along the ground and keeps its speed. Normally the ground normal
        /// is used. While snapping is prevented, the outer normal is used when moving away from the
        /// ground point, and the inner normal when moving toward it.
        /// </summary>
        private void OrientVelocityToGround(ref Vector3 velocity, out Vector3 effectiveGroundNormal)
        {
            effectiveGroundNormal = Motor.GroundingStatus.GroundNormal;
            if (velocity.sqrMagnitude > 0f && Motor.GroundingStatus.SnappingPrevented)
            {
                Vector3 groundPointToCharacter = Motor.TransientPosition - Motor.GroundingStatus.GroundPoint;
                // A non-negative dot means the velocity heads the same way as the ground point →
                // character offset. That selects the outer surface.
                if (Vector3.Dot(velocity, groundPointToCharacter) >= 0f)
                {
                    effectiveGroundNormal = Motor.GroundingStatus.OuterGroundNormal;
                }
                else
                {
                    effectiveGroundNormal = Motor.GroundingStatus.InnerGroundNormal;
                }
            }
            // The velocity becomes the tangent direction on the chosen surface times its original
            // magnitude, so speed is unchanged.
            velocity = Motor.GetDirectionTangentToSurface(velocity, effectiveGroundNormal) * velocity.magnitude;
        }

        /// <summary>
        /// (Called by KinematicCharacterMotor during its update cycle)
        /// This is called after the character has finished its movement update
        /// </summary>
        public override void AfterCharacterUpdate(float deltaTime)
        {
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    {
                        // Handle jumping pre-ground grace period
                        if (_jumpRequested && _timeSinceJumpRequested > JumpPreGroundingGraceTime)
                        {
                            _jumpRequested = false;
                        }

                        // The ground rule here matches the jump condition in UpdateVelocity, so
                        // "able to jump" means the same in both places.
                        if (AllowJumpingWhenSliding ? Motor.GroundingStatus.FoundAnyGround : Motor.GroundingStatus.IsStableOnGround)
                        {
                            // If we're on a ground surface, reset jumping values
                            if (!_jumpedThisFrame)
                            {
                                _jumpConsumed = false;
                            }
                            // Leaving ground starts _timeSinceLastAbleToJump from 0. That starts
                            // the post-grounding grace window.
                            _timeSinceLastAbleToJump = 0f;
                        }
                        else
                        {
                            // Keep track of time since we were last able to jump (for grace period)
                            _timeSinceLastAbleToJump += deltaTime;
                        }

                        // Handle uncrouching
                        if (_isCrouching && !_shouldBeCrouching)
                        {
                            // Do an overlap test with the character's standing height to see if there are any obstructions
                            Motor.SetCapsuleDimensions(0.5f, 2f, 1f);
                            // The capsule is set to standing size before the overlap test, so the
                            // test checks the space the standing body would take up. If anything
                            // overlaps, the crouch size is restored and the test repeats next
                            // update.
                            if (Motor.CharacterOverlap(
                                Motor.TransientPosition,
                                Motor.TransientRotation,
                                _probedColliders,
                                Motor.CollidableLayers,
                                QueryTriggerInteraction.Ignore) > 0)
                            {
                                // If obstructions, just stick to crouching dimensions
                                Motor.SetCapsuleDimensions(0.5f, 1f, 0.5f);
                            }
                            else
                            {
                                // If no obstructions, uncrouch
                                MeshRoot.localScale = new Vector3(1f, 1f, 1f);
                                // The crouch flag clears only once standing fits. The capsule is
                                // already standing-sized from the test above.
                                _isCrouching = false;
                            }
                        }
                        break;
                    }
            }
            // The final position after the move is published on ThirdPersoncam.CpuPlayerPosition.
            ThirdPersoncam.CpuPlayerPosition = Motor.TransientPosition;
        }

        public override void PostGroundingUpdate(float deltaTime)
        {
            // Handle landing and leaving ground
            if (Motor.GroundingStatus.IsStableOnGround && !Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnLanded();
            }
            else if (!Motor.GroundingStatus.IsStableOnGround && Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnLeaveStableGround();
            }
        }

        public override bool IsColliderValidForCollisions(Collider coll)
        {
            // An empty list returns at once, skipping the lookup.
            if (IgnoredColliders.Count == 0)
            {
                return true;
            }

            if (IgnoredColliders.Contains(coll))
            {
                return false;
            }

            return true;
        }

        public override void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }

        public override void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }

        public void AddVelocity(Vector3 velocity)
        {
            // Impulses are only queued in Default. In every other state they are dropped, because
            // only the Default velocity update consumes them.
            switch (CurrentCharacterState)
            {
                case CharacterState.Default:
                    {
                        _internalVelocityAdd += velocity;
                        break;
                    }
            }
        }

        public override void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
        {
        }

        protected void OnLanded()
        {
        }

        protected void OnLeaveStableGround()
        {
        }

        void FixedUpdate()
        {
            myAnimator.SetArms();
            // This tells the IK component whether the character is in Default at run speed.
            myIK.SetArms(CurrentCharacterState == CharacterState.Default && MaxStableMoveSpeed == runSpeed);
        }

        void LateUpdate()
        {
            float tmpDeltaTime = Time.deltaTime;
            // The animator and IK late updates run here, after animation has been evaluated this
            // frame.
            myAnimator.ExternalLateUpdate(tmpDeltaTime);
            myIK.ExternalLateUpdate();
            // The cheer timer stops at the cooldown, so it cannot grow without bound between
            // cheers.
            if (cheerTimer < cheerCooldown)
                cheerTimer += tmpDeltaTime;
            if (doMuzzleFlash)
            {
                // The enabled state is captured before any hiding, so a flash hidden this frame is
                // not re-lit in the same frame.
                bool tmpRenderActive = muzzleFlash[0].enabled;
                if (flashTimer >= flashDuration)
                    for (int i = 0; i < muzzleFlash.Length; i++)
                        muzzleFlash[i].enabled = false;
                // A burst ends when all flashes are shown, or after the first flash when
                // burstDelay is 0, which means a single shot. All renderers are hidden on the way
                // out.
                if(muzzFlashCounter >= fireAmount || (burstDelay == 0f && muzzFlashCounter > 0))
                {
                    doMuzzleFlash = false;
                    for (int i = 0; i < muzzleFlash.Length; i++)
                        muzzleFlash[i].enabled = false;
                    return;
                }
                if(muzzFlashTimer >= burstDelay)
                {
                    // This lets one frame catch up on several elapsed intervals. For example,
                    // burstDelay 0.1 and muzzFlashTimer 0.25 count 2 flashes and leave 0.05.
                    // PlayAttackStuff starts the timer at burstDelay, so the first flash shows at
                    // once.
                    int tmpToMuzzFlashCounter = burstDelay == 0f ? 1 : (int)(muzzFlashTimer / burstDelay);
                    muzzFlashCounter += tmpToMuzzFlashCounter;
                    muzzFlashTimer -= tmpToMuzzFlashCounter * burstDelay;
                    // The flash is only re-lit, and flashTimer restarted, if it was hidden at the
                    // start of the frame. A visible flash just keeps its timer.
                    if (!tmpRenderActive)
                    {
                        flashTimer = 0f;
                        for (int i = 0; i < muzzleFlash.Length; i++)
                            muzzleFlash[i].enabled = true;
                    }
                }
                flashTimer += tmpDeltaTime;
                muzzFlashTimer += tmpDeltaTime;
            }
        }

        public void PossessUnit(ExampleCharacterCamera camera, Army army, CharacterSetup3 charSetup, GameObject avatar, Transform head, int unitID, AudioSource attSource, AudioSource chrSource, AudioClip defaultSwingSound, LayerMask attLayers)
        {
            // The components and stats are set up in order: combat controller, then unit stats,
            // then vehicle and turret, then muzzle flash and IK, and finally the animator.
            idleDurationMult = 1 / ((army.Animations.IdleSpeedMult * 10f));
            this.camera = camera;
            myCombatController = GetComponent<CombatController>();
            myCombatController.Initialize(CameraFollowPoint, army, unitID, attLayers);
            ApplyUnitStats(army);
            attackSource = attSource;
            cheerSource = chrSource;
            defaultAttackSound = defaultSwingSound;
            useDefaultAttackSound = army.Projectile == null;
            // The vehicle flag must be set before SetupTurret and before any update reads it.
            vehicle = charSetup.GetComponent<CharacterRenderer3>().FourLegs;

            turret = head;

            if (vehicle)
                SetupTurret(avatar.transform);
            SetupMuzzleFlash(army, charSetup, avatar);
            myIK = avatar.GetComponent<IKTest>();
            Animator tmpNewAnimator = avatar.GetComponent<Animator>();
            // Every collider under the avatar's animator is disabled before the avatar is
            // activated.
            Collider[] tmpAvatarColliders = tmpNewAnimator.GetComponentsInChildren<Collider>();
            for (int i = 0; i < tmpAvatarColliders.Length; i++)
                tmpAvatarColliders[i].enabled = false;
            tmpNewAnimator.gameObject.SetActive(true);
            myAnimator = GetComponent<CharacterAnimator>();
            // The animator reports whether this unit's animations allow strafing and backstepping.
            // These flags drive facing in UpdateRotation and the choice of strafe animations.
            myAnimator.Initialize(tmpNewAnimator, head, charSetup.MeshData, army.Animations, walkSpeed, jogSpeed, runSpeed, defaultCrossfadeTime, out canStrafe, out canBackstep);
        }

        private void SetupTurret(Transform avatar)
        {
            // Stores the turret's rest rotation relative to the avatar, in the avatar's frame, so
            // later turret rotations keep that offset.
            turretRotation = Quaternion.Inverse(avatar.rotation) * turret.rotation;
        }

        private void SetupMuzzleFlash(Army army, CharacterSetup3 charSetup, GameObject avatar)
        {
            // LOD index 0 means no flash mesh. Otherwise each flash mesh in that LOD is matched to
            // an avatar renderer by both name and shared mesh, and only the first match is taken
            // for each.
            if (army.muzzleFlashIndexLod != 0 && charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes.Length > 0)
            {
                List<SkinnedMeshRenderer> insertedSkinnedMeshRenderers = new List<SkinnedMeshRenderer>();
                SkinnedMeshRenderer[] tmpTotalSkinnedRenderers = avatar.GetComponentsInChildren<SkinnedMeshRenderer>();
                for (int i = 0; i < charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes.Length; i++)
                {
                    for (int j = 0; j < tmpTotalSkinnedRenderers.Length; j++)
                    {
                        if (charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes[i].name == tmpTotalSkinnedRenderers[j].name && charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes[i].sharedMesh == tmpTotalSkinnedRenderers[j].sharedMesh)
                        {
                            insertedSkinnedMeshRenderers.Add(tmpTotalSkinnedRenderers[j]);
                            break;
                        }
                    }
                }
                muzzleFlash = insertedSkinnedMeshRenderers.ToArray();
            }
            // When the LOD index is 0, muzzleFlash keeps its earlier value, which is null on first
            // possession.
            hasMuzzleFlash = muzzleFlash != null && muzzleFlash.Length > 0;
            if (hasMuzzleFlash)
            {
                for (int i = 0; i < muzzleFlash.Length; i++)
                {
                    // Game objects are activated but renderers are disabled, so LateUpdate can
                    // show or hide the flash by toggling enabled alone.
                    muzzleFlash[i].gameObject.SetActive(true);
                    muzzleFlash[i].enabled = false;
                }
            }
        }

        private void HandleMovementAnimation(float deltaTime)
        {
            // Locomotion animation only plays in Default, or for strafe-attack units, which move
            // while attacking. Other attack states keep their attack animation.
            if (canStrafeAttack || CurrentCharacterState == CharacterState.Default)
            {
                inCombatTimer += deltaTime;
                if (Motor.GroundingStatus.IsStableOnGround)
                {
                    if (Motor.Velocity.magnitude > 0.05f)
                    {
                        // The vertical part of velocity is removed before it is split into forward
                        // and right components.
                        Vector3 tmpFlatVelocity = Motor.Velocity - Vector3.up * Vector3.Dot(Motor.Velocity, Vector3.up);

                        float tmpForwardDot = Vector3.Dot(tmpFlatVelocity, Motor.CharacterForward);
                        float tmpRightDot = Vector3.Dot(Vector3.Cross(Vector3.up, Motor.CharacterForward), tmpFlatVelocity);
                        if (tmpForwardDot > 0.707f)
                        {
                            // The animation is picked by speed, with a small tolerance above each
                            // threshold. Above jog speed plays Run, above walk speed plays Jog,
                            // and anything else plays Walk.
                            if (Motor.Velocity.magnitude > jogSpeed + speedTolerance)
                                myAnimator.Animate(AnimationState.Run, Motor.Velocity.magnitude, defaultCrossfadeTime);
                            else if (Motor.Velocity.magnitude > walkSpeed + speedTolerance)
                                myAnimator.Animate(AnimationState.Jog, Motor.Velocity.magnitude, defaultCrossfadeTime);
                            else
                                myAnimator.Animate(AnimationState.Walk, Motor.Velocity.magnitude, defaultCrossfadeTime);
                        }
                        else if (tmpForwardDot < -0.707f)
                        {
                            if (canBackstep)
                                myAnimator.Animate(AnimationState.StrafeBack, Motor.Velocity.magnitude / jogSpeed, defaultCrossfadeTime);
                            else
                                myAnimator.Animate(AnimationState.Jog, Motor.Velocity.magnitude, defaultCrossfadeTime);
                        }
                        else if (tmpRightDot > 0)
                        {
                            if (canStrafe)
                                myAnimator.Animate(AnimationState.StrafeRight, Motor.Velocity.magnitude / jogSpeed, defaultCrossfadeTime);
                            else
                                myAnimator.Animate(AnimationState.Jog, Motor.Velocity.magnitude, defaultCrossfadeTime);
                        }
                        else
                        {
                            if (canStrafe)
                                myAnimator.Animate(AnimationState.StrafeLeft, Motor.Velocity.magnitude / jogSpeed, defaultCrossfadeTime);
                            else
                                myAnimator.Animate(AnimationState.Jog, Motor.Velocity.magnitude, defaultCrossfadeTime);
                        }
                        // Returning skips the fall-through at the end, so exactly one animation is
                        // requested per frame.
                        return;
                    }
                    else if (canStrafeAttack)
                    {
                        // A stationary strafe-attack unit waits until the attack animation reaches
                        // its crossfade point before idling, so the attack plays out.
                        if (stateTimer >= stateDuration - crossfadeTime)
                        {
                            // The combat idle plays while aiming, within inCombatDuration of the
                            // last Attack call, or while ThirdPersoncam.ControledAi.EnemyDistance
                            // is below awareRange.
                            if ((camDistRatio > 0f || inCombatTimer < inCombatDuration || ThirdPersoncam.ControledAi.EnemyDistance < awareRange))
                            {
                                myAnimator.Animate(AnimationState.IdleCombat, 1f, defaultCrossfadeTime);
                            }
                            else
                            {
                                myAnimator.Animate(AnimationState.Idle, 1f, defaultCrossfadeTime);
                            }
                            return;
                        }
                    }
                    else if ((camDistRatio > 0f || inCombatTimer < inCombatDuration || ThirdPersoncam.ControledAi.EnemyDistance < awareRange))
                    {
                        myAnimator.Animate(AnimationState.IdleCombat, 1f, defaultCrossfadeTime);
                        return;
                    }
                    else
                    {
                        myAnimator.Animate(AnimationState.Idle, 1f, defaultCrossfadeTime);
                    }
                }
                else
                {
                    // Any time the character is off stable ground, Falling plays, whatever its
                    // speed.
                    myAnimator.Animate(AnimationState.Falling, 1f, defaultCrossfadeTime);
                }
            }
        }

        public void CombatCameraUpdate(Vector3 camPos, Vector3 camForward, float camDistRatio)
        {
            // These values feed the aim point used in StandardUpdate and UpdateRotation.
            camPosition = camPos;
            this.camForward = camForward;
            this.camDistRatio = camDistRatio;
            myIK.CameraUpdate(camDistRatio, camForward, Motor.CharacterForward);
            myCombatController.CombatCameraUpdate(camPos, camForward);
        }

        public void Attack(bool click)
        {
            // Any attack input counts as combat for the idle choice, even if no attack starts.
            inCombatTimer = 0;
            // Full-auto units attack while the button is held. Others need a click.
            if (fullAuto || click)
            {
                switch (CurrentCharacterState)
                {
                    case CharacterState.Default:
                        {
                            if (canStrafeAttack)
                            {
                                // Strafe-attack units are gated by attackTimer against attack
                                // length plus cooldown, and start the attack directly without a
                                // state change. Other units are gated by stateTimer against
                                // cooldown plus crossfade.
                                if (attackTimer < attackDuration + attackCooldown)
                                    break;
                                else
                                    myCombatController.StartAttack();
                            }
                            else if (stateTimer < attackCooldown + crossfadeTime)
                                break;
                            // Resetting attackTimer and arming playSound starts the damage timing
                            // in StandardUpdate.
                            attackTimer = 0f;
                            playSound = true;

                            if (canStrafeAttack)
                            {
                                // A strafe attack while moving plays no attack animation, but its
                                // damage and sound still happen through StandardUpdate. Standing
                                // still plays the attack animation and restarts stateTimer.
                                if (_moveInputVector != Vector3.zero)
                                    break;
                                else
                                {
                                    stateDuration = myAnimator.Animate(attackDuration, AnimationState.Attack, crossfadeTime);
                                    stateTimer = 0f;
                                    break;
                                }
                            }
                            else if (canChargeAttack && moveAxisForward > 0f && MaxStableMoveSpeed == runSpeed)
                            {
                                TransitionToState(CharacterState.ChargeAttack);
                                stateDuration = myAnimator.Animate(chargeAttackDuration, AnimationState.ChargeAttack, crossfadeTime);
                                stateTimer = 0f;
                                break;
                            }
                            else
                            {
                                TransitionToState(CharacterState.Attack);
                                stateDuration = myAnimator.Animate(attackDuration, AnimationState.Attack, crossfadeTime);
                                stateTimer = 0f;
                                break;
                            }
                        }
                    case CharacterState.Attack:
                        {
                            // Chaining from Attack is allowed only for units with no cooldown,
                            // once the current attack's duration has passed. It re-enters a state,
                            // which calls StartAttack again.
                            if (attackCooldown == 0f && stateTimer > attackDuration)
                            {
                                attackTimer = 0f;
                                playSound = true;
                                if (canChargeAttack && moveAxisForward > 0f && MaxStableMoveSpeed == runSpeed)
                                {
                                    TransitionToState(CharacterState.ChargeAttack);
                                    stateDuration = myAnimator.Animate(chargeAttackDuration, AnimationState.ChargeAttack, crossfadeTime);
                                    stateTimer = 0f;
                                }
                                else
                                {
                                    TransitionToState(CharacterState.Attack);
                                    stateDuration = myAnimator.Animate(attackDuration, AnimationState.Attack, crossfadeTime);
                                    stateTimer = 0f;
                                }
                            }
                            break;
                        }
                }
            }
        }

        private void PlayAttackStuff()
        {
            // playSound is cleared at the end in every case, so this runs its effects once per
            // attack even though StandardUpdate calls it each frame.
            if (playSound)
            {
                if (hasMuzzleFlash)
                {
                    doMuzzleFlash = true;
                    muzzFlashCounter = 0;
                    // Starting muzzFlashTimer at burstDelay makes the next LateUpdate show the
                    // first flash at once.
                    muzzFlashTimer = burstDelay;
                }
                // An out-of-range library index plays no sound.
                if (soundLibrary < ExamplePlayer.threadManager.AllSoundLibraries.Length)
                {
                    if (useDefaultAttackSound)
                    {                    
                        attackSource.volume = swingVolume;
                        // The pitch varies randomly between 0.9 and 1.1 at normal time scale. The
                        // spread shrinks as Time.timeScale drops.
                        attackSource.pitch = 0.9f + (UnityEngine.Random.value * 0.2f * Time.timeScale);
                        attackSource.PlayOneShot(defaultAttackSound);
                    }
                    else if (ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].SwingFire.Length > 0)
                    {                    
                        attackSource.volume = 1f;
                        attackSource.pitch = 0.9f + (UnityEngine.Random.value * 0.2f * Time.timeScale);
                        // A random clip is drawn from the library's SwingFire list. Units with no
                        // projectile use the default swing sound at swingVolume instead.
                        attackSource.PlayOneShot(ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].SwingFire[rnd.Next(ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].SwingFire.Length)]);
                    }
                }
            }
            playSound = false;
        }

        private void PlayCheerSound()
        {
            if (soundLibrary < ExamplePlayer.threadManager.AllSoundLibraries.Length && ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].IdleDialog.Length > 0)
            {                
                cheerSource.clip = ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].IdleDialog[rnd.Next(ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].IdleDialog.Length)];
                // Pitch follows the time scale plus the library's pitch offset. For example, at
                // timeScale 1 and PitchAdd 0.2 the pitch is 1.2.
                cheerSource.pitch = Time.timeScale + cheerPitchAdd;
                cheerSource.Play();
            }
        }

        public void CharacterDeath()
        {
            // This guard makes repeated death calls harmless, so the death animation and IK death
            // run only once.
            if (CurrentCharacterState != CharacterState.Dead)
            {
                TransitionToState(CharacterState.Dead);
            }
        }

        private void ApplyUnitStats(Army army)
        {
            // The enemy awareness range for the combat idle is the attack range plus 50 units.
            awareRange = 50.0f + army.AttackRange;
            // Charge attacks are only enabled when the charge reaches farther than the normal
            // attack.
            canChargeAttack = army.ChargeAttackRange > army.AttackRange;
            canStrafeAttack = army.FireStrafe;
            jogSpeed = army.JogSpeed;
            runSpeed = army.RunSpeed;
            walkSpeed = army.WalkSpeed;
            fullAuto = army.AttackSpeed <= 0.2f;
            if (canStrafeAttack)
                attackDuration = army.AttackSpeed;
            else
                attackDuration = army.AttackSpeed;
            // The crossfade is capped at 10% of the attack. For example, AttackSpeed 1 gives 0.1,
            // while AttackSpeed 5 keeps the default 0.3.
            crossfadeTime = Mathf.Min(defaultCrossfadeTime, (attackDuration * 0.1f));
            attackRange = army.AttackRange;
            attackCooldown = army.AttackBreakTime * 0.5f;
            // Both timers are preset past their gates, so the first attack can start immediately
            // after possession.
            attackTimer = attackDuration + attackCooldown;
            stateTimer = attackCooldown + crossfadeTime;
            chargeAttackDuration = army.ChargeAttackSpeed;
            fireAmount = army.BurstCount;
            burstDelay = army.BurstDelay;
            soundLibrary = army.SoundLibrary;
            if (soundLibrary < ExamplePlayer.threadManager.AllSoundLibraries.Length)
                cheerPitchAdd = ExamplePlayer.threadManager.AllSoundLibraries[soundLibrary].PitchAdd;
            vehicleUp = Vector3.up;
            turretForward = transform.forward;
            // Movement starts at jog speed. Sprint, Walk and Jog change it later.
            MaxStableMoveSpeed = jogSpeed;
            damageTimeNormalized = army.DamageTimeNormalize;
        }

        private void Sprint()
        {
            // Sprinting is refused during an attack and for one default crossfade after it, so
            // attack recovery happens at jog speed.
            if (attackTimer < attackDuration + defaultCrossfadeTime)
            {
                MaxStableMoveSpeed = jogSpeed;
            }
            else
            {
                // In normal camera mode, any forward or backward input allows running. In aim mode
                // (camDistRatio above 0), only forward input does.
                if(Mathf.Abs(moveAxisForward) > 0f && camDistRatio == 0f)
                {                    
                    MaxStableMoveSpeed = runSpeed;                   
                }
                else if(moveAxisForward > 0f)
                {
                    MaxStableMoveSpeed = runSpeed;
                }
                else 
                {
                    MaxStableMoveSpeed = jogSpeed;
                }
            }
        }

        private void Walk()
        {
            // Crouching switches to this speed in SetInputs.
            MaxStableMoveSpeed = walkSpeed;
        }

        private void Jog()
        {
            MaxStableMoveSpeed = jogSpeed;
        }
    }
}
