/*
 * Decodes a server message that lists clan ratings of one type, then raises the clan-ratings event
 * with the type and the decoded entries.
 */
using System.Collections.Generic;

public class ClanRatingsPacket : Packet
{

    //Sent count
    public int count;

    //Sent type 
    public ClanRatingsType type;

    //Ratings
    public List<ClanRatingStruct> ratings = new List<ClanRatingStruct>();

    public override void ReadImpl()
    {
        // Fields are read in wire order: type, entry count, then for each entry its id, short
        // name, long name, member count and score. Reordering these reads breaks decoding.
        type = (ClanRatingsType)ReadC();
        count = ReadC();
        // The count read from the stream drives the loop, so a count of zero leaves the list
        // empty.
        for (var i = 0; i < count; i++)
        {
            var clanRating = default(ClanRatingStruct);
            clanRating.id = ReadD();
            clanRating.shortName = ReadUTF8();
            clanRating.longName = ReadUTF8();
            clanRating.membersCount = ReadD();
            clanRating.score = ReadQ();
            ratings.Add(clanRating);
        }
    }

    public override void Process()
    {
        ExEvent.PacketsEvents.ClansRatings.Call(type, ratings);
    }

    //Sent ClanRatingStruct structure
    public struct ClanRatingStruct
    {
        public int id;
            
        public string shortName;
            
        public string longName;
            
        public int membersCount;
            
        public long score;
    }
}
