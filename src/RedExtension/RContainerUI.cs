/*
 * Wraps an RContainer that caches UI windows and the CUIManager that creates them.
 */
using System;
using Red;
using UI.Core;
using UniRx;
using UniRx.Async;

namespace RedExtension
{
  public class RContainerUI : IDisposable
  {
    /// <summary>
    /// Tracks the latest CUIManager registered in the container, so ResolveWindow can skip the
    /// async wait once a manager exists.
    /// </summary>
    private readonly IReadOnlyReactiveProperty<CUIManager> _manager;
    private readonly RContainer                            _container = new RContainer();

    public RContainerUI()
    {
      _manager = _container.ResolveStream<CUIManager>()
                           .ToReactiveProperty();
    }

    public void RegisterManager(CUIManager manager)
    {
      _container.Register(manager);
    }

    /// <summary>
    /// Returns an already registered window if there is one. Otherwise it asks the manager to build
    /// the window, then registers it so the next call for T gets the same instance.
    /// </summary>
    public async UniTask<T> ResolveWindow<T>()
      where T : RContract<T>, IWindow<T>, new()
    {
      var sc = _container.Resolve<T>();
      if (sc != null) return sc;
      // Falls back to waiting on the container until a manager is registered through
      // RegisterManager.
      var manager = _manager.Value ?? await _container.ResolveAsync<CUIManager>();
      var ret     = await manager.ResolveWindow<T>();
      _container.Register(ret);
      return ret;
    }

    public IObservable<CUIManager> ResolveManager()
    {
      return _container.ResolveAsync<CUIManager>();
    }

    public void Dispose()
    {
      _container.Dispose();
    }
  }
}
