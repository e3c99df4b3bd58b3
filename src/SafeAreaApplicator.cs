/*
 * Fits a fully stretched RectTransform to the device safe area and refits it whenever the screen
 * orientation changes. All instances share one static property, created by the first Awake, that
 * polls Screen.orientation every frame and emits only on change. Subscribing replays the current
 * value, so enabling a component applies the safe area immediately.
 */
using MiriZa.SDK.Core;
using UI.Core.Extensions;
using UniRx;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class SafeAreaApplicator : MonoBehaviour
{
    private static IReadOnlyReactiveProperty<ScreenOrientation> _orientation;

    private RectTransform _rt;
    private bool _dirty = false;
    private readonly CompositeDisposable _dispose = new CompositeDisposable();

    private void Awake()
    {
        if (_orientation == null)
        {
            _orientation = Observable
                .EveryUpdate()
                .Select(_ => Screen.orientation)
                .DistinctUntilChanged()
                .ToReactiveProperty();
        }
        
        _rt = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        _orientation.Subscribe(ApplySafeArea).AddTo(_dispose);
        // The replay may have disabled this component before AddTo ran.
        if (!enabled) _dispose.Clear();
    }

    private void OnDisable()
    {
        // Clear rather than Dispose keeps the container usable for the next OnEnable.
        _dispose.Clear();
    }

    private void ApplySafeArea(ScreenOrientation orientation)
    {
        if (_rt == null)
            return;

        // Later calls find the anchors already shrunk, which the stretch check below would reject,
        // so Stretch runs first.
        if (_dirty)
            _rt.Stretch();

        var safeArea = Screen.safeArea;

        var anchorsStretched = _rt.anchorMin == Vector2.zero && _rt.anchorMax == Vector2.one;
        if (anchorsStretched)
        {
            var anchorMin = safeArea.position;
            var anchorMax = safeArea.position + safeArea.size;
            // Pixels become normalized anchors: on a 2400-pixel-high screen, a safe area from y
            // 100 to 2300 yields 0.042 and 0.958.
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;
            _rt.anchorMin = anchorMin;
            _rt.anchorMax = anchorMax;

            _dirty = true;
            
            Log.Verbose("Safe area applied to: " + _rt.transform.parent.name);
        }
        else
        {
            Log.Error("Safe area: Unknown window anchor, only stretch accepted");
            enabled = false;
        }
    }
}
