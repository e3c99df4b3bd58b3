/*
 * Game-wide settings held as constants and static fields: the store target, limits, timings, nick
 * and clan colors, social and store identifiers, and clan thresholds.
 */
using UnityEngine;

public static class Config
{
    public enum StoreType
    {
        Google,
        Amazon
    }

    /// <summary>
    /// STORE_TYPE is a compile-time const, so any check against it is fixed when the game is built.
    /// </summary>
    public const StoreType STORE_TYPE = StoreType.Google;

    /// <summary>
    /// These three limits are static fields, not const, so unlike most values here they can be
    /// changed at run time.
    /// </summary>
    public static int MASS_SKIN_LIMIT = 150;

    public static int COINS_LIMIT = 100;

    public static int COINS_VIDEO_PER_DAY = 6;

    public const int BUNDLE_CODE = 19;

    public const float CLICK_DELAY = 0.35f;

    public const float VERTEX_OFFSET_DURATION = 0.2f;

    public const float DEFORMATION_CALCULATION_DELAY = 0.065f;

    /// <summary>
    /// Color32 takes byte channels from 0 to 255 in red, green, blue, alpha order; every nick color
    /// here is fully opaque.
    /// </summary>
    public static readonly Color32 CHAT_NICK_COLOR = new Color32(17, 109, 0, 255);

    public static readonly Color32 MY_NICK_COLOR = new Color32(0, 86, 255, 255);
    
    public static readonly Color32 FRIEND_NICK_COLOR = new Color32(0, 130, 0, 255);
    
    public static readonly Color NORMAL_NICK_COLOR = Color.black;

    #region SocialLinks

    public const string AMAZON_LINK = "http://www.amazon.com/gp/mas/dl/android?p=GOOGLE_APP_ID_PLACEHOLDER";
    public const string VK_LINK = "https://vk.com/samplegamecommunity";
    public const string FB_LINK = "https://www.facebook.com/SampleGamePage";
    public const string APPLE_APP_ID = "APPLE_APP_ID_PLACEHOLDER";
    public const string GOOGLE_APP_ID = "GOOGLE_APP_ID_PLACEHOLDER";

    #endregion

    #region game constants

    public const int UNLOCK_TIME = 28800; //8 hours

    #endregion

    #region Clans

    public const int CLAN_MIN_PLAYER_LEVEL = 5;
    
    /// <summary>
    /// The clan colors are plain strings, some named and some hex, not Color values like the nick
    /// colors.
    /// </summary>
    public const string CLAN_COLOR_CHAT = "black";
    public const string CLAN_COLOR_REQUEST = "#555555";
    public const string CLAN_COLOR_FIELD = "#CCCCCC";
    public const string CLAN_COLOR_LEADER = "#333333";

    /// <summary>
    /// Color takes float channels from 0 to 1, and this three-argument form sets alpha to 1, giving
    /// an opaque dark gray.
    /// </summary>
    public static readonly Color CLAN_OFFLINE_NICK = new Color(0.3f, 0.3f, 0.3f);

    #endregion
}
