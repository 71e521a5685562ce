// Stand-in for the engine's frame loop (the engine is not rebuilt): the host calls PlayerLoop.RunFrame() once per frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> PendingDestroy = new List<(Object, float)>();

        /// <summary>Scaled-time step of one frame in seconds (fixed, so runs repeat).</summary>
        public static float FrameTime = 1f / 30f;
        /// <summary>False once Application.Quit was called.</summary>
        public static bool Running { get; internal set; } = true;

        internal static void ScheduleDestroy(Object obj, float delay) { PendingDestroy.Add((obj, Time.time + delay)); }

        // Work handed to the main thread from elsewhere (device stand-ins' callbacks): run at the start of the next frame.
        static readonly List<System.Action> Posted = new List<System.Action>();
        internal static void Post(System.Action action) { lock (Posted) Posted.Add(action); }

        /// <summary>One frame: time, posted callbacks, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, then destruction.</summary>
        public static bool RunFrame()
        {
            if (!Running) return false;
            Time.Advance(FrameTime);
            System.Action[] posted;
            lock (Posted) { posted = Posted.ToArray(); Posted.Clear(); }
            foreach (var a in posted)
            {
                try { a(); } catch (System.Exception e) { Debug.LogException(e); }
            }
            Behaviours.RemoveAll(b => b._destroyed);
            foreach (var b in Behaviours.ToArray()) if (b._live && !b._started && !b._destroyed) b.RunStart();
            foreach (var b in Behaviours.ToArray()) if (b._live && b._started && !b._destroyed) b.Send("Update");
            StepCoroutines(false);
            foreach (var b in Behaviours.ToArray()) if (b._live && b._started && !b._destroyed) b.Send("LateUpdate");
            StepCoroutines(true);
            foreach (var p in PendingDestroy.Where(p => p.at <= Time.time).ToArray())
            {
                PendingDestroy.Remove(p);
                if (p.obj) p.obj.DestroyNow();
            }
            return Running;
        }

        /// <summary>Runs frames until Application.Quit or until maxFrames have run.</summary>
        public static void Run(int maxFrames = int.MaxValue)
        {
            for (int i = 0; i < maxFrames && RunFrame(); i++) { }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var b in Behaviours.ToArray())
                foreach (var c in b._coroutines.ToArray())
                    if (!c.Done && c.AtEndOfFrame == endOfFrame && c.Ready) c.Step();
        }
    }
}
