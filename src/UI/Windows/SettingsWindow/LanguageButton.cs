/*
 * Represents a language entry that carries its language id. It fires its own click event on
 * pointer click, and SettingsWindow attaches the language switch to that event.
 */
using MiriZa.SDK.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Windows.SettingsWindow
{
	public class LanguageButton : MonoBehaviour, IPointerClickHandler
	{
		public TranslationLanguage langId;

		public Button.ButtonClickedEvent onClick { get; } = new Button.ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			onClick.Invoke();
		}
	}
}
