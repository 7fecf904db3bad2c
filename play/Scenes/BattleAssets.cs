/*
 * Builds, inside one EngineHost.Asset call, the battle's two compute shaders and a ThreadManager
 * object filled with sound: two sound libraries, hit and music clip sets, looped river and lake
 * sources, and three god powers, each with its own projectile settings. Every clip comes from
 * Art.Sound with a set length.
 */
using UnityEngine;

namespace Play
{
    // The battle's assets: the grid's compute shaders and the sound-library prefab (a ThreadManager
    // holding the sound libraries, music, river and lake clips, and the god powers with their
    // projectiles).
    public static class BattleAssets
    {
        public static ComputeShader NavGpu, LiquidPhysics;
        public static ThreadManager SoundLibrary;

        public static void Build()
        {
            EngineHost.Asset(() =>
            {
                NavGpu = new ComputeShader("NavGpu");
                LiquidPhysics = new ComputeShader("LiquidPhysics");
                SoundLibrary = new GameObject("SoundLibrary").AddComponent<ThreadManager>();
                SoundLibrary.AllSoundLibraries = new[] { Library("Swords"), Library("Archers") };
                SoundLibrary.ArrowHit = Clips("ArrowHit", 2, 0.5f);
                SoundLibrary.BulletHit = Clips("BulletHit", 2, 0.5f);
                SoundLibrary.HitBlockSounds = Clips("HitBlock", 2, 0.5f);
                // Three songs of 120 seconds each. Every set is numbered from 1, as in Song1 to
                // Song3.
                SoundLibrary.MusicPlaylist = Clips("Song", 3, 120);
                SoundLibrary.RiverSounds = new AudioSource[4];
                // Four looped river sources, River1 to River4, plus Lake below, each with a
                // 30-second clip and with SoundLibrary's transform given as parent.
                for (int i = 0; i < 4; i++)
                {
                    SoundLibrary.RiverSounds[i] = Source("River" + (i + 1), SoundLibrary.transform, 30);
                }
                SoundLibrary.Lake = Source("Lake", SoundLibrary.transform, 30);
                // Meteor and Lightning start unlocked and Plague locked; only Lightning is a beam.
                SoundLibrary.Powers = new[] { Power("Meteor", true, false), Power("Lightning", true, true), Power("Plague", false, false) };
                return 0;
            });
        }

        public static AudioSource Source(string name, Transform parent, float seconds)
        {
            AudioSource source = Scenes.Object(name, parent).AddComponent<AudioSource>();
            // The clip takes the object's name and loops.
            source.clip = Art.Sound(name, seconds);
            source.loop = true;
            return source;
        }

        static AudioClip[] Clips(string name, int count, float seconds)
        {
            AudioClip[] clips = new AudioClip[count];
            for (int i = 0; i < count; i++)
            {
                clips[i] = Art.Sound(name + (i + 1), seconds);
            }
            return clips;
        }

        static ThreadManager.SoundSection Library(string name)
        {
            ThreadManager.SoundSection s = new ThreadManager.SoundSection();
            s.LibraryName = name;
            // Each library holds five sets of two clips, named like SwordsIdle1 and SwordsIdle2.
            s.IdleDialog = Clips(name + "Idle", 2, 2);
            s.AttackDialog = Clips(name + "Attack", 2, 1);
            s.SwingFire = Clips(name + "Swing", 2, 0.5f);
            s.HitMelee = Clips(name + "Hit", 2, 0.5f);
            s.DeathSounds = Clips(name + "Death", 2, 1.5f);
            return s;
        }

        static ThreadManager.GodPower Power(string name, bool unlocked, bool beam)
        {
            ThreadManager.GodPower power = new ThreadManager.GodPower();
            power.GodPowerName = name;
            power.Unlocked = unlocked;
            power.Projectile = new GameObject(name).AddComponent<ProjectileSettings>();
            // Takes Prefabs.ProjectileCompute as it stands when this runs, so Prefabs.Build must
            // have set it first for the powers to get a shader.
            power.Projectile.ProjectileShader = Prefabs.ProjectileCompute;
            power.Projectile.CamProjDamage = 500;
            power.Projectile.SplashDamageOnHit = true;
            power.Projectile.BeamProjectile = beam;
            return power;
        }
    }
}
