// Stand-in for the Unity engine: the player loop (frames, Start, Update, coroutines, deferred destroys) and Time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Each frame advances the clock by this fixed step.
        /// </summary>
        public const float FixedStep = 0.05f;

        public static double timeAsDouble { get; internal set; }
        public static float time => (float)timeAsDouble;
        public static float deltaTime => FixedStep;
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Stand-in-only: runs the engine's frames for the host and the tests.
    /// </summary>
    public static class StandIn
    {
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs once at the end of each frame, after the deferred destroys (input state is cleared
        /// here).
        /// </summary>
        public static event Action EndOfFrame;

        /// <summary>
        /// One frame: time advances, Start for behaviours not yet started, Update for active ones,
        /// coroutines, then the deferred destroys.
        /// </summary>
        public static void RunFrame()
        {
            Time.timeAsDouble += Time.FixedStep;
            Time.frameCount++;
            var behaviours = Object.Alive.OfType<Behaviour>().Where(b => b.enabledState).ToList();
            foreach (var b in behaviours.Where(b => !b.started && b.enabledState))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (var b in behaviours.Where(b => b.started && b.enabledState && !b.destroyed))
                b.Call("Update");
            RunCoroutines();
            FlushDestroys();
            EndOfFrame?.Invoke();
        }

        /// <summary>
        /// Runs frames until the given number of seconds has passed.
        /// </summary>
        public static void Run(float seconds)
        {
            var end = Time.timeAsDouble + seconds - 1e-6;
            while (Time.timeAsDouble < end) RunFrame();
        }

        public static void FlushDestroys()
        {
            while (DestroyQueue.Count > 0)
            {
                var batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var o in batch) o.DestroyNow();
                Object.Alive.RemoveAll(o => o.destroyed);
            }
        }

        private static void RunCoroutines()
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (!co.owner || !Step(co)) Coroutines.Remove(co);
            }
        }

        /// <summary>
        /// Resumes a coroutine whose wait is over, once a frame; false when it has ended.
        /// </summary>
        internal static bool Step(Coroutine co)
        {
            // Like Unity, a coroutine ends when its owner is deactivated.
            if (!co.owner.isActiveAndEnabled) return false;
            if (co.lastFrame == Time.frameCount || co.wakeTime > Time.timeAsDouble + 1e-6) return true;
            co.lastFrame = Time.frameCount;
            try
            {
                if (!co.routine.MoveNext()) return false;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[Unity] Exception in coroutine of {co.owner}: {ex}");
                return false;
            }
            co.wakeTime = co.routine.Current is WaitForSeconds w ? Time.timeAsDouble + w.seconds : 0;
            return true;
        }
    }
}
