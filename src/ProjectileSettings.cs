using System.Collections.Generic;
using UnityEngine;

// One kind of projectile or particle (arrows, bullets, blood, god powers). Armies size its pool and
// bind ProjectilesAdd, the buffer their AI kernel appends new shots to, counted in the CounterSlot
// entry of the army counters. Shots fired from the CPU (the possessed character, or the camera when
// this is the chosen god power) are kept in CpuShots, each with its launch time.
public class ProjectileSettings : MonoBehaviour
{
    public static ComputeShader ProjectileCompute;

    public struct CpuShot
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public int Damage;
        public int ShooterId;
        public float LaunchTime;
    }

    public ComputeShader ProjectileShader;
    public float BloodSplatAdd;
    public float BloodVolumeAdd;
    public bool SplashDamageOnHit;
    public float CamProjSpeed = 60f;
    public int CamProjDamage = 100;
    public bool BeamProjectile;
    public float BeamDistance = 100f;
    [HideInInspector] public bool CameraFireTest;
    [HideInInspector] public int PoolCount;
    [HideInInspector] public int CounterSlot;
    [System.NonSerialized] public ComputeBuffer ProjectilesAdd;
    [System.NonSerialized] public List<CpuShot> CpuShots = new List<CpuShot>();

    // Position, velocity, damage, shooter and launch time: 9 values of 4 bytes.
    private const int ShotStride = 36;
    private int capacity;

    private void Awake()
    {
        if (ProjectileShader != null)
        {
            ProjectileCompute = ProjectileShader;
        }
        CounterSlot = Army.GetCountSlot();
        Grow(Mathf.Max(1, PoolCount));
    }

    private void Update()
    {
        // Armies add to PoolCount as they start, so the buffer grows to the final pool.
        if (PoolCount > capacity)
        {
            Grow(PoolCount);
        }
        if (CameraFireTest && !ThirdPersoncam.AiPossesed && !FlyCam.Rts && Input.GetKeyDown(KeyCode.Mouse0))
        {
            Camera cam = Camera.main;
            if (cam)
            {
                FireProjectileCpu(cam.transform.position, cam.transform.forward, CamProjDamage, CamProjSpeed, 100f, 1, 0f, -1);
            }
        }
    }

    // Accuracy is a percentage, as for armies: 80 spreads each shot by up to 0.2 of its direction.
    // A burst fires burstCount shots, burstDelay seconds apart.
    public void FireProjectileCpu(Vector3 position, Vector3 direction, int damage, float speed, float accuracy, int burstCount, float burstDelay, int shooterId)
    {
        float spread = (100f - accuracy) * 0.01f;
        int count = Mathf.Max(1, burstCount);
        for (int i = 0; i < count; i++)
        {
            Vector3 offset = new Vector3(Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f) * (2f * spread);
            CpuShot shot = new CpuShot();
            shot.Position = position;
            shot.Velocity = (direction.normalized + offset).normalized * speed;
            shot.Damage = damage;
            shot.ShooterId = shooterId;
            shot.LaunchTime = Time.time + i * burstDelay;
            CpuShots.Add(shot);
        }
    }

    private void Grow(int count)
    {
        if (ProjectilesAdd != null)
        {
            ProjectilesAdd.Release();
        }
        ProjectilesAdd = new ComputeBuffer(count, ShotStride);
        capacity = count;
    }

    private void OnDestroy()
    {
        if (ProjectilesAdd != null)
        {
            ProjectilesAdd.Release();
            ProjectilesAdd = null;
        }
    }
}
