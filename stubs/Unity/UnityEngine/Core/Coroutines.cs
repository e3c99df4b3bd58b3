// Stand-in for Unity's coroutines, yield instructions, Invoke/InvokeRepeating and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => (float)Engine.Clock.Elapsed.TotalSeconds;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>
    /// Waiting treats this like any yield it doesn't know, so the routine resumes on the next
    /// frame's coroutine pass, whereas Unity resumes it at the end of the same frame that yielded
    /// it.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private float _resumeAt;
        private int _steppedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            _owner = owner;
            Root = root;
            _stack.Push(root);
        }

        internal IEnumerator Root { get; }
        internal bool Done { get; private set; }

        internal void Stop()
        {
            Done = true;
            _owner._coroutines.Remove(this);
        }

        private bool Waiting()
        {
            switch (_wait)
            {
                case null:
                    return false;
                case WaitForSeconds _:
                    return Time.time < _resumeAt;
                case Coroutine c:
                    return !c.Done;
                case CustomYieldInstruction y:
                    return y.keepWaiting;
                default:
                    return false;
            }
        }

        // Runs the routine until its next yield that waits; at most once a frame.
        internal void Step(bool fromStart)
        {
            if (Done || _steppedFrame == Time.frameCount) return;
            if (!fromStart && Waiting()) return;
            _steppedFrame = Time.frameCount;
            _wait = null;
            while (!Done)
            {
                var top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (Done) return;
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) Stop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = current;
                if (current is WaitForSeconds w) _resumeAt = Time.time + w.Seconds;
                if (current is CustomYieldInstruction y && !y.keepWaiting) _wait = null;
                if (current is Coroutine c && c.Done) continue;
                return;
            }
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            owner._coroutines.Add(c);
            _running.Add(c);
            c.Step(true);
            return c;
        }

        internal static void RunFrame()
        {
            _running.RemoveAll(c => c.Done);
            foreach (var c in _running.ToList()) c.Step(false);
        }
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
            public float Rate;
            public bool Cancelled;
        }

        private static readonly List<Entry> _entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time, float rate)
        {
            _entries.Add(new Entry { Owner = owner, Method = method, At = Time.time + time, Rate = rate });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (var e in _entries)
            {
                if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method)) e.Cancelled = true;
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _entries.Any(e => !e.Cancelled && ReferenceEquals(e.Owner, owner) && e.Method == method);
        }

        internal static void RunFrame()
        {
            foreach (var e in _entries.ToList())
            {
                if (e.Cancelled || e.Owner._destroyed)
                {
                    e.Cancelled = true;
                    continue;
                }
                if (Time.time < e.At) continue;
                if (e.Rate > 0f) e.At += e.Rate;
                else e.Cancelled = true;
                if (e.Owner.gameObject.activeInHierarchy || e.Rate <= 0f) Lifecycle.Send(e.Owner, e.Method);
            }
            _entries.RemoveAll(e => e.Cancelled);
        }
    }
}
