using System;
using Red;
using UniRx;

namespace UI.Core
{
    /// <summary>
    /// Shared stage of one window object. Open and Close (argument: force) are carried out by the
    /// window's animator, which moves State through Opening to Opened and Closing to Closed.
    /// </summary>
    public class CUICanvas : RContract<CUICanvas>
    {
        public readonly ReactiveProperty<CanvasStage> State = new ReactiveProperty<CanvasStage>(CanvasStage.Closed);

        public readonly ReactiveCommand<bool> Open = new ReactiveCommand<bool>();
        public readonly ReactiveCommand<bool> Close = new ReactiveCommand<bool>();

        /// <summary>
        /// Fire on each change to that stage, not for the stage current at subscription.
        /// </summary>
        public readonly IObservable<Unit> OnOpening;
        public readonly IObservable<Unit> OnOpened;
        public readonly IObservable<Unit> OnClosed;

        public readonly IReadOnlyReactiveProperty<bool> IsOpened;

        /// <summary>
        /// Set by the window contract on this object, for the UI manager.
        /// </summary>
        internal IDismissableWindow Window;

        public CUICanvas()
        {
            OnOpening = StageEntered(CanvasStage.Opening);
            OnOpened = StageEntered(CanvasStage.Opened);
            OnClosed = StageEntered(CanvasStage.Closed);
            IsOpened = State.Select(s => s == CanvasStage.Opened).ToReadOnlyReactiveProperty();
        }

        private IObservable<Unit> StageEntered(CanvasStage stage)
        {
            // ReactiveProperty replays its value and never repeats an equal one, so after the
            // replay every value is a change.
            return State.Skip(1).Where(s => s == stage).Select(_ => Unit.Default);
        }
    }
}
