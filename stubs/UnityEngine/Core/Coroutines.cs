// Stand-in for Unity's coroutines and yield instructions, run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float ResumeAt;
        internal bool Finished;
        internal int WaitFrame;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < waitUntil) return true;
                waitUntil = -1f;
                return false;
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Operations finish after one tick whatever the work, while Unity's take as long as the
        /// load.
        /// </summary>
        internal int framesLeft = 1;
        internal bool waitsForActivation;
        internal Action onComplete;
        bool done;

        public bool isDone { get { return done; } }
        /// <summary>
        /// Fixed steps of 0.5 and 0.9 rather than Unity's measured load progress.
        /// </summary>
        public float progress { get { return done ? 1f : framesLeft > 0 ? 0.5f : 0.9f; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation() { Coroutines.pendingOperations.Add(this); }

        internal bool Tick()
        {
            if (framesLeft > 0) framesLeft--;
            if (framesLeft > 0 || (waitsForActivation && !allowSceneActivation)) return false;
            done = true;
            onComplete?.Invoke();
            return true;
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { Owner = owner, Root = routine };
            c.Stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.Owner == (object)owner && which(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.Finished = true;
            c.Stack.Clear();
            running.Remove(c);
        }

        // Runs the coroutine until its next yield; records what it waits for.
        static void Advance(Coroutine c)
        {
            while (!c.Finished)
            {
                if (c.Owner.destroyed || !c.Owner.gameObject.activeInHierarchy) { Finish(c); return; }
                IEnumerator top = c.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.Finished) return;
                if (!more)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Waiting = y;
                c.WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.ResumeAt = Time.time + w.Seconds;
                return;
            }
        }

        internal enum Phase { FixedUpdate, Update, EndOfFrame }

        // Resumes every coroutine whose wait is over in this phase.
        internal static void Resume(Phase phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.Finished) continue;
                if (c.Owner.destroyed || !c.Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                object w = c.Waiting;
                bool ready;
                if (w is WaitForFixedUpdate) ready = phase == Phase.FixedUpdate;
                else if (w is WaitForEndOfFrame) ready = phase == Phase.EndOfFrame;
                else if (phase != Phase.Update || c.WaitFrame == Time.frameCount) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= c.ResumeAt;
                else if (w is Coroutine other) ready = other.Finished;
                else if (w is AsyncOperation op) ready = op.isDone;
                else ready = true;
                if (!ready) continue;
                c.Waiting = null;
                Advance(c);
            }
        }

        internal static void TickOperations()
        {
            foreach (AsyncOperation op in pendingOperations.ToArray())
                if (op.Tick()) pendingOperations.Remove(op);
        }

        internal static void Clear()
        {
            foreach (Coroutine c in running.ToArray()) Finish(c);
            pendingOperations.Clear();
        }
    }
}
