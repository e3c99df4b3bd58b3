/*
 * Drives the emoticon selection panel. It registers a CEmoticonsPanel contract and waits for it,
 * then wires each child EmoticonIcon's click to selection and remembers the icon whose skin is
 * MassSkin.Default. Visibility changes on the contract slide the panel in or out horizontally. A
 * coroutine polls the account every 0.2 seconds, shows only owned emoticons and falls back to the
 * default icon when the selected one is no longer owned.
 */
using System;
using System.Collections;
using Battle.Skins;
using DG.Tweening;
using Red;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class EmoticonPanel : MonoBehaviour
{
    [SerializeField] Image _selectFrame;

    RectTransform _rt;

    EmoticonIcon[] _allIcons;

    EmoticonIcon _defaultIcon;

    CEmoticonsPanel _contract;

    async void Start()
    {
        _contract = this.GetOrCreate<CEmoticonsPanel>();
        App.Common.Register(_contract);
        // Everything below needs the contract ready; Unity does not await an async Start, so the
        // rest runs whenever the await completes.
        await _contract;
        _rt = GetComponent<RectTransform>();

        _allIcons = GetComponentsInChildren<EmoticonIcon>(true);
        foreach (var icon in _allIcons)
        {
            icon.OnClick += OnSkinSelected;
            if (icon.Skin == MassSkin.Default)
                _defaultIcon = icon;
        }

        Bind();

        StartCoroutine(CheckIcons());
    }

    void Bind()
    {
        _contract.IsVisible.Subscribe(StateChanged);
    }

    IEnumerator CheckIcons()
    {
        var waiter = new WaitForSeconds(0.2f);
        while (true)
        {
            var activeCells = 0;
            foreach (var icon in _allIcons)
            {
                var active = GameBoard.accInfo.GetSmileCount(icon.Skin) > 0;
                if (icon.gameObject.activeSelf != active)
                    icon.gameObject.SetActive(active);
                // A selected emoticon whose count dropped to zero is replaced by the default
                // selection.
                if (!active && _contract.Selected.Value == icon.Skin)
                    OnSkinSelected(_defaultIcon);
                if (active)
                    activeCells++;
            }

            _contract.AvailableSmiles.Value = activeCells;
            yield return waiter;
        }
    }

    void StateChanged(bool isVisibleNow)
    {
        if (!isVisibleNow)
        {
            // DOKill stops a running slide so opposite tweens do not fight; hidden is x = -120,
            // shown is x = 0, y unchanged.
            _rt.DOKill();
            _rt.DOAnchorPos3D(new Vector3(-120, _rt.anchoredPosition.y, 0), 0.2f).SetEase(Ease.InBack);
        }
        else
        {
            _rt.DOKill();
            _rt.DOAnchorPos3D(new Vector3(0, _rt.anchoredPosition.y, 0), 0.2f).SetEase(Ease.OutBack);
        }
    }

    void OnSkinSelected(EmoticonIcon icon)
    {
        _contract.Selected.Value = icon.Skin;

        // First sibling under the chosen icon makes the frame draw behind it, centred at zero
        // offset.
        _selectFrame.transform.SetParent(icon.transform);
        _selectFrame.transform.SetAsFirstSibling();
        _selectFrame.transform.localPosition = Vector3.zero;
    }
}
