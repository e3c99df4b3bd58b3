// Stand-in for Red (reactive contracts): RContract, RContractAsync, RContainer and GetOrCreate.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace Red
{
    public abstract class RContract : IDisposable
    {
        // Contracts by owner (a GameObject, or the parent contract of a target-less sub), type and id.
        private static readonly ConditionalWeakTable<object, Dictionary<(Type, string), RContract>> _contracts =
            new ConditionalWeakTable<object, Dictionary<(Type, string), RContract>>();

        private object _owner;
        private (Type, string) _key;

        protected RContract()
        {
        }

        protected RContract(object target)
        {
            Target = target;
        }

        public object Target { get; private set; }

        protected virtual void Initialize()
        {
        }

        internal virtual void RunInitialize() => Initialize();

        public T GetSub<T>() where T : RContract, new() => GetOrCreate<T>(Target ?? this, "");

        public virtual void Dispose()
        {
            if (_owner == null) return;
            if (_contracts.TryGetValue(_owner, out var map) && map.TryGetValue(_key, out var current) && current == this)
                map.Remove(_key);
            _owner = null;
        }

        // One contract per owner, type and id: created, given its target, stored, then initialized.
        internal static T GetOrCreate<T>(object owner, string id) where T : RContract, new()
        {
            var map = _contracts.GetValue(owner, _ => new Dictionary<(Type, string), RContract>());
            var key = (typeof(T), id ?? "");
            if (map.TryGetValue(key, out var existing)) return (T) existing;

            var contract = new T();
            if (owner is GameObject) contract.Target = owner;
            contract._owner = owner;
            contract._key = key;
            map[key] = contract;
            contract.RunInitialize();
            return contract;
        }

        public class InputAttribute : Attribute
        {
            public InputAttribute(string description = null)
            {
            }
        }

        public class OutputAttribute : Attribute
        {
            public OutputAttribute(string description = null)
            {
            }
        }

        public class InternalAttribute : Attribute
        {
            public InternalAttribute(string description = null)
            {
            }
        }
    }

    public abstract class RContract<T> : RContract
    {
        protected RContract()
        {
        }

        protected RContract(object target) : base(target)
        {
        }
    }

    // Observing (or awaiting) the contract gives the contract itself once InitializeAsync finished.
    public abstract class RContractAsync<T> : RContract<T>, IObservable<T>
    {
        private readonly AsyncSubject<T> _initialized = new AsyncSubject<T>();

        protected abstract UniTask InitializeAsync();

        internal override void RunInitialize()
        {
            base.RunInitialize();
            UniTask.Awaiter awaiter;
            try
            {
                awaiter = InitializeAsync().GetAwaiter();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }
            if (awaiter.IsCompleted) Finish(awaiter);
            else awaiter.OnCompleted(() => Finish(awaiter));
        }

        private void Finish(UniTask.Awaiter awaiter)
        {
            try
            {
                awaiter.GetResult();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }
            _initialized.OnNext((T) (object) this);
            _initialized.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer) => _initialized.Subscribe(observer);

        public AsyncSubject<T> GetAwaiter() => _initialized;
    }

    public static class RContractExtensions
    {
        public static T GetOrCreate<T>(this Component component, string id = "") where T : RContract, new()
            => RContract.GetOrCreate<T>(component.gameObject, id);
    }

    // Contracts by type. Register throws on a second contract of the same type; disposing the
    // returned handle unregisters it.
    public class RContainer : IDisposable
    {
        private readonly object _gate = new object();
        private readonly Dictionary<Type, object> _contracts = new Dictionary<Type, object>();
        private readonly Dictionary<Type, object> _changes = new Dictionary<Type, object>();

        public IDisposable Register<T>(T contract) where T : class
        {
            lock (_gate)
            {
                if (_contracts.ContainsKey(typeof(T)))
                    throw new InvalidOperationException($"RContainer: {typeof(T).Name} is already registered");
                _contracts[typeof(T)] = contract;
            }
            Changes<T>().OnNext(contract);
            return new Registration(() => Unregister(contract));
        }

        private void Unregister<T>(T contract) where T : class
        {
            lock (_gate)
            {
                if (!_contracts.TryGetValue(typeof(T), out var current) || current != contract) return;
                _contracts.Remove(typeof(T));
            }
            Changes<T>().OnNext(null);
        }

        public T Resolve<T>() where T : class
        {
            lock (_gate)
            {
                return _contracts.TryGetValue(typeof(T), out var contract) ? (T) contract : null;
            }
        }

        // Emits the contract once it is registered (at once if it already is), then completes.
        public IObservable<T> ResolveAsync<T>() where T : class
        {
            return System.Reactive.Linq.Observable.Create<T>(observer =>
            {
                var subscription = new System.Reactive.Disposables.SingleAssignmentDisposable();
                var done = false;
                subscription.Disposable = ResolveStream<T>().Subscribe(contract =>
                {
                    if (contract == null || done) return;
                    done = true;
                    observer.OnNext(contract);
                    observer.OnCompleted();
                    subscription.Dispose();
                });
                return subscription;
            });
        }

        // Emits the registered contract (null when none) now and on every change.
        public IObservable<T> ResolveStream<T>() where T : class
        {
            return System.Reactive.Linq.Observable.Create<T>(observer =>
            {
                var changes = Changes<T>().Subscribe(observer);
                observer.OnNext(Resolve<T>());
                return changes;
            });
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _contracts.Clear();
                _changes.Clear();
            }
        }

        private System.Reactive.Subjects.Subject<T> Changes<T>()
        {
            lock (_gate)
            {
                if (!_changes.TryGetValue(typeof(T), out var subject))
                {
                    subject = new System.Reactive.Subjects.Subject<T>();
                    _changes[typeof(T)] = subject;
                }
                return (System.Reactive.Subjects.Subject<T>) subject;
            }
        }

        private sealed class Registration : IDisposable
        {
            private Action _dispose;

            public Registration(Action dispose)
            {
                _dispose = dispose;
            }

            public void Dispose()
            {
                var dispose = _dispose;
                _dispose = null;
                dispose?.Invoke();
            }
        }
    }
}
