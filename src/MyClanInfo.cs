/*
 * Keeps the local player's latest clan packet and a copy of its member list in static state. Each
 * accessor returns packet data only while a packet exists and reports found, else a default.
 * RefreshWithPacket replaces both the packet and the list, and DropClan clears both.
 */
using System.Collections.Generic;
using UI.Windows;

public class MyClanInfo
{
    public static ClanInfoPacket lastMyClanPacket = null;
    public static List<ClanEntry> members = new List<ClanEntry>();
    
    public static bool haveClan => lastMyClanPacket != null && lastMyClanPacket.found;
    public static int clanId => haveClan ? lastMyClanPacket.clanId : 0;
    public static string shortName => haveClan ? lastMyClanPacket.shortName : string.Empty;
    public static string longName => haveClan ? lastMyClanPacket.longName : string.Empty;
    public static string description => haveClan ? lastMyClanPacket.description : string.Empty;
    /// <summary>
    /// Unlike the other numbers, this defaults to -1 when there is no clan.
    /// </summary>
    public static int leaderId => haveClan ? lastMyClanPacket.leaderId : -1;
    public static int place => haveClan ? lastMyClanPacket.place : 0;
    public static long power => haveClan ? lastMyClanPacket.power : 0;
    public static int maxMembers => haveClan ? lastMyClanPacket.membersLimit : 0;
    public static long dissolveTime => haveClan ? lastMyClanPacket.dissolveTime : 0;
    
    public static void RefreshWithPacket(ClanInfoPacket packet)
    {
        // The packet and its members must be non-null, since AddRange reads members after the
        // packet is stored.
        lastMyClanPacket = packet;
        
        // The same list object is cleared and refilled, so code holding a reference to members
        // sees the new entries.
        members.Clear();
        members.AddRange(packet.members);
    }

    public static void DropClan()
    {
        lastMyClanPacket = null;
        members.Clear();
    }
}
