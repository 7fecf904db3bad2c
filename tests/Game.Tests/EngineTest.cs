using System;
using System.IO;
using Play;
using UnityEngine;

namespace Game.Tests
{
    // Each test starts a clean engine with play/'s scenes registered, PlayerPrefs in a fresh file and
    // the log captured.
    public abstract class EngineTest : IDisposable
    {
        protected readonly StringWriter Log = new StringWriter();
        readonly TextWriter console = Console.Out;

        protected EngineTest()
        {
            Environment.SetEnvironmentVariable("GAME_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid() + ".txt"));
            EngineHost.Reset();
            Scenes.RegisterAll();
            Console.SetOut(Log);
        }

        // Runs play/'s commands as a user types them.
        protected void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Program.Run(command);
            }
        }

        protected static T Get<T>(string path) where T : Component
        {
            return Program.Find<T>(path);
        }

        public virtual void Dispose()
        {
            Console.SetOut(console);
            EngineHost.Reset();
        }
    }
}
