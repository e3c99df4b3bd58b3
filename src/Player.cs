/*
 * Holds one battle participant's fixed data from a PlayerConnected packet, with display names
 * built once in the constructor, plus a mass tally. A caller resets the tally, adds each of the
 * player's cells and then calls CalculatePlayerCenter. PlayerCenter follows the heaviest cell
 * added and is zero when none has been added.
 */
using Utils.Extensions;

public class Player
{
    /// <summary>
    /// Coloured clan tag, a black bar, then the name; tag AB and name Bob give
    /// &lt;color=#333333&gt;AB&lt;/color&gt;&lt;color=black&gt;|&lt;/color&gt;Bob on the
    /// leaderboard.
    /// </summary>
    private const string CLAN_TAG_FORMAT = "<color={0}>{1}</color><color=black>|</color>{2}";
    
    public readonly string Name;
    public readonly string NameOrDefault;
    public readonly string BattleName;
    public readonly string LeaderboardName;
    public readonly int Id;
    public readonly int SkinId;
    public readonly int MaterialId;
    public readonly UnityEngine.Color32 Color;
    public readonly int Level;
    public readonly int Team;
    public readonly int ClanId;
    public readonly string ClanTag;

    private PlayerController _biggestCell;
    private bool _calculating;
    public int Mass { get; private set;}
    public bool IsVisible { get; set; } = false;
    public bool IsMe { get => Id == GameBoard.PlayerId; }
    public UnityEngine.Vector3 PlayerCenter
    {
        get => _biggestCell == null ? UnityEngine.Vector3.zero : _biggestCell.transform.position;
    }

    public Player(PlayerConnected packet)
    {
        Id = packet.id;
        SkinId = packet.skin;
        MaterialId = packet.material;
        Color = packet.color;
        Level = packet.level;
        Team = packet.team;
        ClanId = packet.clanId;
        ClanTag = packet.clanTag;
        Name = packet.name.StripRichTags();
        NameOrDefault = Name.BacteriaName();
        BattleName = GetBattleName();
        LeaderboardName = GetLeaderBoardName();
    }

    private string GetLeaderBoardName()
    {
        if (ClanId == 0 || string.IsNullOrEmpty(ClanTag)) return NameOrDefault;
        else return string.Format(CLAN_TAG_FORMAT, "#333333", ClanTag, NameOrDefault);
    }

    private string GetBattleName()
    {
        // Without a clan the battle name is the stripped Name, while the leaderboard uses
        // NameOrDefault.
        if (ClanId == 0 || string.IsNullOrEmpty(ClanTag)) return Name;
        else return string.Format(CLAN_TAG_FORMAT, "#CCCCCC", ClanTag, NameOrDefault);
    }

    public void ResetCalculator()
    {
        Mass = 0;
        _calculating = true;
        _biggestCell = null;
    }

    public void AddCellToCalculator(PlayerController cell)
    {
        Mass += cell.Mass;
        // The strict less-than keeps the first of equally heavy cells.
        if (_biggestCell == null || _biggestCell.Mass < cell.Mass) _biggestCell = cell;
    }

    public void CalculatePlayerCenter()
    {
        // The flag is cleared only when the tally is nonzero, so an empty tally stays in the
        // calculating state.
        if (Mass == 0 || !_calculating) return;
        _calculating = false;
    }
}
