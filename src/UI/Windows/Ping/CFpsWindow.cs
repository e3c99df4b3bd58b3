/*
 * Window contract that drives its sub-canvas directly. The close command executes the canvas Close
 * and sets Closed. The open command executes Open and steps the state through Opening to Opened at
 * once. Initialization completes synchronously.
 */
using UI.Core;
using UniRx;
using UniRx.Async;

namespace UI.Windows.Ping
{
    public class CFpsWindow : WindowContract<CFpsWindow, Unit, int>
    {
        protected override UniTask InitializeWindow()
        {
            CUICanvas canvas = GetSub<CUICanvas>();

            CloseCommand
               .Subscribe(_ =>
                {
                    canvas.Close.Execute(true);
                    canvas.State.Value = CanvasStage.Closed;
                });

            OpenCommand
               .Subscribe(_ =>
                {
                    canvas.Open.Execute(true);
                    canvas.State.Value = CanvasStage.Opening;
                    canvas.State.Value = CanvasStage.Opened;
                });


            return UniTask.CompletedTask;
        }
    }
}
