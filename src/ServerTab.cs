using UnityEngine;

/// <summary>
/// Tab content for a specific room type.
/// </summary>
public class ServerTab : Tab
{
    public RoomType roomType;

    // Cache translation key to avoid ToLower() per frame/update
    private string _translationKey;
    /// <summary>
    /// Built once, so later roomType changes are not reflected.
    /// </summary>
    protected override string TranslationKey
        => _translationKey ?? (_translationKey = "mainwindow.tab." + roomType.ToString().ToLower());

    /// <summary>
    /// Base validation runs only outside play mode.
    /// </summary>
    protected override void OnValidate()
    {
        if (!Application.isPlaying)
        {
            base.OnValidate();
            return;
        }
    }
}
