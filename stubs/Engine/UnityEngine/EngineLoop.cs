// Stand-in only (not Unity's): the frame loop that Unity's player runs, driven by the host and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class Invocation { public MonoBehaviour Target; public string Method; public float At; public float Repeat; }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static float fixedAccumulator;

        public static bool QuitRequested { get; internal set; }

        internal static void Register(MonoBehaviour mb) => behaviours.Add(mb);
        internal static IEnumerable<MonoBehaviour> Behaviours => behaviours.Where(b => !b.destroyed && b.gameObject != null).ToList();

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat) =>
            invokes.Add(new Invocation { Target = target, Method = method, At = Time.time + time, Repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invokes.RemoveAll(i => i.Target == (object)target && (method == null || i.Method == method));
        internal static void QueueDestroy(Object obj, float delay) => doomed.Add((obj, Time.time + delay));

        // One frame: Start, FixedUpdate steps with the 2D triggers, Update, coroutines, Invoke, LateUpdate, then the destroyed objects go.
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            SynchronizationContextPump();
            foreach (var b in Behaviours)
                if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Messages.Send(b, "Start"); }
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics2D.Step();
            }
            Call("Update");
            foreach (var b in Behaviours)
                foreach (var c in b.routines.ToList()) c.Step();
            foreach (var i in invokes.Where(i => i.At <= Time.time).ToList())
            {
                if (i.Target == null) { invokes.Remove(i); continue; }
                if (i.Repeat >= 0f) i.At += Math.Max(i.Repeat, deltaTime); else invokes.Remove(i);
                Messages.Send(i.Target, i.Method);
            }
            Call("LateUpdate");
            foreach (var d in doomed.Where(d => d.at <= Time.time).ToList())
            {
                doomed.Remove(d);
                if (d.obj) d.obj.DestroyNow();
            }
            behaviours.RemoveAll(b => b.destroyed);
            Input.EndFrame();
        }

        static void Call(string message)
        {
            foreach (var b in Behaviours)
                if (b.started && b.isActiveAndEnabled && Messages.Find(b.GetType(), message) != null) Messages.Send(b, message);
        }

        // Continuations of awaited tasks that were posted to the main thread run here, once a frame.
        static readonly MainThreadContext context = new MainThreadContext();
        static void SynchronizationContextPump()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            context.Run();
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            public void Run()
            {
                while (true)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                    try { item.d(item.s); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        // A prefab: kept out of the scene (no messages, not found by look-ups); Instantiate makes live copies of it.
        public static GameObject MakePrefab(GameObject go)
        {
            go.isAsset = true;
            return go;
        }

        // Runs frames for the given seconds of game time, no faster than the wall clock, as the player does.
        public static void Run(float seconds, float deltaTime = 1f / 60f) => RunUntil(() => false, seconds, deltaTime);

        // Runs frames until the condition holds or the seconds have passed; true when it holds.
        public static bool RunUntil(Func<bool> condition, float seconds, float deltaTime = 1f / 60f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            float start = Time.time;
            while (Time.time - start < seconds - deltaTime / 2f && !QuitRequested)
            {
                if (condition()) return true;
                Frame(deltaTime);
                int wait = (int)((Time.time - start) * 1000f - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
            return condition();
        }

        // Ends the scene: every object is destroyed and the loop's state starts over (the clock keeps running).
        public static void Reset()
        {
            foreach (var g in GameObject.AllObjects.Where(g => g.transform.parent == null).ToList()) g.DestroyNow();
            GameObject.ClearAll();
            Mirror.NetworkManager.ResetStatics();
            behaviours.Clear();
            invokes.Clear();
            doomed.Clear();
            QuitRequested = false;
        }
    }
}
