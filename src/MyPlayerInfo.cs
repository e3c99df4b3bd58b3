/*
 * Reads the player's account packet and applies it. ReadImpl fills the fields in wire order.
 * Process then stores them as the new AccountInfo, updates the nickname, handles leaving a clan
 * and raises the PlayerInfo event that LevelPanelUI handles.
 */
using System.Collections.Generic;
using ExEvent;
using ExEvent.PacketsEvents;
using Network.Models;

public class MyPlayerInfo : Packet
{
	public int coins;
	public bool skinsUnlocked;
	public int videosLeft;
	public int massBoostLeft;
	public int unionBoostLeft;
	public int selectedSkin;
	public int showMassLeft;
	public int level;
	public long exp;
	public string lastName;
	public int clanId;
	public int clanPerms;
	
	public Dictionary<int, int> smiles = new Dictionary<int, int>();
	public Dictionary<int, int> skins = new Dictionary<int, int>();

	/// <summary>
	/// The reads must keep this exact order, since each call consumes the next value of the packet.
	/// </summary>
	public override void ReadImpl()
	{
		coins = ReadD();

		var countKeys = ReadH();

		for (int i = 0; i < countKeys; i++)
		{
			var typeId = ReadH();
			var smileId = ReadH();

			// Add throws if the packet repeats a type id; the same holds for skin ids below.
			smiles.Add(typeId, smileId);
		}

		//Skins
		skinsUnlocked = ReadC() == 1;
		
		countKeys = ReadH();

        for (int i = 0; i < countKeys; i++)
        {
	        var id = ReadH();
	        var price = ReadD();
	
	        skins.Add(id, price);
        }
		
		//Videos
		videosLeft = ReadC();
		
		//Boosts
		massBoostLeft = ReadD();
		unionBoostLeft = ReadD();
		
		//Selected SkinCell
        selectedSkin = ReadD();

		//Show mass
		showMassLeft = ReadD();

		level = ReadD();
        exp = ReadQ();
        lastName = ReadUTF8();
        clanId = ReadD();
        clanPerms = ReadD();
		
	}
	
	public override void Process()
	{
		var playerInfo = App.Network.Resolve<CAccountInfo>();
		// The old clan flag is read before Data is replaced, so a change from having a clan to
		// having none can be detected below.
		var haveClan = playerInfo.Data.HasValue && playerInfo.Data.Value.haveClan;
		var newInfo = new AccountInfo(this);
		playerInfo.Data.Value = newInfo;
		if (lastName != string.Empty)
		{
			SettingsManager.nick = lastName;
			GameStartPanel.instance.RefreshNick();
		}
		
		if (haveClan && !newInfo.haveClan)
		{
			MyClanInfo.DropClan();
			ExEvent.PacketsEvents.LeaveClan.Call();
		}
		
		ExEvent.PacketsEvents.PlayerInfo.Call(this);
	}
}
