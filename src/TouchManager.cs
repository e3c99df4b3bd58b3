/*
 * Turns taps on the board into split or shoot commands and passes drag events on.
 * CTouchInputManager is the contract registered with App.Input, carrying the target point and the
 * two commands. TouchManager counts a second click within 0.35 s of unscaled time as a double
 * click. It then writes the world point of the click and runs the command that matches the
 * controls window's button mode. Drag callbacks are re-raised through static events, so listeners
 * don't need a reference to this component.
 */
using Red;
using UI.Windows.GameControlsWindow;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

public class CTouchInputManager : Red.RContract<CTouchInputManager>
{
    /// <summary>
    /// Target point in world space, written just before either command runs.
    /// </summary>
    public ReactiveProperty<Vector2> SplitShootPoint = new ReactiveProperty<Vector2>();
    public ReactiveCommand SplitCommand = new ReactiveCommand();
    public ReactiveCommand ShootCommand = new ReactiveCommand();
}

public class TouchManager : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    #region Properties

    private bool _doubleClick = false;
    public Camera BoardCamera;
    /// <summary>
    /// Static events with no-op defaults, shared across all TouchManager instances.
    /// </summary>
    public static event DragEvent OnBeginDragEvent = a => { };
    public static event DragEvent OnEndDragEvent = a => { };
    public static event DragEvent OnDragEvent = a => { };

    #endregion

    private CTouchInputManager _contract;
    private CGameControlsWindow _controls;
    private float _doubleClickResetTimer;

    #region Unity_Callbacks

    private void Awake()
    {
        _contract = this.GetOrCreate<CTouchInputManager>("");
        App.Input.Register(_contract);
        App.Input.ResolveAsync<CGameControlsWindow>().Subscribe(a => _controls = a);
    }

    private void Update()
    {
        if (!_doubleClick)
            return;

        // Unscaled time keeps the double-click window running while the game's time scale is
        // paused or slowed.
        _doubleClickResetTimer -= Time.unscaledDeltaTime;

        if (_doubleClickResetTimer < 0)
            _doubleClick = false;
    }

    #endregion


    #region Main_Methods

    public void OnPointerClick(PointerEventData pointer)
    {
        // Split and shoot fire only when ControlsV2 is off. The flag stays set afterwards, so a
        // third quick click fires again.
        // _controls is assigned asynchronously in Awake; until it resolves a double click does nothing.
        if (_doubleClick && !SettingsManager.Reactive.ControlsV2.Value && _controls != null)
        {
            // The point is set before Execute, so command subscribers read this click's position.
            _contract.SplitShootPoint.Value = BoardCamera.ScreenToWorldPoint(pointer.position).ToVector2();
            if (_controls.SplitButtonMode.Value == ButtonModeType.Split)
                _contract.SplitCommand.Execute();
            else
                _contract.ShootCommand.Execute();
        }

        // Every click reopens the window. Clicks at 0 s and 0.2 s make a double click; at 0 s and
        // 0.4 s the flag is cleared at 0.35 s, and nothing fires.
        _doubleClick = true;
        _doubleClickResetTimer = 0.35f;
    }

    public delegate void DragEvent(PointerEventData ped);

    public void OnBeginDrag(PointerEventData pointer)
    {
        OnBeginDragEvent?.Invoke(pointer);
    }

    public void OnEndDrag(PointerEventData pointer)
    {
        OnEndDragEvent?.Invoke(pointer);
    }

    public void OnDrag(PointerEventData pointer)
    {
        OnDragEvent?.Invoke(pointer);
    }

    #endregion
}
