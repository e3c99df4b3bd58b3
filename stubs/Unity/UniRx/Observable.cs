// Stand-in for UniRx operators and extensions, handed on to System.Reactive; timers run on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector)
            => Rx.Select(source, selector);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
            => Rx.Where(source, predicate);

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
            => Rx.TakeWhile(source, predicate);

        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);

        public static IObservable<TResult> CombineLatest<TLeft, TRight, TResult>(this IObservable<TLeft> left,
            IObservable<TRight> right, Func<TLeft, TRight, TResult> selector)
            => Rx.CombineLatest(left, right, selector);

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] others)
        {
            var sources = new IObservable<T>[others.Length + 1];
            sources[0] = first;
            others.CopyTo(sources, 1);
            return Rx.Merge(sources);
        }

        // Emits 0 and completes once dueTime of frame time has passed.
        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return Rx.Create<long>(observer =>
            {
                var left = (float) dueTime.TotalSeconds;
                return FrameLoop.Add(() =>
                {
                    left -= Time.deltaTime;
                    if (left > 0f) return true;
                    observer.OnNext(0L);
                    observer.OnCompleted();
                    return false;
                });
            });
        }

        // Emits the number of frames since the subscription, once a frame.
        public static IObservable<long> EveryUpdate()
        {
            return Rx.Create<long>(observer =>
            {
                var frame = 0L;
                return FrameLoop.Add(() =>
                {
                    observer.OnNext(frame++);
                    return true;
                });
            });
        }

        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
            => new ReactiveProperty<T>(source);

        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source, T initialValue)
            => new ReactiveProperty<T>(source, initialValue);

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
            => new ReadOnlyReactiveProperty<T>(source);

        // For files that import UniRx but not System. Where System is imported too, its
        // ObservableExtensions overload wins (it needs no default argument), so neither is ambiguous.
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, bool _ = false)
            => ObservableExtensions.Subscribe(source, onNext);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted,
            bool _ = false)
            => ObservableExtensions.Subscribe(source, onNext, onCompleted);

        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state,
            Action<T, TState> onNext)
            => ObservableExtensions.Subscribe(source, x => onNext(x, state));

        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1,
            TState2 state2, Action<T, TState1, TState2> onNext)
            => ObservableExtensions.Subscribe(source, x => onNext(x, state1, state2));

        // Awaiting an observable gives its last value once it completes.
        public static AsyncSubject<T> GetAwaiter<T>(this IObservable<T> source)
        {
            var subject = new AsyncSubject<T>();
            source.Subscribe(subject);
            return subject;
        }

        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        public static ReactiveCommand ToReactiveCommand(this IObservable<bool> canExecuteSource, bool initialValue = true)
            => new ReactiveCommand(canExecuteSource, initialValue);

        public static bool Execute(this ReactiveCommand<Unit> command) => command.Execute(default(Unit));

        // The button is interactable while the command can execute; a click executes it.
        public static IDisposable BindTo(this ReactiveCommand<Unit> command, Button button)
        {
            var bound = true;
            var interactable = command.CanExecute.Subscribe(x => button.interactable = x);
            // The listener stays on the button after Dispose and only stops acting; UniRx's BindTo
            // removes its click subscription.
            button.onClick.AddListener(() =>
            {
                if (bound) command.Execute(default(Unit));
            });
            return new Unsubscriber(() =>
            {
                bound = false;
                interactable.Dispose();
            });
        }
    }

    // Per-frame callbacks for timers, raised from the engine's frame loop; a callback returning
    // false (or a disposed one) is dropped.
    internal static class FrameLoop
    {
        private static readonly object _gate = new object();
        private static readonly List<Entry> _entries = new List<Entry>();

        static FrameLoop()
        {
            Engine.OnFrame += Tick;
        }

        public static IDisposable Add(Func<bool> tick)
        {
            var entry = new Entry { Tick = tick };
            lock (_gate) _entries.Add(entry);
            return new Unsubscriber(() => entry.Removed = true);
        }

        private static void Tick()
        {
            Entry[] entries;
            lock (_gate) entries = _entries.ToArray();
            foreach (var entry in entries)
            {
                if (entry.Removed) continue;
                try
                {
                    if (!entry.Tick()) entry.Removed = true;
                }
                catch (Exception e)
                {
                    entry.Removed = true;
                    Debug.LogException(e);
                }
            }
            lock (_gate) _entries.RemoveAll(e => e.Removed);
        }

        private sealed class Entry
        {
            public Func<bool> Tick;
            public volatile bool Removed;
        }
    }
}
