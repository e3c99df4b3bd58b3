/*
 * Turns mouse and keyboard input into the CMouseInputManager contract's points and into split and
 * shoot events. Awake registers the contract with the input container. Start resolves the camera
 * contract, and FixedUpdate does nothing until that arrives. Each frame, Update turns the cursor
 * into an offset from screen centre clamped to length 1 and checks clicks and keys. Each physics
 * step, FixedUpdate turns that offset into a world move point and, unless Q is held, copies it to
 * the shoot point.
 */
using System;
using Red;
using UniRx;
using UnityEngine;
using Utils;

#region Contract

/// <summary>
/// Reactive values that other components read: the clamped cursor offset, the world point to move
/// to and the world point to shoot at.
/// </summary>
public class CMouseInputManager : RContract<CMouseInputManager> {
    public ReactiveProperty<Vector2> CursorNormalOrLess = new ReactiveProperty<Vector2>(Vector2.zero);
    public ReactiveProperty<Vector2> MovePoint          = new ReactiveProperty<Vector2>(Vector2.zero);
    public ReactiveProperty<Vector2> ShootPoint         = new ReactiveProperty<Vector2>(Vector2.zero);
}

#endregion

public class MouseInputManager : MonoBehaviour {
    private const float ClickSerieMaximumDelay = 0.30f;
    private const float AntiSplitDelay         = 0.15f;
    private const float AntiShootDelay         = 0.12f;

    /// <summary>
    /// Static, so calling EnableSplitEvents or EnableShootEvents on any instance switches the
    /// events for all of them.
    /// </summary>
    private static bool enableSplitEventsFlag = true;
    private static bool enableShootEventsFlag = true;

    /// <summary>
    /// Counts left clicks toward a double click; it resets when the window runs out or when the
    /// second click lands.
    /// </summary>
    private int      _clickSerie           = 0;
    private float    _clickSerieResetTime  = 0;
    private float    _nextSplitTime        = 0;
    private float    _nextShootTime        = 0;
    private Vector2  _cursorWorldPoint     = Vector2.zero;
    private bool     _qPressed             = false;

    private CMouseInputManager   _contract;
    private Managers.CCameraManager _cameraManager;

    /// <summary>
    /// The events start with empty handlers, so raising them needs no null check.
    /// </summary>
    public event Action<Vector2> SplitHandler = a => { };
    public event Action<Vector2> ShootHandler = a => { };

    private void Awake() {
        _contract = this.GetOrCreate<CMouseInputManager>();
        App.Input.Register(_contract);
    }

    private async void Start() {
        _cameraManager = await App.Common.ResolveAsync<Managers.CCameraManager>();
    }

    private void Update() {
        if (_qPressed) {
            _contract.ShootPoint.Value = _cursorWorldPoint;
        } else {
            Vector2 cno = _contract.CursorNormalOrLess.Value;
            cno.x = Input.mousePosition.x - Screen.width / 2.0f;
            cno.y = Input.mousePosition.y - Screen.height / 2.0f;
            // The offset is measured in tenths of screen width. At 1920 wide, a cursor 96 px right
            // of centre gives (0.5, 0), and one 384 px right gives (2, 0), which is clamped to (1,
            // 0).
            cno /= (Screen.width / 10.0f);
            if (cno.magnitude > 1.0f) cno.Normalize();
            _contract.CursorNormalOrLess.Value = cno;
        }

        HandleMouseEvents();
        HandleKeyboardEvents();
    }

    private void FixedUpdate() {
        if (_cameraManager == null) return;
        
        Vector2 screenCenter = new Vector2(Screen.width / 2.0f, Screen.height / 2.0f);

        _cursorWorldPoint = _cameraManager.UICamera.Value
            .ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));

        // An offset of exactly zero has no direction, so the move point keeps its last value.
        if (_contract.CursorNormalOrLess.Value == Vector2.zero)return;

        var cnol = _contract.CursorNormalOrLess.Value;
        var normCnol = cnol.normalized;
        // The unit direction is pushed one screen height out from the centre. At 1920x1080,
        // direction (1, 0) gives screen point (2040, 540), past the right edge.
        Vector2 screenPos = new Vector2(normCnol.x, normCnol.y) * Screen.height + screenCenter;
        _contract.MovePoint.Value = _cameraManager.UICamera.Value.ScreenToWorldPoint(screenPos);
        // While Q is held, Update aims the shoot point at the cursor.
        if (!_qPressed) _contract.ShootPoint.Value = _contract.MovePoint.Value;
    }

    private void HandleMouseEvents() {
        if (Input.GetMouseButtonDown(0)) {
            // A first click opens a 0.30 second window; a second click inside it fires split and
            // closes the series.
            if (_clickSerie == 0) {
                _clickSerie++;
                _clickSerieResetTime = Time.realtimeSinceStartup + ClickSerieMaximumDelay;
            } else {
                _clickSerie = 0;
                if (enableSplitEventsFlag) {
                    SplitHandler(_cursorWorldPoint);
                    // Mouse splits ignore the split cooldown but still set it, so Space cannot
                    // split again for 0.15 seconds.
                    _nextSplitTime = Time.realtimeSinceStartup + AntiSplitDelay;
                }
            }
        }

        // This check runs after the click check, so a second click in the first frame past the
        // deadline still counts.
        if (_clickSerie > 0 && _clickSerieResetTime < Time.realtimeSinceStartup) {
            _clickSerie = 0;
        }

        if (Input.GetMouseButtonDown(1)) {
            if (enableShootEventsFlag && _nextShootTime < Time.realtimeSinceStartup) {
                ShootHandler(_cursorWorldPoint);
                _nextShootTime = Time.realtimeSinceStartup + AntiShootDelay;
            }
        }
    }

    private void HandleKeyboardEvents() {
        if (Input.GetKeyDown(KeyCode.Space)) {
            if (enableSplitEventsFlag && _nextSplitTime < Time.realtimeSinceStartup) {
                SplitHandler(_cursorWorldPoint);
                _nextSplitTime = Time.realtimeSinceStartup + AntiSplitDelay;
            }
        }

        // Uses GetKey, unlike Space's GetKeyDown, so holding W keeps shooting about every 0.12
        // seconds.
        if (Input.GetKey(KeyCode.W)) {
            if (enableShootEventsFlag && _nextShootTime < Time.realtimeSinceStartup) {
                ShootHandler(_cursorWorldPoint);
                _nextShootTime = Time.realtimeSinceStartup + AntiShootDelay;
            }
        }

        // Q is read after the other handlers, so a change takes effect in later steps rather than
        // in this frame's Update.
        _qPressed = Input.GetKey(KeyCode.Q);
    }

    public void EnableSplitEvents(bool enable) {
        enableSplitEventsFlag = enable;
    }

    public void EnableShootEvents(bool enable) {
        enableShootEventsFlag = enable;
    }
}
