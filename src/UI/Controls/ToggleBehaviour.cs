/*
 * Binds a button both ways to a boolean ReactiveProperty. Awake hooks the click, and BindTo makes
 * the checkmark follow the property. Each click flips the value, and the subscription then shows
 * the new value.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
    /// <summary>
    /// An on/off switch bound both ways to a boolean property: a click flips the property, and the
    /// checkmark follows its value.
    /// </summary>
    public class ToggleBehaviour : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private GameObject _checkmark;

        private ReactiveProperty<bool> _property;
        private IDisposable _subscription;

        private void Awake()
        {
            if (_button == null)
                _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);
        }

        public void BindTo(ReactiveProperty<bool> property)
        {
            // Rebinding drops the old subscription first, so the checkmark follows only the newest
            // property.
            _subscription?.Dispose();
            _property = property;
            // ReactiveProperty replays its current value on Subscribe, so the checkmark matches
            // the property at once.
            _subscription = property.Subscribe(Show);
        }

        private void OnClick()
        {
            // Clicks before BindTo is called do nothing.
            if (_property != null)
                _property.Value = !_property.Value;
        }

        private void Show(bool isOn)
        {
            if (_checkmark != null)
                _checkmark.SetActive(isOn);
        }

        private void OnDestroy()
        {
            _subscription?.Dispose();
            _subscription = null;
        }
    }
}
