/*
 * Friends window tab whose translation key is built once from its Type. For example, Online gives
 * friendswindow.tab.online.
 */
using UnityEngine;

public class FriendTab : Tab {
    public TabType Type;

    private string _translationKey;
    protected override string TranslationKey => _translationKey ?? (_translationKey = $"friendswindow.tab.{Type.ToString().ToLower()}");
    
    protected override void OnValidate() {
        if (!Application.isPlaying) {
            base.OnValidate();
        }
    }

    public enum TabType {
        All,
        Online
    }
}
