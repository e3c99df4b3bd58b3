/*
 * Shows the player's level, the next level and a bar for progress through the current level, and
 * stays hidden until the first PlayerInfo event. A static table filled in Awake maps key i to the
 * total experience that ends level i+1, and both the bar and detectLevel read it.
 */
using System.Collections.Generic;
using ExEvent;
using ExEvent.PacketsEvents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelPanelUI : EventBehaviour
{
    [SerializeField]
    private Image _levelFrom;
    [SerializeField]
    private Image _levelTo;
    [SerializeField]
    private TextMeshProUGUI _levelFromText;
    [SerializeField]
    private TextMeshProUGUI _levelToText;
    [SerializeField]
    private TextMeshProUGUI _levelInfo;
    [SerializeField]
    private GameObject _progressFg;

    private static int maxLevel = 100;

    private static Dictionary<int, long> _expLevels = new Dictionary<int, long>();

    protected override void Awake()
    {
        base.Awake();
        FillCache();
        gameObject.SetActive(false);
    }

    [ExEventHandler(typeof(PlayerInfo))]
    public void OnPlayerInfoUpdated(PlayerInfo e)
    {
        gameObject.SetActive(true);
        var level = e.packet.level;
        var exp = e.packet.exp;
        var nextLevel = level + 1;
        // Level L spans totals _expLevels[L-2] to _expLevels[L-1]. For example, level 3 spans
        // 10750 to 17362, so exp 14056 gives (14056-10750)/6612 = 0.5. Level must be 1 to 101 for
        // both keys to exist.
        var from = level <= 1 ? 0L : _expLevels[level - 2];
        // Exp needed to reach the next level, the end of the current level's span.
        var to = _expLevels[level - 1];
        exp -= from;
        to -= from;
        var progress = ((float)exp / (float)to);
        _progressFg.transform.localScale = new Vector3(progress, 1, 1);
        _levelFromText.text = level.ToString();
        this._levelFrom.color = ColorUtils.GetPlayerLevelColor(level);
        _levelToText.text = nextLevel.ToString();
        this._levelTo.color = ColorUtils.GetPlayerLevelColor(nextLevel);
        _levelInfo.text = string.Format(Legacy_TranslationManager.GetTranslation("@Misc_Current_Level"),level);
    }

    private static void FillCache()
    {
        // Each level's span grows by 15%, so totals run 5000, 10750 (+5750), 17362 (+6612) and so
        // on, for keys 0 to 100.
        long expNext = 5000;
        long expPrev = 5000;

        // FillCache is static but runs in every Awake; a second instance writes the same values.
        for (int i = 0; i <= maxLevel; i++)
        {
            _expLevels[i] = expPrev;
            expNext = (long)(expNext * 1.15f);
            expPrev += expNext;
        }
    }

    /// <summary>
    /// Returns the first level whose end total exceeds exp, e.g. 10000 gives 2; exp at or past
    /// _expLevels[99] gives 101.
    /// </summary>
    public static int detectLevel(long exp, bool debug = false)
    {
        var lvl = 1;

        for (; lvl <= maxLevel; lvl++)
        {
            if (exp < _expLevels[lvl - 1])
            {
                break;
            }
        }

        return lvl;
    }
}
