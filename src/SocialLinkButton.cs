/*
 * A button that opens a community page or a store listing chosen by its serialized type. Start
 * attaches the click handler and deactivates store buttons on platforms where they don't apply.
 * OnClick opens the matching address with Application.OpenURL, or a store page through NPBinding.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SocialLinkButton : MonoBehaviour
{
    public enum Type
    {
        Vkontakte,
        Facebook,
        Google,
        Apple,
        Amazon
    }

    [SerializeField]
    private Type _type;

    [SerializeField]
    private Sprite _vkSprite, _facebookSprite, _googleSprite, _appleSprite, _amazonSprite;

    private Button _button;
    private Image _image;

    private void Start()
    {
        _button = GetComponent<Button>();
        _image = GetComponent<Image>();
        _button.onClick.AddListener(OnClick);
        switch (_type)
        {
            // The two community types stay active on every platform.
            case Type.Vkontakte:
                break;
            case Type.Facebook:
                break;
            case Type.Google:
                // SetActive deactivates the whole GameObject, so the button is hidden, not merely
                // disabled; for example, Google is shown on Android and hidden on iOS.
                gameObject.SetActive(Application.platform == RuntimePlatform.Android);
                break;
            case Type.Apple:
                gameObject.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);
                break;
            case Type.Amazon:
                // The trailing && false makes this false on every platform, so the Amazon button
                // is always deactivated.
                gameObject.SetActive(Application.platform == RuntimePlatform.Android && false);
                break;
        }
    }

    private void OnClick()
    {
        switch (_type)
        {
            case Type.Vkontakte:
                // These addresses and app ids repeat the values in Config instead of referring to
                // them, so editing Config alone does not change what these buttons open.
                Application.OpenURL("https://vk.com/samplegamecommunity");
                break;
            case Type.Facebook:
                Application.OpenURL("https://www.facebook.com/SampleGamePage");
                break;
            case Type.Google:
                NPBinding.Utility.OpenStoreLink("GOOGLE_APP_ID_PLACEHOLDER");
                break;
            case Type.Apple:
                NPBinding.Utility.OpenStoreLink("APPLE_APP_ID_PLACEHOLDER");
                break;
            case Type.Amazon:
                Application.OpenURL("http://www.amazon.com/gp/mas/dl/android?p=GOOGLE_APP_ID_PLACEHOLDER");
                break;
            default:
                // Reached only by a value outside the enum, such as one produced by a cast.
                throw new ArgumentOutOfRangeException();
        }
    }
}
