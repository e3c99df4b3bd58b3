/*
 * Tab whose translation key is built from its TabType, so Ratings gives "clanwindow.tab.ratings".
 * The key is cached on first read, so later changes to Type leave it unchanged.
 */
using MiriZa.SDK.Localization;
using System;
using UnityEngine.UI;
using Utils.Extensions;

namespace UI.Windows
{
    public class ClanTab : Tab
    {
        public enum TabType
        {
            Clan,
            Ratings
        }

        public TabType Type;

        private string _translationKey;
        protected override string TranslationKey => _translationKey ?? (_translationKey = $"clanwindow.tab.{Type.ToString().ToLower()}");

        protected override void OnValidate()
        {
            if (!UnityEngine.Application.isPlaying)
                base.OnValidate();
        }
    }
}
