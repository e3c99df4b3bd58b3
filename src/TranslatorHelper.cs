/*
 * Localizes a UI Text and a TextMesh on the same object, either or both, through the legacy
 * translation manager. OnEnable first fills any unassigned target from the object's own
 * components. Then OnEnable and RefreshTranslation each translate whichever targets are present.
 */
using System;
using MiriZa.SDK.Localization;
using UnityEngine;
using UnityEngine.UI;

public class TranslatorHelper : TranslatableBehaviour
{
    public Text TextLabel;

    public TextMesh TextMesh;

    public string LocalizationKey; //ignored when null

    /// <summary>
    /// Unlike OnEnable, this does not look up missing components, so the targets must already be
    /// assigned.
    /// </summary>
    public override void RefreshTranslation()
    {
        if (TextLabel != null)
        {
            TranslateText();
        }

        if (TextMesh != null)
        {
            TranslateTextMesh();
        }
    }

    

    private void OnEnable()
    {
        if (TextLabel == null)
        {
            TextLabel = gameObject.GetComponent<Text>();
        }
        if (TextMesh == null)
        {
            TextMesh =gameObject.GetComponent<TextMesh>();
        }
        if (TextLabel != null)
        {
            TranslateText();
        }

        if (TextMesh != null)
        {
            TranslateTextMesh();
        }
    }

    private void TranslateTextMesh()
    {
        // A target is translated when a key longer than two characters is set, or else when its
        // current text starts with "@", and that text is then used as the key. The explicit key
        // wins when both apply. For example, "@title" with a null key looks up "@title", while a
        // two-character key is ignored. After the text is replaced, later refreshes without a key
        // translate again only if the new text still starts with "@".
        if (TextMesh.text.StartsWith("@") || this.LocalizationKey != null && LocalizationKey.Length > 2)
        {
            string translation;
            if (this.LocalizationKey != null && LocalizationKey.Length > 2)
                translation = Legacy_TranslationManager.GetTranslation(LocalizationKey);
            else
                translation = Legacy_TranslationManager.GetTranslation(TextMesh.text);

            this.TextMesh.text = translation;
        }
    }

    /// <summary>
    /// Same rules as TranslateTextMesh, applied to the UI Text.
    /// </summary>
    private void TranslateText()
    {
        if (TextLabel.text.StartsWith("@") || this.LocalizationKey != null && LocalizationKey.Length > 2)
        {
            string translation;
            if (this.LocalizationKey != null && LocalizationKey.Length > 2)
                translation = Legacy_TranslationManager.GetTranslation(LocalizationKey);
            else
                translation = Legacy_TranslationManager.GetTranslation(TextLabel.text);

            this.TextLabel.text = translation;
        }
    }
}
