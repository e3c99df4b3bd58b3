namespace MiriZa.SDK.Localization
{
    /// <summary>
    /// Something whose texts are set again when the language changes.
    /// </summary>
    public interface ITranslatable
    {
        void RefreshTranslation();
    }
}
