/*
 * Decodes a player-joined message; each Read call consumes the next field, so the order in
 * ReadImpl must match the sender's layout exactly.
 */
using UnityEngine;

public class PlayerConnected : Packet
{
    public int id;

    public string name;
    public int skin;
    public int material;

    public Color32 color;
    public int level;
    public int team;
    public int clanId;
    public string clanTag;
    
    public override void ReadImpl()
    {
        id = ReadD();
        name = ReadUTF8();
        skin = ReadD();
        material = ReadD();
        color = ReadColor();
        level = ReadH();
        team = ReadC();
        clanId = ReadD();
        clanTag = ReadUTF8();
    }
}
