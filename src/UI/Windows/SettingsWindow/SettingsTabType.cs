/*
 * Lists the three tabs that a settings window can show.
 */
namespace UI.Windows.SettingsWindow
{
    public enum SettingsTabType
    {
        Main,
        About,
        Account
    }
}
