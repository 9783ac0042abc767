// The start: runs the engine's frames. The player runs them in real time; a test steps them.
using System;
using System.Diagnostics;
using System.Threading;
using EngineHost;

namespace DalnolinPlayer
{
    public static class Host
    {
        public const float FrameTime = 1f / 30;

        /// <summary>Forgets the last run's objects and opens the given scene.</summary>
        public static void Open(string scene)
        {
            Engine.Reset();
            Engine.SceneBuilder = SceneTable.Build;
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
            Engine.Step(0);
        }

        /// <summary>Runs frames until the web requests are answered and a few quiet frames have
        /// passed, or until the time is up.</summary>
        public static void Settle(bool realTime, float maxSeconds = 20)
        {
            var clock = Stopwatch.StartNew();
            int quiet = 0;
            while (quiet < 10 && clock.Elapsed.TotalSeconds < maxSeconds && !Engine.QuitRequested)
            {
                Frame(realTime);
                quiet = Engine.PendingRequests == 0 ? quiet + 1 : 0;
            }
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Wait(float seconds, bool realTime)
        {
            float end = UnityEngine.Time.time + seconds;
            while (UnityEngine.Time.time < end && !Engine.QuitRequested) Frame(realTime);
        }

        private static DateTime last = DateTime.UtcNow;

        public static void Frame(bool realTime)
        {
            if (realTime)
            {
                Thread.Sleep(15);
                var now = DateTime.UtcNow;
                float dt = (float)Math.Min((now - last).TotalSeconds, 0.1);
                last = now;
                Engine.Step(dt);
            }
            else
            {
                // Game time stands still while a request is out, as a real answer would be quick.
                bool waiting = Engine.PendingRequests > 0;
                if (waiting) Thread.Sleep(2);
                Engine.Step(waiting ? 0 : FrameTime);
            }
        }
    }
}
