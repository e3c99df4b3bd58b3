/*
 * Labels a settings tab with a type. Its translation key is built once from that type, for example
 * "settingswindow.tab.about" for About, and then cached. The base validation runs only outside
 * play mode.
 */
using MiriZa.SDK.Localization;
using Managers;

namespace UI.Windows.SettingsWindow
{
	public class SettingsTab : Tab
	{
		public SettingsTabType Type;

		private string _translationKey;

		protected override string TranslationKey => _translationKey ?? (_translationKey = "settingswindow.tab." + Type.ToString().ToLower());

		protected override void OnValidate()
		{
			if (!UnityEngine.Application.isPlaying)
			{
				base.OnValidate();
			}
		}
	}
}
