/*
 * Fixed string key names collected in one static class so every reader and writer of the same
 * stored value uses an identical key. Some names carry a leading underscore and some do not, so
 * each constant must be used exactly as written.
 */
using System;

public static class PrefsNameConst
{
    public const string _PROGRESS_DATA = "PROGRESS_DATA";
    public const string _GAME_SETTINGS = "_GAME_SETTINGS";
    /// <summary>
    /// These keys stay defined but are flagged Obsolete, so any use of them is marked.
    /// </summary>
    [Obsolete]
    public const string _EXTERNAL_ADDRESS_1 = "_EXTERNAL_ADDRESS_1";
    [Obsolete]
    public const string _EXTERNAL_ADDRESS_2 = "_EXTERNAL_ADDRESS_2";
    [Obsolete]
    public const string _AUTH_CONFIG_RESPONCE = "_AUTH_CONFIG_RESPONCE";
    public const string _LAST_LOGGED_USER = "_LAST_LOGGED_USER";
    public const string _GUID = "_GUID";
    public const string _ALLOW_FACEBOOK = "_ALLOW_FACEBOOK";
    public const string _MODE_ID = "_MODE_ID";

    public const string _ADDRESS_CACHE = "_ADDRESS_CACHE";

    public const string ACCOUNT_INFO = "ACCOUNT_INFO";
    public const string FRIENDS_LIST = "FRIENDS_LIST";
    public const string LAST_SERVER_LIST_COUNTRY = "LAST_SERVER_LIST_COUNTRY";

}
