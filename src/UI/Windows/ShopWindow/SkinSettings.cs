/*
 * One skin cell in the skins panel: on enable it shows the localized name keyed by "@Skin_" plus
 * the skin, and a pointer click raises OnClick with that skin.
 */
using Battle.Skins;
using Scriptable;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

namespace UI.Windows.ShopWindow {
	public class SkinSettings : MonoBehaviour, IPointerClickHandler
    {
	    [SerializeField] private TextMeshProUGUI _nameText;
	    [SerializeField] private PlayerSkinItem _resource;
	    public PlayerSkinItem Resource => _resource;
        public Image SelectableImage;
        public Image LockImage;
        /// <summary>
        /// Starts with an empty handler so Invoke works when nothing has subscribed.
        /// </summary>
        public event Action<PlayerSkin> OnClick = (skin) => { };

        private void OnEnable() {
	        _nameText.text = Legacy_TranslationManager.GetTranslation("@Skin_" + _resource.Skin);
        }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
	        OnClick.Invoke(_resource.Skin);
        }
    }
}
