/*
 * A clickable tab whose label is localized by key and whose sprite and color switch between
 * selected and deselected. SetTabManager must be called before the first click, because clicking
 * an unselected tab passes it to the manager's SelectTab. Select is what sets the flag and changes
 * the visuals.
 */
using MiriZa.SDK.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class Tab : MonoBehaviour, ITranslatable, IPointerClickHandler
{
    [SerializeField]
    private TextMeshProUGUI _text;
    protected abstract string TranslationKey { get; }

    private void Start()
    {
        RefreshTranslation();
    }

    public void RefreshTranslation()
    {
        // Prefers the TextMeshPro label and falls back to the legacy Text field, so one of the two
        // must be assigned or this throws.
        if (_text != null)
        {
            _text.text = TranslationManager.GetTranslation(TranslationKey);
        }
        else
        {
            text.text = TranslationManager.GetTranslation(TranslationKey);
        }
    }

    public Text text;
    public bool isSelected = false;
    public Color SelectedColor, DeselectedColor;
    public Sprite SelectedSprite, DeselectedSprite;

    private TabManager manager;

    public void SetTabManager(TabManager manager)
    {
        this.manager = manager;
    }

    public void Select(bool sel)
    {
        this.isSelected = sel;
        var img = GetComponent<Image>();
        img.sprite = sel ? SelectedSprite : DeselectedSprite;
        img.color = sel ? SelectedColor : DeselectedColor;
    }

    #region EventHandlers

    /// <summary>
    /// Clicking a tab that is already selected does nothing.
    /// </summary>
    public void OnPointerClick(PointerEventData pointer)
    {
        if (!isSelected)
        {
            this.manager.SelectTab(this);
        }
    }

    #endregion

    /// <summary>
    /// In the editor outside play mode, editing isSelected in the inspector applies the matching
    /// sprite and color at once; this needs an Image on the same object.
    /// </summary>
    protected virtual void OnValidate()
    {
        if (!Application.isPlaying)
        {
            Select(isSelected);
        }
    }
}
