// Stand-in for UniRx.Async (UniTask): awaitable UniTask/UniTask<T> and their async method builders.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UniRx.Async.CompilerServices;

namespace UniRx.Async
{
    // An async method runs synchronously up to its first pending await; continuations run inside
    // the call that completes the awaited thing.
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Promise _promise;

        internal UniTask(Promise promise)
        {
            _promise = promise;
        }

        public static UniTask CompletedTask => default(UniTask);

        public Awaiter GetAwaiter() => new Awaiter(_promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise _promise;

            internal Awaiter(Promise promise)
            {
                _promise = promise;
            }

            public bool IsCompleted => _promise == null || _promise.IsCompleted;

            public void GetResult() => _promise?.ThrowIfFaulted();

            public void OnCompleted(Action continuation)
            {
                if (_promise == null) continuation();
                else _promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Promise<T> _promise;
        private readonly T _result;

        internal UniTask(Promise<T> promise)
        {
            _promise = promise;
            _result = default(T);
        }

        /// <summary>
        /// Internal here, while UniTask offers a public constructor for an already finished result.
        /// </summary>
        internal UniTask(T result)
        {
            _promise = null;
            _result = result;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _task;

            internal Awaiter(UniTask<T> task)
            {
                _task = task;
            }

            public bool IsCompleted => _task._promise == null || _task._promise.IsCompleted;

            public T GetResult() => _task._promise == null ? _task._result : _task._promise.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (_task._promise == null) continuation();
                else _task._promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    internal class Promise
    {
        private readonly object _gate = new object();
        private List<Action> _continuations;
        private ExceptionDispatchInfo _error;
        private volatile bool _completed;

        // The boxed state machine's MoveNext, shared by every copy of the builder.
        internal Action Runner;

        public bool IsCompleted => _completed;

        public void OnCompleted(Action continuation)
        {
            lock (_gate)
            {
                if (!_completed)
                {
                    (_continuations ??= new List<Action>()).Add(continuation);
                    return;
                }
            }
            continuation();
        }

        public void ThrowIfFaulted() => _error?.Throw();

        public void SetException(Exception error) => Complete(ExceptionDispatchInfo.Capture(error));

        protected void Complete(ExceptionDispatchInfo error)
        {
            List<Action> continuations;
            lock (_gate)
            {
                if (_completed) return;
                _error = error;
                _completed = true;
                continuations = _continuations;
                _continuations = null;
            }
            if (continuations == null) return;
            foreach (var continuation in continuations) continuation();
        }

        public void SetResult() => Complete(null);
    }

    internal sealed class Promise<T> : Promise
    {
        private T _result;

        public void SetResult(T result)
        {
            _result = result;
            Complete(null);
        }

        public T GetResult()
        {
            ThrowIfFaulted();
            return _result;
        }
    }
}

namespace UniRx.Async.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        private Promise _promise;

        public static AsyncUniTaskMethodBuilder Create() => default(AsyncUniTaskMethodBuilder);

        public UniTask Task => _promise == null ? default(UniTask) : new UniTask(_promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult() => _promise?.SetResult();

        public void SetException(Exception exception)
        {
            _promise ??= new Promise();
            _promise.SetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise();
            awaiter.OnCompleted(BuilderUtil.Runner(_promise, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise();
            awaiter.UnsafeOnCompleted(BuilderUtil.Runner(_promise, ref stateMachine));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> _promise;
        private T _result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default(AsyncUniTaskMethodBuilder<T>);

        public UniTask<T> Task => _promise == null ? new UniTask<T>(_result) : new UniTask<T>(_promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            if (_promise == null) _result = result;
            else _promise.SetResult(result);
        }

        public void SetException(Exception exception)
        {
            _promise ??= new Promise<T>();
            _promise.SetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            awaiter.OnCompleted(BuilderUtil.Runner(_promise, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            awaiter.UnsafeOnCompleted(BuilderUtil.Runner(_promise, ref stateMachine));
        }
    }

    internal static class BuilderUtil
    {
        // Boxes the state machine once (on its first pending await); later awaits reuse the box.
        public static Action Runner<TStateMachine>(Promise promise, ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine
        {
            if (promise.Runner == null)
            {
                IAsyncStateMachine boxed = stateMachine;
                promise.Runner = boxed.MoveNext;
            }
            return promise.Runner;
        }
    }
}
