// Stand-in for UniRx: Unit, subjects, disposables, reactive properties, commands and dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UniRx
{
    public struct Unit
    {
        public static Unit Default => default(Unit);
    }

    public sealed class Subject<T> : IObservable<T>, IObserver<T>
    {
        private readonly System.Reactive.Subjects.Subject<T> _inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => _inner.OnNext(value);

        public void OnError(Exception error) => _inner.OnError(error);

        public void OnCompleted() => _inner.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => _inner.Subscribe(observer);
    }

    // Keeps the last value and hands it out when the source completes; awaiting it resumes the
    // continuation inside the completing call.
    public sealed class AsyncSubject<T> : IObservable<T>, IObserver<T>, INotifyCompletion
    {
        private readonly object _gate = new object();
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();
        private readonly List<Action> _continuations = new List<Action>();
        private T _last;
        private bool _hasValue;
        private bool _completed;
        private Exception _error;

        public bool IsCompleted
        {
            get
            {
                lock (_gate)
                {
                    return _completed;
                }
            }
        }

        public void OnNext(T value)
        {
            lock (_gate)
            {
                if (_completed) return;
                _last = value;
                _hasValue = true;
            }
        }

        public void OnError(Exception error) => Finish(error);

        public void OnCompleted() => Finish(null);

        private void Finish(Exception error)
        {
            IObserver<T>[] observers;
            Action[] continuations;
            lock (_gate)
            {
                if (_completed) return;
                _completed = true;
                _error = error;
                observers = _observers.ToArray();
                continuations = _continuations.ToArray();
                _observers.Clear();
                _continuations.Clear();
            }
            foreach (var observer in observers) Replay(observer);
            foreach (var continuation in continuations) continuation();
        }

        private void Replay(IObserver<T> observer)
        {
            if (_error != null)
            {
                observer.OnError(_error);
                return;
            }
            if (_hasValue) observer.OnNext(_last);
            observer.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_gate)
            {
                if (!_completed)
                {
                    _observers.Add(observer);
                    return new Unsubscriber(() =>
                    {
                        lock (_gate) _observers.Remove(observer);
                    });
                }
            }
            Replay(observer);
            return new Unsubscriber(null);
        }

        public AsyncSubject<T> GetAwaiter() => this;

        /// <summary>
        /// Throws at once if the source has not completed yet, while UniRx's AsyncSubject blocks
        /// the calling thread until completion.
        /// </summary>
        public T GetResult()
        {
            lock (_gate)
            {
                if (!_completed) throw new InvalidOperationException("AsyncSubject is not completed yet");
                if (_error != null) ExceptionDispatchInfo.Capture(_error).Throw();
                if (!_hasValue) throw new InvalidOperationException("Sequence contains no elements");
                return _last;
            }
        }

        /// <summary>
        /// Runs the continuation inline, while UniRx captures the current SynchronizationContext
        /// and posts the continuation to it.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            lock (_gate)
            {
                if (!_completed)
                {
                    _continuations.Add(continuation);
                    return;
                }
            }
            continuation();
        }
    }

    internal sealed class Unsubscriber : IDisposable
    {
        private Action _dispose;

        public Unsubscriber(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            var dispose = System.Threading.Interlocked.Exchange(ref _dispose, null);
            dispose?.Invoke();
        }
    }

    public sealed class CompositeDisposable : IDisposable
    {
        private readonly object _gate = new object();
        private readonly List<IDisposable> _items = new List<IDisposable>();
        private bool _disposed;

        /// <summary>
        /// Internal here but public in UniRx. A null item is also not rejected here, where UniRx
        /// throws ArgumentNullException.
        /// </summary>
        internal void Add(IDisposable item)
        {
            lock (_gate)
            {
                if (!_disposed)
                {
                    _items.Add(item);
                    return;
                }
            }
            item.Dispose();
        }

        public void Clear()
        {
            IDisposable[] items;
            lock (_gate)
            {
                items = _items.ToArray();
                _items.Clear();
            }
            foreach (var item in items) item.Dispose();
        }

        public void Dispose()
        {
            lock (_gate) _disposed = true;
            Clear();
        }
    }

    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    // Replays its current value to each new subscriber; setting an equal value notifies nobody.
    // Built from a source, it has no value (and replays nothing) until the source's first value.
    public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        private readonly object _gate = new object();
        private readonly System.Reactive.Subjects.Subject<T> _changes = new System.Reactive.Subjects.Subject<T>();
        private T _value;
        private bool _hasValue;

        public ReactiveProperty() : this(default(T))
        {
        }

        public ReactiveProperty(T initialValue)
        {
            _value = initialValue;
            _hasValue = true;
        }

        internal ReactiveProperty(IObservable<T> source)
        {
            source?.Subscribe(v => Value = v, e => _changes.OnError(e));
        }

        internal ReactiveProperty(IObservable<T> source, T initialValue) : this(initialValue)
        {
            source.Subscribe(v => Value = v, e => _changes.OnError(e));
        }

        public T Value
        {
            get => _value;
            set
            {
                lock (_gate)
                {
                    if (_hasValue && EqualityComparer<T>.Default.Equals(_value, value)) return;
                    _value = value;
                    _hasValue = true;
                }
                _changes.OnNext(value);
            }
        }

        public bool HasValue => _hasValue;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (_hasValue) observer.OnNext(_value);
            return _changes.Subscribe(observer);
        }
    }

    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        private readonly ReactiveProperty<T> _property;

        public ReadOnlyReactiveProperty(IObservable<T> source)
        {
            _property = new ReactiveProperty<T>(source);
        }

        public T Value => _property.Value;

        public IDisposable Subscribe(IObserver<T> observer) => _property.Subscribe(observer);
    }

    // Execute fires the command while CanExecute is true and reports whether it did.
    public class ReactiveCommand<T> : IObservable<T>
    {
        private readonly System.Reactive.Subjects.Subject<T> _trigger = new System.Reactive.Subjects.Subject<T>();

        public ReactiveCommand()
        {
            CanExecute = new ReactiveProperty<bool>(true);
        }

        /// <summary>
        /// Internal here, while UniRx offers this constructor publicly with initialValue defaulting
        /// to true. Code using this stub reaches it through ToReactiveCommand.
        /// </summary>
        internal ReactiveCommand(IObservable<bool> canExecuteSource, bool initialValue)
        {
            CanExecute = new ReactiveProperty<bool>(canExecuteSource, initialValue);
        }

        /// <summary>
        /// Internal here, while UniRx exposes CanExecute publicly.
        /// </summary>
        internal IReadOnlyReactiveProperty<bool> CanExecute { get; }

        public bool Execute(T parameter)
        {
            if (!CanExecute.Value) return false;
            _trigger.OnNext(parameter);
            return true;
        }

        public IDisposable Subscribe(IObserver<T> observer) => _trigger.Subscribe(observer);
    }

    public class ReactiveCommand : ReactiveCommand<Unit>
    {
        public ReactiveCommand()
        {
        }

        internal ReactiveCommand(IObservable<bool> canExecuteSource, bool initialValue)
            : base(canExecuteSource, initialValue)
        {
        }

        public bool Execute() => Execute(default(Unit));
    }

    /// <summary>
    /// Carries no OldValue, unlike UniRx's event, which also reports the value that was replaced.
    /// </summary>
    public struct DictionaryReplaceEvent<TKey, TValue>
    {
        public DictionaryReplaceEvent(TKey key, TValue newValue)
        {
            Key = key;
            NewValue = newValue;
        }

        public TKey Key { get; }
        public TValue NewValue { get; }
    }

    public interface IReadOnlyReactiveDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
    }

    public class ReactiveDictionary<TKey, TValue> : IReadOnlyReactiveDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _inner = new Dictionary<TKey, TValue>();
        private readonly System.Reactive.Subjects.Subject<DictionaryReplaceEvent<TKey, TValue>> _replace =
            new System.Reactive.Subjects.Subject<DictionaryReplaceEvent<TKey, TValue>>();

        public TValue this[TKey key]
        {
            get => _inner[key];
            // Setting a new key raises nothing here, while UniRx raises an add event for it. A
            // replace event is raised only for an existing key.
            set
            {
                var replaced = _inner.ContainsKey(key);
                _inner[key] = value;
                if (replaced) _replace.OnNext(new DictionaryReplaceEvent<TKey, TValue>(key, value));
            }
        }

        public Dictionary<TKey, TValue>.ValueCollection Values => _inner.Values;

        public void Add(TKey key, TValue value) => _inner.Add(key, value);

        public bool ContainsKey(TKey key) => _inner.ContainsKey(key);

        public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace() => _replace;

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
