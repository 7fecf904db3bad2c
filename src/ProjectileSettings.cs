using System.Collections.Generic;
using UnityEngine;

// One kind of projectile or particle (arrows, bullets, blood, god powers). The army kernels append
// new shots to ProjectilesAdd and count them in the CounterSlot entry of KillCounts; each frame the
// projectile pass takes them into the pool, whose size the armies add up in PoolCount. Shots fired
// from the CPU (the possessed character, or the camera while this is the chosen god power) are
// queued and handed over the same way when their time comes.
public class ProjectileSettings : MonoBehaviour
{
    public static ComputeShader ProjectileCompute;

    // 52 bytes, the stride Army gives its own add buffer. State is the flight state the projectile
    // pass keeps; it is zero for a new shot.
    public struct Shot
    {
        public Vector3 Position;
        public Vector3 Direction;
        public float Speed;
        public int Damage;
        public int ShooterId;
        public Vector4 State;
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

    private ComputeBuffer pool;
    private List<(float time, Shot shot)> queued = new List<(float time, Shot shot)>();

    private void Awake()
    {
        if (ProjectileShader != null)
        {
            ProjectileCompute = ProjectileShader;
        }
        ProjectilesAdd = new ComputeBuffer(1000, 52);
    }

    // Slots are reserved once the battle's ThreadManager has set where they start.
    private void Start()
    {
        CounterSlot = Army.GetCountSlot();
    }

    private void Update()
    {
        if (CameraFireTest && Input.GetKeyDown(KeyCode.Mouse0))
        {
            Transform cam = Camera.main.transform;
            FireProjectileCpu(cam.position, cam.forward, CamProjDamage, CamProjSpeed, 100f, 1, 0f, -1);
        }
        if (pool == null || pool.count < PoolCount)
        {
            if (pool != null)
            {
                pool.Release();
            }
            pool = new ComputeBuffer(Mathf.Max(1, PoolCount), 52);
        }

        // The pass takes the shots counted in the slot into the pool, clears the count and flies
        // the pool; kernel 6 writes the hits into the damage grid NavGrid binds as DamageArea.
        ProjectileCompute.SetBuffer(0, "ProjectilesAdd", ProjectilesAdd);
        ProjectileCompute.SetBuffer(0, "Projectiles", pool);
        ProjectileCompute.SetBuffer(0, "KillCounts", Army.KillCounts);
        ProjectileCompute.SetInt("CounterSlot", CounterSlot);
        ProjectileCompute.SetFloat("BloodSplatAdd", BloodSplatAdd);
        ProjectileCompute.SetFloat("BloodVolumeAdd", BloodVolumeAdd);
        ProjectileCompute.SetFloat("delta", Time.deltaTime);
        ProjectileCompute.Dispatch(0, Mathf.CeilToInt(pool.count / 64f), 1, 1);
        ProjectileCompute.SetBuffer(6, "Projectiles", pool);
        ProjectileCompute.SetBuffer(6, "ai", Army.AllAi);
        ProjectileCompute.SetBuffer(6, "LocalAi", ThreadManager.LocalAiBuffer);
        ProjectileCompute.SetBuffer(6, "LocalCount", ThreadManager.LocalCounter);
        ProjectileCompute.Dispatch(6, Mathf.CeilToInt(pool.count / 64f), 1, 1);

        // Shots due now go to the front of the emptied add buffer and are counted, so the next
        // pass takes them with the ones the armies append.
        List<Shot> due = new List<Shot>();
        for (int i = 0; i < queued.Count && due.Count < ProjectilesAdd.count;)
        {
            if (queued[i].time <= Time.time)
            {
                due.Add(queued[i].shot);
                queued.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        if (due.Count > 0)
        {
            ProjectilesAdd.SetData(due);
            Army.KillCounts.SetData(new[] { due.Count }, 0, CounterSlot, 1);
        }
    }

    // Accuracy is a percentage, as for armies: 80 turns each shot by up to 0.2 of its direction.
    public void FireProjectileCpu(Vector3 position, Vector3 direction, int damage, float speed, float accuracy, int burstCount, float burstDelay, int shooterId)
    {
        float spread = (100f - accuracy) * 0.01f;
        for (int i = 0; i < Mathf.Max(1, burstCount); i++)
        {
            Vector3 offset = new Vector3(Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f) * (2f * spread);
            Shot shot = new Shot();
            shot.Position = position;
            shot.Direction = (direction.normalized + offset).normalized;
            shot.Speed = speed;
            shot.Damage = damage;
            shot.ShooterId = shooterId;
            queued.Add((Time.time + i * burstDelay, shot));
        }
    }

    private void OnDestroy()
    {
        ProjectilesAdd.Release();
        if (pool != null)
        {
            pool.Release();
        }
    }
}
