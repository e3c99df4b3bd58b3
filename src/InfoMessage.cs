/*
 * A singleton status line that starts hidden. SetText shows a message, fades it in over 0.9 s and
 * restarts the hide timer, so a new message always gets a full 8 s before a 0.9 s fade-out and
 * deactivation.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoMessage : MonoBehaviour
{
    public static InfoMessage Instance;
    private TextMeshProUGUI _text;
    private void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
        _text = GetComponent<TextMeshProUGUI>();
    }

    public void SetText(string text)
    {
        gameObject.SetActive(true);
        _text.CrossFadeAlpha(1f, 0.9f, true);
        _text.text = text;
        StopAllCoroutines();
        StartCoroutine(HideText());
    }

    private IEnumerator HideText()
    {
        yield return new WaitForSeconds(8f);
        _text.CrossFadeAlpha(0, 0.9f, true);
        yield return new WaitForSeconds(1f);
        gameObject.SetActive(false);
    }
}
