using UnityEngine;

namespace MiriZa.SDK.Localization
{
    /// <summary>
    /// Base of components that TranslationManager.SetLanguage refreshes.
    /// </summary>
    public abstract class TranslatableBehaviour : MonoBehaviour, ITranslatable
    {
        public abstract void RefreshTranslation();
    }
}
