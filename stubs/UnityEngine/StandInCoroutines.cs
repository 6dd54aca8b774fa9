// The Unity stand-in's coroutine scheduler (not Unity API): runs a routine's first step at once,
// then resumes it after Update on a later frame (yield null), when WaitForSeconds has passed (scaled
// time), or when a yielded Coroutine or WWW has finished.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        private class Running
        {
            public MonoBehaviour Owner;
            public Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public object Waiting;
            public float WakeTime;
            public int YieldFrame;
            public Coroutine Handle;
        }

        private static readonly List<Running> _running = new List<Running>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Running { Owner = owner, Handle = new Coroutine() };
            r.Stack.Push(routine);
            step(r);
            if (!r.Handle.m_done) _running.Add(r);
            return r.Handle;
        }

        public static void StopAll(MonoBehaviour owner)
        {
            if (ReferenceEquals(owner, null)) return;
            foreach (var r in _running) if (ReferenceEquals(r.Owner, owner)) r.Handle.m_done = true;
            _running.RemoveAll(r => ReferenceEquals(r.Owner, owner));
        }

        public static void Clear() { _running.Clear(); }

        public static void Resume()
        {
            foreach (var r in _running.ToArray())
            {
                if (r.Handle.m_done) continue;
                if (r.Owner == null) { r.Handle.m_done = true; continue; }
                if (ready(r)) step(r);
            }
            _running.RemoveAll(r => r.Handle.m_done);
        }

        private static bool ready(Running r)
        {
            object w = r.Waiting;
            if (r.YieldFrame == Player.FrameCount) return false;
            if (w is WaitForSeconds) return Time.time >= r.WakeTime;
            if (w is Coroutine) return ((Coroutine)w).m_done;
            if (w is WWW) return ((WWW)w).isDone;
            // Any other yielded value, for example WaitForEndOfFrame or WaitForFixedUpdate,
            // resumes after Update on the next frame. This differs from Unity, which resumes those
            // at the end of the frame or after FixedUpdate.
            return true;
        }

        private static void step(Running r)
        {
            r.Waiting = null;
            while (r.Stack.Count > 0)
            {
                IEnumerator top = r.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    r.Handle.m_done = true;
                    return;
                }
                if (!more) { r.Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { r.Stack.Push((IEnumerator)y); continue; }
                r.Waiting = y;
                r.YieldFrame = Player.FrameCount;
                if (y is WaitForSeconds) r.WakeTime = Time.time + ((WaitForSeconds)y).m_seconds;
                return;
            }
            r.Handle.m_done = true;
        }
    }
}
