namespace Battle.Skins
{
    /// <summary>
    /// Player skin ids (wire, PlayerPrefs, shop); names build the "@Skin_" translation keys.
    /// </summary>
    public enum PlayerSkin
    {
        Default = 0,
        Earth = 1,
        Moon = 2,
        Sun = 3,
        Eye = 4,
        Football = 5,
        Pizza = 6,
        Watermelon = 7
    }

    /// <summary>
    /// Mass skin ids; also the smile (emoticon) ids.
    /// </summary>
    public enum MassSkin
    {
        Default = 0,
        Smile = 1,
        Laugh = 2,
        Wink = 3,
        Cool = 4,
        Love = 5,
        Sad = 6,
        Angry = 7
    }
}
