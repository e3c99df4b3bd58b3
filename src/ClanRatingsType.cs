/// <summary>
/// Wire byte of RequestClanRatings / ClanRatingsPacket; the ratings page's button index is cast to it.
/// </summary>
public enum ClanRatingsType
{
    WEEKLY = 0,
    MONTHLY = 1,
    TOTAL = 2
}
