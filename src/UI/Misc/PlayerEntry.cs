using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils.Extensions;

namespace UI.Misc
{
    /// <summary>
    /// One player's level badge and name, with the clan tag in front when there is one.
    /// </summary>
    public class PlayerEntry : MonoBehaviour
    {
        private const string ClanTagFormat = "<color=black>{0}</color><color=black>|</color>{1}";

        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private Image _levelImage;
        [SerializeField] private TextMeshProUGUI _nameText;

        public void Setup(int level, string clanTag, string name)
        {
            _levelText.text = level.ToString();
            _levelImage.color = ColorUtils.GetPlayerLevelColor(level);

            var displayName = name.BacteriaName();
            _nameText.text = string.IsNullOrEmpty(clanTag)
                ? displayName
                : string.Format(ClanTagFormat, clanTag, displayName);
        }
    }
}
