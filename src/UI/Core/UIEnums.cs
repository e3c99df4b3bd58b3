using System;

namespace UI.Core
{
    public enum CanvasStage
    {
        Closed,
        Opening,
        Opened,
        Closing
    }

    /// <summary>
    /// The stage at which OpenAndResultAsync hands back the window's result.
    /// </summary>
    public enum ObserveWindowStage
    {
        Closing,
        Closed
    }

    /// <summary>
    /// Marks a contract as a window the UI manager can resolve.
    /// </summary>
    public interface IWindow<T>
    {
    }

    /// <summary>
    /// A window's MonoBehaviour; ContractType is the window contract it presents.
    /// </summary>
    public interface IPresenter
    {
        Type ContractType { get; }
    }

    /// <summary>
    /// What the UI manager needs of a window to dismiss it (back key, click on the shadow).
    /// </summary>
    internal interface IDismissableWindow
    {
        bool CanDismiss { get; }
        bool Dismiss();
    }
}
