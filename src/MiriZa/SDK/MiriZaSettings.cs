using MiriZa.SDK.Connectivity;

namespace MiriZa.SDK
{
    /// <summary>
    /// SDK-wide settings; the defaults are those of the settings classes.
    /// </summary>
    public static class MiriZaSettings
    {
        public static ConnectivitySettings ConnectivitySettings { get; } = new ConnectivitySettings();
    }
}
