// Stand-in for Unity's coroutines and yield instructions: each coroutine steps once a frame until what it yielded is done.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            Owner.routines.Remove(this);
        }

        bool Waiting()
        {
            switch (waitingFor)
            {
                case null: return false;
                case WaitForSeconds w: return Time.time < w.until;
                case CustomYieldInstruction c: return c.keepWaiting;
                case Coroutine c: return !c.Done;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }

        // Runs the coroutine up to its next yield, unless what it waits for is not done yet.
        internal void Step()
        {
            if (Done || Waiting()) return;
            waitingFor = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (Done) return;
                if (!more) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { stack.Push(nested); continue; }
                if (current is WaitForSeconds w) w.until = Time.time + w.seconds;
                waitingFor = current;
                return;
            }
            Stop();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;
        /// <summary>
        /// Here isDone has a public setter, so the host and tests finish the operation themselves;
        /// in Unity it is read-only and set by the engine.
        /// </summary>
        public bool isDone
        {
            get => done;
            set { if (done == value) return; done = value; if (value) completed?.Invoke(this); }
        }
        /// <summary>
        /// A handler added after completion never runs in this stub, while Unity calls such a
        /// handler at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
    }
}
