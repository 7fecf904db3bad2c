/*
 * Drives the game through scripted engine commands (scene loads, clicks, keys, axes and frame
 * steps) to check possessing a battle unit. Pressing F builds a player character at the unit's
 * spot with a HUD and its own camera, and pressing F again tears them down. Each test starts from
 * Battle(). It then reads state through static managers such as ThirdPersoncam and ThreadManager,
 * and through Inspector path strings. The tests cover movement and camera input, melee rays and
 * ranged shots, death and its delayed release, skipping dead units, crouch clearance, and a fresh
 * HUD after a death. Most tests end by asserting that the engine host recorded no exceptions.
 */
using System;
using KinematicCharacterController.Examples;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PossessionTests : EngineTest
    {
        // A battle from the menu: swordsmen (team 1) and archers (team 2), the camera over the swordsmen.
        void Battle()
        {
            // The flag is reset first so the menu opens in the state that the following clicks
            // expect. Both rows get 100 units. The 40 frames let the armies spawn before any test
            // reads them.
            Run("set BattleMenu.DidBattle false", "scene MenuMain", "click Canvas/Intro/Close", "click Canvas/Title/Battle", "click Canvas/Setup/AddArmy",
                "select Canvas/Setup/Rows/Row1(Clone)/Team 1", "select Canvas/Setup/Rows/Row1(Clone)/Category 1",
                "type Canvas/Setup/Rows/Row1/Amount 100", "type Canvas/Setup/Rows/Row1(Clone)/Amount 100",
                "click Canvas/Setup/StartBattle", "frames 40");
        }

        /// <summary>
        /// This is an expression-bodied property, so each read calls Get again rather than holding
        /// an object that possession may destroy.
        /// </summary>
        static ExamplePlayer Player => Get<ExamplePlayer>("ExamplePlayer");

        /// <summary>
        /// Paths take the form "object Component.member...", and the value comes back as a string,
        /// which is why later checks compare against strings such as "True".
        /// </summary>
        static string Value(string path) => Inspector.Get(path);

        // Runs frames until the possessed character's attack sound starts.
        void UntilAttackSound()
        {
            // Only a change in the count matters, not its value. The loop stops after 120 frames,
            // so a sound that never plays fails the later assertions instead of hanging the test.
            string count = Value("ExamplePlayer ExamplePlayer.attackSource.oneShotCount");
            for (int i = 0; i < 120 && Value("ExamplePlayer ExamplePlayer.attackSource.oneShotCount") == count; i++)
            {
                Run("frames 1");
            }
        }

        [Fact]
        public void PossessKeyBuildsTheUnitsCharacterWithHudAndViewThenTearsItDown()
        {
            Battle();
            Run("key F");

            Army.GPUAi unit = ThirdPersoncam.ControledAi;
            Army army = ThreadManager.AllArmies[unit.Army];
            ExampleCharacterController character = Player.Character;
            Assert.True(ThirdPersoncam.AiPossesed);
            // Unit positions are 2D, with y holding world z, so they are lifted to (x, 0, y). With
            // precision 1 the distance must round to 0.0, which means it must be under 0.05.
            Assert.Equal(0f, Vector3.Distance(new Vector3(unit.Position.x, 0, unit.Position.y), character.transform.position), 1);
            IKTest ik = character.GetComponentInChildren<IKTest>();
            // The avatar is an instantiated copy of the army's EmptyPlayerAvatar, so its name
            // carries Unity's "(Clone)" suffix.
            Assert.Equal(army.CharacterMesh.EmptyPlayerAvatar.name + "(Clone)", ik.name);
            Assert.True(ik.ikActive);
            Assert.Equal("100 / 100", Get<Text>("ExamplePlayer/Canvas/Health/Text").text);
            Assert.Equal("Kills: 0", Get<Text>("ExamplePlayer/Canvas/Kills").text);
            Camera view = Player.CharacterCamera.Camera;
            // The character view is drawn over the main camera only if it is enabled and has a
            // higher depth.
            Assert.True(view.enabled && view.depth > Camera.main.depth);

            Run("key F");
            Assert.False(ThirdPersoncam.AiPossesed);
            Assert.Equal(-1, ThirdPersoncam.AiId);
            // The locals still hold references, but Unity's equality treats destroyed objects as
            // null, so this proves that the character and its camera were destroyed.
            Assert.True(character == null && view == null && Player.Character == null);
            Assert.False(Inspector.FindObject("ExamplePlayer/Canvas").activeSelf);
            Assert.True(Camera.main.enabled);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AxesMoveShiftRunsCtrlCrouchesCCheersMouseTurnsAndWheelZooms()
        {
            Battle();
            Run("key F");
            ExampleCharacterController character = Player.Character;
            Army army = ThreadManager.AllArmies[ThirdPersoncam.ControledAi.Army];
            Vector3 start = character.transform.position;

            // Forward progress is measured along world z and must exceed 0.5 after 30 frames.
            Run("axis Vertical 1", "frames 30");
            Assert.True(character.transform.position.z - start.z > 0.5f);
            Assert.Equal(army.JogSpeed, character.MaxStableMoveSpeed);
            Run("down LeftShift", "frames 30");
            Assert.Equal(army.RunSpeed, character.MaxStableMoveSpeed);
            // A speed above JogSpeed shows that the RunSpeed cap is actually applied to the motor,
            // not just stored.
            Assert.True(character.Motor.Velocity.magnitude > army.JogSpeed);
            // Shift and the axis are released before crouching. Crouch halves MeshRoot's y scale,
            // and standing up restores it to 1.
            Run("up LeftShift", "axis Vertical 0", "down LeftControl", "frames 2");
            Assert.Equal(0.5f, character.MeshRoot.localScale.y);
            Run("up LeftControl", "frames 2");
            Assert.Equal(1f, character.MeshRoot.localScale.y);

            Run("key C");
            Assert.Equal("True", Value("ExamplePlayer ExamplePlayer.cheerSource.isPlaying"));
            Assert.Contains("Idle", Value("ExamplePlayer ExamplePlayer.cheerSource.clip"));

            Transform cam = Player.CharacterCamera.transform;
            float yaw = cam.eulerAngles.y;
            Run("axis Mouse X 10", "frames 1");
            // DeltaAngle handles the wrap at 360, so a yaw going from 355 to 5 still counts as 10.
            // A Mouse X of 10 for one frame must turn the camera 10 degrees.
            Assert.Equal(10f, Mathf.DeltaAngle(yaw, cam.eulerAngles.y), 1);
            float distance = Vector3.Distance(cam.position, character.CameraFollowPoint.position);
            // Zooming in for 30 frames must bring the camera more than 2 units closer to the
            // follow point.
            Run("axis Mouse ScrollWheel 1", "frames 30");
            Assert.True(Vector3.Distance(cam.position, character.CameraFollowPoint.position) < distance - 2);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MeleeAttackQueuesARayAndSplashRangedFiresAShotWithAnimationSoundAndFlash()
        {
            Battle();
            // The button is held for a single frame. The 10 frames afterwards let the animator
            // reach the attack clip.
            Run("key F", "down Mouse0", "frames 1", "up Mouse0", "frames 10");
            Assert.Contains("SwordsmanAttack", Value("ExamplePlayer ExamplePlayer.Character.myAnimator.animator.m_Clip"));
            UntilAttackSound();
            // Assert.Single requires exactly one queued ray, so one click must produce one swing.
            ThreadManager.GpuRay ray = Assert.Single(ThreadManager.RayQue);
            // Third person: the swing goes along the camera's flat forward and the character stays upright facing it.
            Transform character = Player.Character.transform;
            Vector3 look = Vector3.ProjectOnPlane(Player.CharacterCamera.transform.forward, Vector3.up).normalized;
            // The ray must start within 0.1 of a point one unit above the character's feet, and
            // point within 2 degrees of the flat look direction.
            Assert.True(Vector3.Distance(character.position + Vector3.up, ray.Start) < 0.1f && Vector3.Angle(look, ray.Direction) < 2);
            Assert.True(Vector3.Angle(Vector3.up, character.up) < 2 && Vector3.Angle(look, character.forward) < 5);
            Assert.Equal(20, ray.Damage);
            Assert.Equal(0, ray.Team);
            Assert.True(ThreadManager.AllArmies[0].PlayerSplash);
            Assert.Equal("Swing (AudioClip)", Value("ExamplePlayer ExamplePlayer.attackSource.lastOneShot"));

            // Over the archers, looking down, with no spread.
            Run("key F", "set MainCamera Transform.position 500,20,250", "set MainCamera FlyCam.rotation 28,0", "frames 1");
            // Full accuracy removes spread, which keeps the shot direction steady for the line
            // check below.
            ThreadManager.AllArmies.ForEach(a => a.Accuracy = 100);
            Run("key F");
            Army archers = ThreadManager.AllArmies[ThirdPersoncam.ControledAi.Army];
            Assert.NotNull(archers.Projectile);
            Run("down Mouse0", "frames 1", "up Mouse0");
            UntilAttackSound();
            // The flash is read right after the sound starts. One more frame is then needed before
            // the shot appears in ProjectilesAdd.
            Renderer flash = Player.Character.GetComponentInChildren<IKTest>().transform.Find("MuzzleFlash").GetComponent<Renderer>();
            Assert.True(flash.enabled);
            Run("frames 1");
            ProjectileSettings.Shot[] shot = new ProjectileSettings.Shot[1];
            // The array has length 1, so only the first queued shot is copied out.
            archers.Projectile.ProjectilesAdd.GetData(shot);
            Assert.Equal(archers.Damage, shot[0].Damage);
            // The shot's line meets the camera's view ray.
            Transform view = Player.CharacterCamera.transform;
            // Two lines meet when the offset between their points has no component along the
            // normal of both directions. Here that component must stay under 0.1.
            Vector3 normal = Vector3.Cross(shot[0].Direction, view.forward).normalized;
            Assert.True(Mathf.Abs(Vector3.Dot(shot[0].Position - view.position, normal)) < 0.1f);
            Assert.Equal(ThirdPersoncam.AiId, shot[0].ShooterId);
            Assert.Contains("ArcherAttack", Value("ExamplePlayer ExamplePlayer.Character.myAnimator.animator.m_Clip"));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AtHealthZeroTheCharacterDiesAndPossessionEndsTwoSecondsLater()
        {
            Battle();
            Run("key F");
            // One frame after health is set to 0, the character is Dead and the HUD shows "0 /
            // 100".
            Run("unit " + ThirdPersoncam.AiId + " Health 0", "frames 1");
            Assert.Equal(CharacterState.Dead, Player.Character.CurrentCharacterState);
            Assert.Equal("0 / 100", Get<Text>("ExamplePlayer/Canvas/Health/Text").text);
            // The two waits bracket the release: the unit is still possessed after 111 frames and
            // released by 123, which the test name calls two seconds.
            Run("frames 110");
            Assert.True(ThirdPersoncam.AiPossesed);
            Assert.Contains("SwordsmanDeath", Value("ExamplePlayer ExamplePlayer.Character.myAnimator.animator.m_Clip"));
            Run("frames 12");
            Assert.False(ThirdPersoncam.AiPossesed);
            Assert.Null(Player.Character);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void PossessKeySkipsDeadUnitsDoesNothingInRtsAndGodPowersStayDisarmedWhilePossessed()
        {
            Battle();
            // Key 1 is pressed before possessing so that a power exists at index 0. Its
            // CameraFireTest must stay false while possessed.
            Run("key 1", "key F");
            int first = ThirdPersoncam.AiId;
            Assert.False(ThreadManager.ActivePowers[0].Projectile.CameraFireTest);
            // The first unit is released, killed, and F is pressed again. Possession must now land
            // on a different, living unit.
            Run("key F", "unit " + first + " Health 0", "key F");
            Assert.True(ThirdPersoncam.AiPossesed);
            Assert.NotEqual(first, ThirdPersoncam.AiId);
            Assert.True(ThirdPersoncam.ControledAi.Health > 0);
            // After R, the next F press must leave possession off.
            Run("key F", "key R", "key F");
            Assert.False(ThirdPersoncam.AiPossesed);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void CrouchedCharacterStandsOnlyOnceTheSpaceAboveIsClear()
        {
            Battle();
            Run("key F", "down LeftControl", "frames 2");
            GameObject roof = new GameObject("Roof");
            roof.AddComponent<BoxCollider>().size = new Vector3(2, 0.5f, 2);
            // A 2 x 0.5 x 2 box centred 1.5 above the character blocks the standing height, so
            // releasing Ctrl for 5 frames must keep the crouch scale.
            roof.transform.position = Player.Character.transform.position + Vector3.up * 1.5f;
            Run("up LeftControl", "frames 5");
            Assert.Equal(0.5f, Player.Character.MeshRoot.localScale.y);
            UnityEngine.Object.Destroy(roof);
            // Destroy is deferred to the end of the frame, so two frames are run before the
            // character can stand.
            Run("frames 2");
            Assert.Equal(1f, Player.Character.MeshRoot.localScale.y);
        }

        [Fact]
        public void AfterADeathTheNextPossessionStartsAliveWithAFreshHud()
        {
            Battle();
            Run("key F");
            // The 125 frames pass the death release, so F starts a new possession. This one must
            // begin in Default state.
            Run("unit " + ThirdPersoncam.AiId + " Health 0", "frames 125", "key F");
            Assert.Equal(CharacterState.Default, Player.Character.CurrentCharacterState);
            // 150 frames is longer than the death delay, so a leftover death timer would have
            // ended this possession and reset the HUD check.
            Run("frames 150");
            Assert.True(ThirdPersoncam.AiPossesed);
            Assert.Equal("100 / 100", Get<Text>("ExamplePlayer/Canvas/Health/Text").text);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
