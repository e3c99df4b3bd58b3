using Red;
using UI.Core.ClientModels;
using UniRx;
using UniRx.Async;

namespace UI.Core
{
    /// <summary>
    /// The UI manager's contract: window lookup, shadow requests and the number of open windows
    /// that hold a shadow (what the back key closes).
    /// </summary>
    public class CUIManager : RContract<CUIManager>
    {
        public readonly ReactiveCommand<UIShadowRequest> RequestShadowCommand = new ReactiveCommand<UIShadowRequest>();

        internal readonly ReactiveProperty<int> StackSize = new ReactiveProperty<int>(0);
        internal UIManager Manager;

        public IReadOnlyReactiveProperty<int> WindowsStackSize => StackSize;

        public UniTask<T> ResolveWindow<T>()
            where T : RContract<T>, IWindow<T>, new()
        {
            return Manager.ResolveWindow<T>();
        }
    }
}
