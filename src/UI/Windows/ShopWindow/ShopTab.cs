/*
 * Tab of the shop window whose Type selects a page and builds its translation key, for example
 * Boosts gives "shopwindow.tab.boosts", cached on first read.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.ShopWindow
{
	public class ShopTab : Tab
	{
		public enum ShopTabType
		{
            Skins,
            Smiles,
            Boosts,
            Coins
        }
		
		public ShopTabType Type;
		private string _translationKey;

		protected override string TranslationKey {
			get { return _translationKey ?? (_translationKey = "shopwindow.tab." + Type.ToString().ToLower()); }
		}

		/// <summary>
		/// Base validation runs only in the editor outside play mode.
		/// </summary>
		protected override void OnValidate()
		{
			if (!Application.isPlaying)
			{
				base.OnValidate();
			}
		}
	}
}
