/*
 * Decodes a clan info reply and, when it concerns the player's own clan, pushes it into MyClanInfo
 * and raises either a leave or an update event. ReadImpl consumes fields in strict wire order and
 * stops right after the found flag when the clan does not exist. Values it does not keep are still
 * read so that the stream stays aligned. Process relies on ReadImpl having run first.
 */
using System.Collections.Generic;
using UI.Windows;
using UnityEngine;

public class ClanInfoPacket : Packet
{
	public int clanId;
	public int leaderId;
    
    public bool found;

    public string shortName;
    public string longName;
    public string description;

    public int level;
    public int place;


    public long power;
    public long weeklyRating;
    public long monthlyRating;
    public long creationTime; // activity
    public long dissolveTime; // could be ignored

    public int membersLimit;
    public List<ClanEntry> members = new List<ClanEntry>();

    public override void ReadImpl()
    {
        clanId = ReadD();
        // When not found, every field after clanId keeps its default and members stays empty.
        found = ReadC() == 1;
        if (!found)
            return;

        leaderId = ReadD();
        shortName = ReadUTF8();
        longName = ReadUTF8();
        description = ReadUTF8();

        level = ReadC();
        place = ReadD();
        // These three integers are read and discarded only to advance the stream to power.
        ReadD();
        ReadD(); // new rating
        ReadD();
        power = ReadQ();
        weeklyRating = ReadQ();
        monthlyRating = ReadQ();
        ReadQ(); // total rating
        creationTime = ReadQ();
        dissolveTime = ReadQ();
        membersLimit = ReadC();

        int membersCount = ReadC();
        // Each member record is read in full, skipped fields included, so the next record starts
        // at the right position.
        for (int i = 0; i < membersCount; i++)
        {
            var member = new ClanEntry();

            member.playerId = ReadD();
            member.tag = ReadUTF8();
            ReadUTF8(); // displayRating
            member.nick = ReadUTF8();
            member.level = ReadH();
            member.online = ReadC() == 1;
            member.lastSeenOnline = ReadD();
            member.cluster = ReadASCII();
            member.serverId = ReadH();
            member.roomType = ReadC();
            member.roomId = ReadH();
            member.clanPerms = ReadD();
            member.exp = ReadQ();
            ReadD(); // weekly contribution
            // Leadership is not sent per member; it is derived by matching the leaderId read
            // earlier.
            member.isLeader = member.playerId == leaderId;

            members.Add(member);
        }
    }

    public override void Process()
    {
        if (GameBoard.accInfo.haveClan && clanId == GameBoard.ClanId)
        {
            MyClanInfo.RefreshWithPacket(this);
            // After the refresh, haveClan being false means the player no longer has this clan, so
            // account clan state is reset and LeaveClan fires instead of ClanInfoUpdated.
            if (!MyClanInfo.haveClan)
            {
                GameBoard.accInfo.ResetClan();
                ExEvent.PacketsEvents.LeaveClan.Call();
            }
            else
            {
                ExEvent.PacketsEvents.ClanInfoUpdated.Call();
            }
        }
    }
}
