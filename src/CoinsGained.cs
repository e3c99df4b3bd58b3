using UnityEngine;

public class CoinsGained : Packet
{
    public int blobId;
	public int balance;
	public int coinsGained;
	
	/// <summary>
	/// Wire order is balance, then gained amount, then blob id, even though blobId is declared
	/// first.
	/// </summary>
	public override void ReadImpl ()
	{
		balance = ReadD (); //total coins account got
		coinsGained = ReadD (); //new coins added
		blobId = ReadD (); // id bank banner they came from
	}
}
