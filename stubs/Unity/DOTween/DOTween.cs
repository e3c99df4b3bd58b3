// Stand-in for DG.Tweening (DOTween): tweens and sequences of transforms, UI and values, run on frame time.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // OutQuad is DOTween's default ease.
    public enum Ease
    {
        OutQuad,
        Linear,
        InSine,
        OutSine,
        InBack,
        OutBack
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum LogBehaviour
    {
        ErrorsOnly
    }

    // A tween waits its delay, then plays its loops; on its end it holds the end state, calls
    // OnComplete once and is gone. A killed tween, or one whose target was destroyed, stops.
    public abstract class Tween
    {
        internal object Target;
        internal float Delay;
        internal int Loops = 1;
        internal LoopType LoopKind;
        internal Ease EaseKind = Ease.OutQuad;
        internal bool Relative;
        internal TweenCallback Completed;
        internal bool IsKilled;
        internal bool IsNested;
        private float _elapsed;
        private bool _started;

        internal Tween()
        {
            TweenRunner.Add(this);
        }

        internal abstract float LoopDuration { get; }

        internal abstract void Startup();

        internal abstract void Render(float position);

        internal float FullDuration => Delay + LoopDuration * Math.Max(Loops, 1);

        public float Duration() => Loops < 0 ? float.PositiveInfinity : LoopDuration * Loops;

        /// <summary>
        /// Only the plain kill is here: the tween is marked and OnComplete is not called. DOTween's
        /// Kill also takes an optional complete flag that first jumps the tween to its end.
        /// </summary>
        public void Kill() => IsKilled = true;

        internal bool IsTargetDestroyed => Target is UnityEngine.Object o && o == null;

        // Plays the tween at the given time past its delay.
        internal void Goto(float time)
        {
            if (!_started)
            {
                _started = true;
                Startup();
            }
            var loopDuration = LoopDuration;
            float position;
            var loop = 0;
            if (loopDuration <= 0f)
            {
                position = 1f;
                loop = Math.Max(Loops, 1) - 1;
            }
            else if (Loops >= 0 && time >= loopDuration * Math.Max(Loops, 1))
            {
                position = 1f;
                loop = Math.Max(Loops, 1) - 1;
            }
            else
            {
                loop = (int) Math.Floor(time / loopDuration);
                position = (time - loop * loopDuration) / loopDuration;
            }
            if (LoopKind == LoopType.Yoyo && loop % 2 == 1) position = 1f - position;
            Render(position);
        }

        internal bool Started => _started;

        // Advances a top-level tween; true once it has ended.
        internal bool Advance(float deltaTime)
        {
            if (IsKilled) return true;
            if (IsTargetDestroyed)
            {
                IsKilled = true;
                return true;
            }
            _elapsed += deltaTime;
            if (_elapsed < Delay) return false;
            var time = _elapsed - Delay;
            Goto(time);
            if (Loops < 0 || time < LoopDuration * Loops) return false;
            IsKilled = true;
            Completed?.Invoke();
            return true;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float c1 = 1.70158f;
            const float c3 = c1 + 1f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float) Math.Cos(t * Math.PI / 2);
                case Ease.OutSine:
                    return (float) Math.Sin(t * Math.PI / 2);
                case Ease.InBack:
                    return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack:
                    var u = t - 1f;
                    return 1f + c3 * u * u * u + c1 * u * u;
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly float _duration;
        private readonly Action<Tweener> _startup;
        private readonly Action<float> _render;

        internal Tweener(object target, float duration, Action<Tweener> startup, Action<float> render)
        {
            Target = target;
            _duration = duration;
            _startup = startup;
            _render = render;
        }

        internal override float LoopDuration => _duration;

        internal override void Startup() => _startup(this);

        internal override void Render(float position) => _render(Evaluate(EaseKind, position));

        internal static Tweener Of(object target, Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            float from = 0f, to = endValue;
            return new Tweener(target, duration,
                t =>
                {
                    from = getter();
                    to = t.Relative ? from + endValue : endValue;
                },
                f => setter(from + (to - from) * f));
        }

        internal static Tweener Of(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue,
            float duration)
        {
            Vector3 from = default(Vector3), to = endValue;
            return new Tweener(target, duration,
                t =>
                {
                    from = getter();
                    to = t.Relative ? Add(from, endValue) : endValue;
                },
                f => setter(Lerp(from, to, f)));
        }

        internal static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float f)
            => new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f);
    }

    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
        private float _lastStart;

        internal Sequence()
        {
            EaseKind = Ease.Linear;
        }

        internal override float LoopDuration
        {
            get
            {
                var end = 0f;
                foreach (var item in _items) end = Math.Max(end, item.Key + item.Value.FullDuration);
                return end;
            }
        }

        public Sequence Append(Tween tween)
        {
            _lastStart = LoopDuration;
            return Insert(_lastStart, tween);
        }

        /// <summary>
        /// _lastStart is set only by Append, so a Join after an Insert starts where the last Append
        /// started. DOTween joins at the position of the last tween added, whether it was appended
        /// or inserted.
        /// </summary>
        public Sequence Join(Tween tween) => Insert(_lastStart, tween);

        public Sequence Insert(float atPosition, Tween tween)
        {
            tween.IsNested = true;
            _items.Add(new KeyValuePair<float, Tween>(atPosition, tween));
            return this;
        }

        internal override void Startup()
        {
        }

        internal override void Render(float position)
        {
            var time = Evaluate(EaseKind, position) * LoopDuration;
            foreach (var item in _items)
            {
                var tween = item.Value;
                var local = time - item.Key - tween.Delay;
                if (local < 0f)
                {
                    if (tween.Started) tween.Goto(0f);
                    continue;
                }
                tween.Goto(Math.Min(local, tween.FullDuration - tween.Delay));
            }
        }
    }

    internal static class TweenRunner
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        static TweenRunner()
        {
            Engine.OnFrame += Update;
        }

        public static void Add(Tween tween) => _tweens.Add(tween);

        public static int Kill(object target)
        {
            var count = 0;
            foreach (var tween in _tweens)
            {
                if (tween.IsKilled || tween.IsNested || !ReferenceEquals(tween.Target, target)) continue;
                tween.IsKilled = true;
                count++;
            }
            return count;
        }

        private static void Update()
        {
            var deltaTime = Time.deltaTime;
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.IsNested) continue;
                try
                {
                    tween.Advance(deltaTime);
                }
                catch (Exception e)
                {
                    tween.IsKilled = true;
                    Debug.LogException(e);
                }
            }
            _tweens.RemoveAll(t => t.IsKilled || t.IsNested);
        }
    }

    public static class DOTween
    {
        /// <summary>
        /// All three arguments are ignored and nothing is returned in this stub. DOTween's Init
        /// applies the recycling, safe-mode and logging settings and returns an IDOTweenInit.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null,
            LogBehaviour? logBehaviour = null)
        {
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
            => Tweener.Of(null, getter, setter, endValue, duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.EaseKind = ease;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.Delay = delay;
            return tween;
        }

        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween.Loops = loops == 0 ? 1 : loops;
            tween.LoopKind = loopType;
            return tween;
        }

        public static T SetRelative<T>(this T tween) where T : Tween
        {
            tween.Relative = true;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.Completed = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target) => TweenRunner.Kill(target);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Tweener.Of(target, () => target.position, v => target.position = snapping ? Round(v) : v, endValue,
                duration);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
            => Tweener.Of(target, () => target.position.x, x =>
            {
                var p = target.position;
                p.x = x;
                target.position = p;
            }, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
            => Tweener.Of(target, () => target.position.y, y =>
            {
                var p = target.position;
                p.y = y;
                target.position = p;
            }, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Tweener.Of(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => Tweener.Of(target, () => target.localScale.y, y =>
            {
                var s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration);

        // Turns each Euler angle the short way round to its end value.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default(Vector3), to = endValue;
            return new Tweener(target, duration,
                t =>
                {
                    from = ToEuler(target.rotation);
                    var end = t.Relative ? Tweener.Add(from, endValue) : endValue;
                    to = t.Relative
                        ? end
                        : new Vector3(from.x + DeltaAngle(from.x, end.x), from.y + DeltaAngle(from.y, end.y),
                            from.z + DeltaAngle(from.z, end.z));
                },
                f =>
                {
                    var e = Tweener.Lerp(from, to, f);
                    target.rotation = Quaternion.Euler(e.x, e.y, e.z);
                });
        }

        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration)
            => Tweener.Of(target, () => target.anchoredPosition3D, v => target.anchoredPosition3D = v, endValue,
                duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Tweener.Of(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        /// <summary>
        /// The Relative flag is never read here, so SetRelative has no effect on a colour tween in
        /// this stub. In DOTween, a relative colour tween adds the end value to the start colour.
        /// </summary>
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            var from = default(Color);
            return new Tweener(target, duration,
                t => from = target.color,
                f => target.color = new Color(
                    from.r + (endValue.r - from.r) * f,
                    from.g + (endValue.g - from.g) * f,
                    from.b + (endValue.b - from.b) * f,
                    from.a + (endValue.a - from.a) * f));
        }

        private static Vector3 Round(Vector3 v)
            => new Vector3((float) Math.Round(v.x), (float) Math.Round(v.y), (float) Math.Round(v.z));

        private static float DeltaAngle(float from, float to)
        {
            var delta = (to - from) % 360f;
            if (delta > 180f) delta -= 360f;
            if (delta < -180f) delta += 360f;
            return delta;
        }

        // Unity's order: Z, then X, then Y (angles in degrees).
        private static Vector3 ToEuler(Quaternion q)
        {
            const double rad = 180.0 / Math.PI;
            double x = q.x, y = q.y, z = q.z, w = q.w;
            var sinX = 2.0 * (w * x - y * z);
            sinX = Math.Max(-1.0, Math.Min(1.0, sinX));
            var ex = Math.Asin(sinX);
            double ey, ez;
            if (Math.Abs(sinX) < 0.9999)
            {
                ey = Math.Atan2(2.0 * (w * y + x * z), 1.0 - 2.0 * (x * x + y * y));
                ez = Math.Atan2(2.0 * (w * z + x * y), 1.0 - 2.0 * (x * x + z * z));
            }
            else
            {
                ey = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
                ez = 0.0;
            }
            return new Vector3((float) (ex * rad), (float) (ey * rad), (float) (ez * rad));
        }
    }
}
