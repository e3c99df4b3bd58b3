/*
 * Clickable emoticon icon that shows how many of its skin the account holds, and raises OnClick
 * when the icon may be used.
 */
using System;
using Battle.Skins;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class EmoticonIcon : MonoBehaviour, IPointerClickHandler {
    [SerializeField] private MassSkin _skin;
    [SerializeField] private TextMeshProUGUI _countText;

    private int _count = -1;
    public event Action<EmoticonIcon> OnClick;

    public MassSkin Skin {
        get { return _skin; }
    }
    
    /// <summary>
    /// Reads the count every frame but rewrites the text only when the count changes. Because
    /// _count starts at -1, the first poll writes the text unless the count itself is -1.
    /// </summary>
    void Update() {
        if (_skin == MassSkin.Default)
            return;
        
        var count = GameBoard.accInfo.GetSmileCount(_skin);
        if (_count == count)
            return;

        _count = count;
        _countText.text = count.ToString();
    }

    /// <summary>
    /// The default skin is always clickable. Any other skin needs a positive count from the last
    /// poll.
    /// </summary>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
        if (_skin != MassSkin.Default && _count <= 0)
            return;

        OnClick?.Invoke(this);
    }
}
