// Stand-in for the Unity engine: the player loop (which Unity runs itself), Time, coroutines and invokes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // One call of Frame() is one frame of the game. Reset() empties the scene for a fresh start.
    public static class PlayerLoop
    {
        public static void Frame()
        {
            Time.frameCount++;
            Time.timeAsDouble += Time.deltaTime;

            Engine.Compact();
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
            {
                if (mb.destroyed || mb.started || !mb.awoken || !mb.enabledFlag || !mb.go.activeInHierarchy) continue;
                mb.started = true;
                IEnumerator routine = Engine.Send(mb, "Start") as IEnumerator;
                if (routine != null) mb.StartCoroutine(routine);
            }
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
            {
                if (mb.destroyed || !mb.started || !mb.enabledFlag || !mb.go.activeInHierarchy) continue;
                Engine.Send(mb, "Update");
            }
            Coroutines.RunDue();
            Invokes.RunDue();
            Engine.FlushDestroys();
        }

        public static void Reset()
        {
            Coroutines.Clear();
            Invokes.Clear();
            Engine.Reset();
            Time.frameCount = 0;
            Time.timeAsDouble = 0;
            Application.QuitRequested = false;
        }
    }

    public static class Time
    {
        internal static double timeAsDouble;
        /// <summary>
        /// Fixed at one thirtieth of a second, where Unity measures the real length of each frame;
        /// Frame() advances timeAsDouble by this same step.
        /// </summary>
        public static float deltaTime { get { return 1f / 30f; } }
        public static int frameCount { get; internal set; }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int waitFrame;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch { c.done = true; throw; }
            if (c.done) return; // stopped while it ran
            // Whatever the routine yields, it resumes on the next frame, so a yielded
            // WaitForSeconds or other wait instruction does not wait as it would in Unity.
            if (!more) c.done = true;
            else c.waitFrame = Time.frameCount + 1; // the scripts yield null: resume next frame
        }

        internal static void RunDue()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                if (Time.frameCount >= c.waitFrame) Step(c);
            }
            running.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner)
        {
            foreach (Coroutine c in running)
                if (c.owner == (object)owner) c.done = true;
        }

        internal static void Clear() { running.Clear(); }
    }

    internal static class Invokes
    {
        class Entry { public MonoBehaviour owner; public string method; public double due; public float rate; public bool cancelled; }
        static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float delay, float rate)
        {
            if (Engine.FindMethod(owner.GetType(), method) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            entries.Add(new Entry { owner = owner, method = method, due = Time.timeAsDouble + delay, rate = rate });
        }

        internal static void RunDue()
        {
            foreach (Entry e in entries.ToArray())
            {
                while (!e.cancelled && !e.owner.destroyed && Time.timeAsDouble >= e.due - 1e-9)
                {
                    if (e.rate > 0f) e.due += e.rate; else e.cancelled = true;
                    Engine.Send(e.owner, e.method);
                    if (e.rate <= 0f) break;
                }
            }
            entries.RemoveAll(e => e.cancelled || e.owner.destroyed);
        }

        internal static void Cancel(MonoBehaviour owner)
        {
            foreach (Entry e in entries)
                if (e.owner == (object)owner) e.cancelled = true;
        }

        internal static void Clear() { entries.Clear(); }
    }
}
