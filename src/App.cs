using Red;
using RedExtension;
using UnityEngine;

public static class App {
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void BeforeSceneLoad() {
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void AfterSceneLoad() {
    }

    /// <summary>
    /// Separate containers keep the dependencies for network, input, common services and UI windows
    /// apart.
    /// </summary>
    public static readonly RContainer Network = new RContainer();

    ///<summary>Ввод.</summary>
    public static readonly RContainer Input = new RContainer();

    ///<summary>Эвенты, разрешения приложения и тд.</summary>
    public static readonly RContainer Common = new RContainer();

    ///<summary>UI окна каждого уровня роутера.</summary>
    public static readonly RContainerUI UI = new RContainerUI();
}
