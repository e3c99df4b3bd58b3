// Stand-in for the Unity player loop: boot, real-time frame loop, main-thread SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute()
        {
        }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        public RuntimeInitializeLoadType loadType { get; set; } = RuntimeInitializeLoadType.AfterSceneLoad;
    }

    public static class Engine
    {
        private static readonly string[] LoopNames = { "Update", "LateUpdate", "FixedUpdate" };
        private static MainThreadContext _context;
        private static double _lastFrame = -1;
        private static float _fixedAccumulator;

        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal static Thread MainThread { get; private set; }

        public static event Action OnFrame;

        public static IEnumerable<GameObject> RootObjects => Lifecycle.AllObjects().Where(g => g.transform.parent == null).ToList();

        public static void Boot(Assembly game)
        {
            MainThread = Thread.CurrentThread;
            _context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(_context);
            var methods = new List<(int order, MethodInfo method)>();
            Type[] types;
            try
            {
                types = game.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types)
            {
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attr == null) continue;
                    methods.Add((LoadOrder(attr.loadType), m));
                }
            }
            foreach (var (_, m) in methods.OrderBy(x => x.order))
            {
                try
                {
                    m.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static int LoadOrder(RuntimeInitializeLoadType type)
        {
            switch (type)
            {
                case RuntimeInitializeLoadType.SubsystemRegistration: return 0;
                case RuntimeInitializeLoadType.AfterAssembliesLoaded: return 1;
                case RuntimeInitializeLoadType.BeforeSplashScreen: return 2;
                case RuntimeInitializeLoadType.BeforeSceneLoad: return 3;
                default: return 4;
            }
        }

        public static void Frame()
        {
            double now = Clock.Elapsed.TotalSeconds;
            float dt = _lastFrame < 0 ? 1f / 60f : (float)Math.Min(now - _lastFrame, 0.3333);
            _lastFrame = now;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            float frameDelta = Time.deltaTime;

            Input.BeginFrame();
            Lifecycle.RunStarts();
            _fixedAccumulator += frameDelta;
            int steps = 0;
            while (_fixedAccumulator >= Time.fixedDeltaTime && steps < 10)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                steps++;
                Time.deltaTime = Time.fixedDeltaTime;
                // Time.time keeps the frame's value during these FixedUpdate calls, whereas Unity
                // makes Time.time return Time.fixedTime inside FixedUpdate.
                Time.fixedTime += Time.fixedDeltaTime;
                CallLoop(2);
                Physics2D.Step(Time.fixedDeltaTime);
            }
            if (steps == 10) _fixedAccumulator = 0f;
            Time.deltaTime = frameDelta;
            CallLoop(0);
            Coroutines.RunFrame();
            RaiseOnFrame();
            CallLoop(1);
            Invokes.RunFrame();
            _context?.RunQueued();
            Lifecycle.FlushDestroys();
        }

        public static void Run(Func<bool> betweenFrames)
        {
            while (!Application.quitRequested)
            {
                if (!betweenFrames() || Application.quitRequested) break;
                // The game's target frame rate where it sets one, else about 60.
                double frameSeconds = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double start = Clock.Elapsed.TotalSeconds;
                Frame();
                double left = frameSeconds - (Clock.Elapsed.TotalSeconds - start);
                if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
            }
        }

        public static void SetField(object target, string fieldName, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var field = t.GetField(fieldName, flags);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }

        private static void RaiseOnFrame()
        {
            var handlers = OnFrame;
            if (handlers == null) return;
            foreach (Action h in handlers.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void CallLoop(int index)
        {
            foreach (var mb in Lifecycle.Behaviours())
            {
                if (!mb._started || !mb._live || mb._destroyed) continue;
                if (mb._loopMessages == null)
                {
                    mb._loopMessages = new Action[LoopNames.Length];
                    for (int i = 0; i < LoopNames.Length; i++)
                    {
                        var m = Lifecycle.FindMessage(mb.GetType(), LoopNames[i], 0);
                        if (m != null && m.ReturnType == typeof(void)) mb._loopMessages[i] = (Action)m.CreateDelegate(typeof(Action), mb);
                    }
                }
                var action = mb._loopMessages[index];
                if (action == null) continue;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == MainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            internal void RunQueued()
            {
                int count = _queue.Count;
                for (int i = 0; i < count && _queue.TryDequeue(out var work); i++)
                {
                    try
                    {
                        work.Item1(work.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
