using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using KinematicCharacterController.Examples;
using UnityEngine.UI;

//Player version of, and basically the manager for, KinematicCharacterController.Examples.DemoCharacter
public class ExamplePlayer : MonoBehaviour
{
    /// <summary>
    /// Static, so every ExamplePlayer shares the last value found in Start.
    /// </summary>
    public static ThreadManager threadManager;
    /// <summary>
    /// Prefab of the third person character
    /// </summary>
    public GameObject characterPrefab;

    /// <summary>
    /// Prefab of the "+x" text that shows damage on screen
    /// </summary>
    public Text damagePrefab;

    /// <summary>
    /// Layers that can be hit with an attack
    /// </summary>
    public LayerMask attackLayers;

    /// <summary>
    /// Sound clip for when the player swings
    /// </summary>
    public AudioClip swingSound;

    /// <summary>
    /// Source for attacks like sword swings, projectiles and bow shots
    /// </summary>
    private AudioSource attackSource;

    /// <summary>
    /// Player cheer source
    /// </summary>
    private AudioSource cheerSource;

    /// <summary>
    /// The possessed unit canvas that has health/player kills
    /// </summary>
    private GameObject CharacterUICanvas;


    private UIVital health;
    private Text playerKills;
    private List<UIDamage> damageList;

    private const string MouseXInput = "Mouse X";
    private const string MouseYInput = "Mouse Y";
    private const string MouseScrollInput = "Mouse ScrollWheel";
    private const string HorizontalInput = "Horizontal";
    private const string VerticalInput = "Vertical";

    private int healthMax;

    //total player damage up until now
    private int playerDamage;

    //total player damage last frame
    private int lastDamage;

    //Aspects of multiple UI elements flying off
    private Vector2 damageStartPosition = new Vector2(100, 100);
    /// <summary>
    /// Static so the nested UIDamage class can read it without an outer instance.
    /// </summary>
    private static Vector2 damageScrollSpeed = new Vector2(0, 60);

    /// <summary>
    /// How many seconds of dead body before deposited back into pool
    /// </summary>
    private float deathDuration = 2.0f;

    /// <summary>
    /// How many seconds between damage things ticking up
    /// </summary>
    private float damageTimer = 0.5f;

    /// <summary>
    /// Duration of damage/kill ticking up withou DT change
    /// </summary>
    private float damageInterval = 0.5f;

    /// <summary>
    /// Timer for how long dead body lasts
    /// </summary>
    private float deathTimer;

    private class UIVital
    {
        public Text text;
        public Image image;
    }

    /// <summary>
    /// All data for +x that spawns when player deals damage
    /// </summary>
    private class UIDamage
    {
        public Text text;
        private float timer;

        /// <summary>
        /// Seconds that "+x" text stays in place before disappearing
        /// </summary>
        private float duration = 1.5f;

        public UIDamage(Text text, int damage)
        {
            this.text = text;
            this.text.text = damage.ToString();
        }

        /// <summary>
        /// Move position up and return true if we have been active for long enough
        /// </summary>
        public bool Update(float deltaTime, int id)
        {
            text.rectTransform.anchoredPosition += damageScrollSpeed * deltaTime;
            timer += deltaTime;
            if (timer >= duration)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Player volume for swinging
    /// </summary>
    private float swingVolume = 0.4f;

    /// <summary>
    /// Source for main character controller
    /// </summary>
    public ExampleCharacterController Character { get; set; }

    /// <summary>
    /// Main player camera
    /// </summary>
    public ExampleCharacterCamera CharacterCamera { get; set; }

   
    private void Start()
    {
        // Throws if no object named THREADMANAGE exists in the scene when this starts.
        threadManager = GameObject.Find("THREADMANAGE").GetComponent<ThreadManager>();

        Cursor.lockState = CursorLockMode.Locked;


        // GetComponentInChildren returns null if there is no Canvas, and calling .gameObject on
        // that throws before the null check below.
        CharacterUICanvas = GetComponentInChildren<Canvas>().gameObject;
        if(CharacterUICanvas != null)
        {
            CharacterUICanvas.SetActive(false);

            health = new UIVital
            {
                image = CharacterUICanvas.transform.Find("Health").Find("FillBar").GetComponent<Image>(),
                text = CharacterUICanvas.transform.Find("Health").GetComponentInChildren<Text>()
            };

            playerKills = CharacterUICanvas.transform.Find("Kills").GetComponent<Text>();

        }
           
        // Each source gets its own new GameObject so it can later be parented at the possessed
        // character's head.
        attackSource = new GameObject().AddComponent<AudioSource>();
        cheerSource = new GameObject().AddComponent<AudioSource>();

        attackSource.spatialBlend = 1;
        cheerSource.spatialBlend = 1;

        attackSource.rolloffMode = AudioRolloffMode.Linear;
        cheerSource.rolloffMode = AudioRolloffMode.Linear;

        // Fully 3D with linear falloff, so these sounds can't be heard beyond 15 units.
        attackSource.maxDistance = 15;
        cheerSource.maxDistance = 15;

        attackSource.volume = swingVolume;
    }

    private void Update()
    {
        // Handle character possessing
        if (Character)
        {
            // Possession is driven by ThirdPersoncam. When it ends, the character is torn down and
            // input handling stops this frame.
            if (!ThirdPersoncam.AiPossesed)
            {
                PossessUnitStop();
                return;
            }

            //Only handle camera input if we are actually controling a character
            HandleCameraInput();
            HandleCharacterInput();
            HandlePossessionUI(Time.deltaTime);
        }

        else if (ThirdPersoncam.AiPossesed)
        {
            if (!Character)
            {
                // Builds the controllable character the first frame possession starts.
                PossessUnit(ThirdPersoncam.ControledAi);
            }
        }
    }

    /// <summary>
    /// Handles camera movement
    /// </summary>
    private void HandleCameraInput()
    {
        float mouseLookAxisUp = Input.GetAxisRaw(MouseYInput);
        float mouseLookAxisRight = Input.GetAxisRaw(MouseXInput);
        Vector3 lookInputVector = new Vector3(mouseLookAxisRight, mouseLookAxisUp, 0f);

        // Input for zooming the camera
        float scrollInput = 0;
        // Negated so the scroll direction matches the camera's zoom direction.
        scrollInput = -Input.GetAxis(MouseScrollInput);

        CharacterCamera.UpdateWithInput(Time.deltaTime, scrollInput, lookInputVector, Character.turretForward);
    }

    /// <summary>
    /// Handles movement and attacks
    /// </summary>
    private void HandleCharacterInput()
    {
        PlayerCharacterInputs characterInputs = new PlayerCharacterInputs();


        // Build the CharacterInputs struct
        characterInputs.MoveAxisForward = Input.GetAxisRaw(VerticalInput);
        characterInputs.MoveAxisRight = Input.GetAxisRaw(HorizontalInput);
        characterInputs.CameraRotation = CharacterCamera.Camera.transform.rotation;


        // Crouch uses press and release edges, while sprint sends the held state each frame plus
        // the release edge.
        characterInputs.CrouchDown = Input.GetKeyDown(KeyCode.LeftControl);
        characterInputs.CrouchUp = Input.GetKeyUp(KeyCode.LeftControl);

        characterInputs.sprintDown = Input.GetKey(KeyCode.LeftShift);
        characterInputs.sprintUp = Input.GetKeyUp(KeyCode.LeftShift);

        characterInputs.cheer = Input.GetKeyDown(KeyCode.C);


        Character.SetInputs(ref characterInputs);



        // Handle attacking
        if (Input.GetKey(KeyCode.Mouse0))
        {
            // Called every frame the button is held. The argument tells the controller whether
            // this is the first frame of the press.
            Character.Attack(Input.GetKeyDown(KeyCode.Mouse0));
        }

        Character.StandardUpdate();

        //Update possession timer for dead body
        if (ThirdPersoncam.ControledAi.Health <= 0)
        {
            // Called every frame while health is zero or below. Possession ends after
            // deathDuration seconds, which tears the character down next Update.
            Character.CharacterDeath();
            deathTimer += Time.deltaTime;
            if(deathTimer >= deathDuration)
            {
                ThirdPersoncam.AiPossesed = false;
            }
        }

    }

    private void HandlePossessionUI(float deltaTime)
    {
       

        //Update health and total damage on screen
        health.image.fillAmount = (float)ThirdPersoncam.ControledAi.Health / (float)healthMax;
        health.text.text = ThirdPersoncam.ControledAi.Health + " / " + healthMax;


        playerKills.text = "Kills: " + ThreadManager.PlayerKillsTotal;

        //Update floating kill numbers
        damageTimer += deltaTime;
        // The total is sampled at most once per interval. A new hit restarts the timer, so one
        // "+x" popup covers all damage added since the last sample.
        if(damageTimer > damageInterval)
        {
            playerDamage = ThreadManager.PlayerDamageTotal;
            //If we did damage this frame (going from damageInterval (0.5 seconds by default) seconds with the same value to a larger value):
            if (playerDamage > lastDamage)
            {
                damageTimer = 0;

                Text newText = Instantiate(damagePrefab);
                newText.transform.SetParent(CharacterUICanvas.transform);
                newText.rectTransform.anchoredPosition = damageStartPosition;

                damageList.Add(new UIDamage(newText, playerDamage - lastDamage));
            }

            lastDamage = playerDamage;
        }


        // Iterates backwards so RemoveAt doesn't skip the next element.
        for(int i = damageList.Count - 1; i > -1; i--)
        {
            //Destroy the ui element if it has been around long enough
            if (damageList[i].Update(deltaTime, i))
            {
                Destroy(damageList[i].text.gameObject);
                damageList.RemoveAt(i);
            }
        }

    }

  

    /// <summary>
    /// Sets up the possessed unit to be controlled
    /// </summary>
    /// <param name="posAI">AI to start possessing</param>
    private void PossessUnit(Army.GPUAi posAI)
    {
        //Setup character object
        Character = Instantiate(characterPrefab).GetComponent<ExampleCharacterController>();
        // The motor and the transform are both set, so the physics state and the visible position
        // agree from the first frame.
        Character.Motor.SetPositionAndRotation(ThirdPersoncam.PossesedAiStartPosition, Quaternion.identity, true);
        Character.transform.position = ThirdPersoncam.PossesedAiStartPosition;
        // The local collision grid now follows the possessed character instead of the main camera.
        ThreadManager.LocalPlayerCollision.GetComponent<TestGridToCpu>().ObjectFollow = Character.transform;

        //Create player's 3D model
        GameObject createdMesh = Instantiate(ThreadManager.AllArmies[posAI.Army].CharacterMesh.EmptyPlayerAvatar);
        createdMesh.transform.SetParent(Character.transform);
        createdMesh.transform.localPosition = Vector3.zero;

        //Destroy the avatar's existing ik script (if it exists)
        IKTest createdMeshik = createdMesh.GetComponent<IKTest>();
        if (createdMeshik)
        {
            // Any IKTest on the avatar prefab is replaced by a fresh one, initialized below with
            // this possession's settings.
            Destroy(createdMesh.GetComponent<IKTest>());
        }

        //Data of army we are possessing into
        Army currentArmy = ThreadManager.AllArmies[posAI.Army];

        //Data of new character we are possessing
        CharacterSetup3 avatarSettings = currentArmy.CharacterMesh.GetComponent<CharacterSetup3>();

        //Create ik of new character
        createdMeshik = createdMesh.AddComponent<IKTest>();



        // Bones are matched by name because the instantiated avatar has its own copies of the
        // template's transforms.
        Transform[] allChildren = createdMesh.GetComponentsInChildren<Transform>();

        Transform CameraFollowPoint = null;

        //First person camera head control positions
        if (avatarSettings.PlayerCameraSettings.FpsAlternateHeadPosition != null)
        {
            foreach (Transform child in allChildren)
            {
                if (child.name == avatarSettings.PlayerCameraSettings.FpsAlternateHeadPosition.name)
                {
                    CameraFollowPoint = child;
                    break;
                }
            }
        }
        else if (ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone != null)
        {
            foreach (Transform child in allChildren)
            {
                if (child.name == ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone.name)
                {
                    CameraFollowPoint = child;
                    break;
                }
            }
        }

        //Get camera of the character
        CharacterCamera = Character.GetComponentInChildren<ExampleCharacterCamera>();

        //Get character follow point of new avatar
        CharacterCamera.SetFollowTransform(Character.CameraFollowPoint, Character, 0.5f + currentArmy.GridSpace - 1);


        CharacterCamera.IgnoredColliders.Clear();
        CharacterCamera.IgnoredColliders.AddRange(Character.GetComponentsInChildren<Collider>());

        //Setup ik
        createdMeshik.Initialize(Character.CameraFollowPoint, CameraFollowPoint, avatarSettings.PlayerCameraSettings, CharacterCamera, avatarSettings.GetComponent<CharacterRenderer3>().FourLegs, currentArmy.Projectile != null);

        //Place audiosource at head
        bool useBaseY = false;
        //If we couldnt find a camera follow point then use normal head position
        if (CameraFollowPoint == null)
        {
            // With no head found, the sources fall back to the character follow point, and the
            // motor is passed null instead of a head.
            useBaseY = true;
            CameraFollowPoint = Character.CameraFollowPoint;
        }


        attackSource.transform.SetParent(Character.transform);
        cheerSource.transform.SetParent(Character.transform);


        // The audio sits at head height, measured in world space at this moment, 0.2 forward of
        // the character.
        attackSource.transform.localPosition = new Vector3(0, CameraFollowPoint.transform.position.y - Character.transform.position.y, 0.2f);
        cheerSource.transform.localPosition = new Vector3(0, CameraFollowPoint.transform.position.y - Character.transform.position.y, 0.2f);

        // For four-legged avatars the head bone replaces an alternate FP position, but only for
        // what is passed to the motor. The audio has already been placed.
        if (avatarSettings.GetComponent<CharacterRenderer3>().FourLegs && ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone != null)
        {
            foreach (Transform child in allChildren)
            {
                if (child.name == ThreadManager.AllArmies[posAI.Army].CharacterMesh.MeshData.HeadBone.name)
                {
                    CameraFollowPoint = child;
                    break;
                }
            }
        }

        //Setup UI
        deathTimer = 0;
        healthMax = ThreadManager.AllArmies[posAI.Army].MaxHealth;
        // Starting from the current global total means damage dealt before this possession never
        // makes a popup.
        playerDamage = ThreadManager.PlayerDamageTotal;
        lastDamage = playerDamage;
        CharacterUICanvas.SetActive(true);
        // A new list each possession. The popups destroyed at stop stay in the old list, which
        // this replaces.
        damageList = new List<UIDamage>();

        //Pass in settings to actual character motor
        Character.PossessUnit(CharacterCamera, currentArmy, avatarSettings, createdMesh, useBaseY ? null : CameraFollowPoint, ThirdPersoncam.AiId, attackSource, cheerSource, swingSound, attackLayers);
    }

    private void PossessUnitStop()
    {
        ThreadManager.LocalPlayerCollision.GetComponent<TestGridToCpu>().ObjectFollow = Camera.main.transform;

        // The sources are unparented first so they survive the character being destroyed.
        attackSource.transform.SetParent(null);
        cheerSource.transform.SetParent(null);

        Destroy(Character.gameObject);
        if(Character != null)
        {
            Character = null;
        }

        // StopPossession is called before the reference is cleared, so the camera must still exist
        // at this point.
        CharacterCamera.StopPossession();
        if(CharacterCamera != null)
        {
            CharacterCamera = null;
        }

        //Stop possessed canvas from UI spam
        for (int i = 0; i < damageList.Count; i++)
        {
            Destroy(damageList[i].text.gameObject);
        }

        // The canvas is hidden, so leftover popups can't be drawn until the next possession.
        CharacterUICanvas.SetActive(false);
    }
}
