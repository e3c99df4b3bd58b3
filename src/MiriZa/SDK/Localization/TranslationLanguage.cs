/*
 * The languages TranslationManager can load; their int values are stored in PlayerPrefs.
 */
namespace MiriZa.SDK.Localization
{
    public enum TranslationLanguage
    {
        English = 0,
        Russian = 1
    }
}
