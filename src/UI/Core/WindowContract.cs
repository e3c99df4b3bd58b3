using System;
using Red;
using UniRx;
using UniRx.Async;

namespace UI.Core
{
    /// <summary>
    /// Base of window contracts: opened with a TIn, closed with a TOut result. The window's stage is
    /// the shared CUICanvas of its object; Open acts while the window is Closed or Closing, Close
    /// while it is Opening or Opened.
    /// </summary>
    public abstract class WindowContract<T, TIn, TOut> : RContractAsync<T>, IWindow<T>, IDismissableWindow
        where T : WindowContract<T, TIn, TOut>, new()
    {
        public readonly ReactiveCommand<TIn> OpenCommand = new ReactiveCommand<TIn>();
        public readonly ReactiveCommand<TOut> CloseCommand = new ReactiveCommand<TOut>();

        public IReadOnlyReactiveProperty<CanvasStage> State { get; private set; }
        public IReadOnlyReactiveProperty<bool> IsClosed { get; private set; }

        public IObservable<Unit> OnOpening => _onOpening;
        /// <summary>
        /// Emits the result when closing starts (also when a window jumps straight to Closed).
        /// </summary>
        public IObservable<TOut> OnClosing => _onClosing;
        public IObservable<TOut> OnClosed => _onClosed;

        private readonly Subject<Unit> _onOpening = new Subject<Unit>();
        private readonly Subject<TOut> _onClosing = new Subject<TOut>();
        private readonly Subject<TOut> _onClosed = new Subject<TOut>();

        private CUICanvas _canvas;
        private CanvasStage _lastStage = CanvasStage.Closed;
        private TOut _result;

        protected override UniTask InitializeAsync()
        {
            _canvas = GetSub<CUICanvas>();
            _canvas.Window = this;
            State = _canvas.State;
            IsClosed = _canvas.State.Select(s => s == CanvasStage.Closed).ToReadOnlyReactiveProperty();

            _lastStage = _canvas.State.Value;
            _canvas.State.Subscribe(OnStage);

            // Subscribed before InitializeWindow, so a window's own handlers run after these.
            OpenCommand.Subscribe(_ => OpenCanvas());
            CloseCommand.Subscribe(CloseCanvas);

            return InitializeWindow();
        }

        /// <summary>
        /// Runs synchronously up to its first await, so members it creates exist once the contract
        /// is returned.
        /// </summary>
        protected virtual UniTask InitializeWindow()
        {
            return UniTask.CompletedTask;
        }

        public virtual bool Open()
        {
            return Open(default(TIn));
        }

        public bool Open(TIn argument)
        {
            if (!CanOpen) return false;
            OpenCommand.Execute(argument);
            return true;
        }

        /// <summary>
        /// Closes with default(TOut) as the result.
        /// </summary>
        public bool Close()
        {
            return Close(default(TOut));
        }

        public virtual bool Close(TOut result)
        {
            if (!CanClose) return false;
            CloseCommand.Execute(result);
            return true;
        }

        /// <summary>
        /// Opens the window and emits its result once, at the chosen stage of the next close. A
        /// window that is already open answers default(TOut) at once.
        /// </summary>
        public IObservable<TOut> OpenAndResultAsync(TIn argument, ObserveWindowStage stage = ObserveWindowStage.Closing)
        {
            var result = new AsyncSubject<TOut>();
            var source = stage == ObserveWindowStage.Closing ? OnClosing : OnClosed;
            var subscription = source.Take(1).Subscribe(result);

            if (!Open(argument))
            {
                subscription.Dispose();
                result.OnNext(default(TOut));
                result.OnCompleted();
            }

            return result;
        }

        private bool CanOpen => _canvas != null &&
                                (_canvas.State.Value == CanvasStage.Closed || _canvas.State.Value == CanvasStage.Closing);

        private bool CanClose => _canvas != null &&
                                 (_canvas.State.Value == CanvasStage.Opened || _canvas.State.Value == CanvasStage.Opening);

        private void OpenCanvas()
        {
            // OpenCommand may be executed directly (CChatWindow), so the stage is checked here too.
            if (!CanOpen) return;
            _result = default(TOut);
            _canvas.Open.Execute(false);
        }

        private void CloseCanvas(TOut result)
        {
            if (!CanClose) return;
            _result = result;
            _canvas.Close.Execute(false);
        }

        private void OnStage(CanvasStage stage)
        {
            var previous = _lastStage;
            if (stage == previous) return;
            _lastStage = stage;

            switch (stage)
            {
                case CanvasStage.Opening:
                    _onOpening.OnNext(Unit.Default);
                    break;
                case CanvasStage.Opened:
                    if (previous != CanvasStage.Opening)
                        _onOpening.OnNext(Unit.Default);
                    break;
                case CanvasStage.Closing:
                    _onClosing.OnNext(_result);
                    break;
                case CanvasStage.Closed:
                    if (previous != CanvasStage.Closing)
                        _onClosing.OnNext(_result);
                    _onClosed.OnNext(_result);
                    break;
            }
        }

        // A window whose result is an object is only closed by its own buttons: a bare close would
        // hand its caller null.
        bool IDismissableWindow.CanDismiss => typeof(TOut).IsValueType;

        bool IDismissableWindow.Dismiss()
        {
            return Close();
        }
    }
}
