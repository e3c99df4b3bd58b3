/*
 * Parses the server's login reply: a result code matching the RESULT_ constants, then the player
 * id.
 */
using UnityEngine;

public class AuthLoginResult : Packet
{
	public const int RESULT_OK = 0;
	public const int RESULT_WRONG_VERSION= 1;
	public const int RESULT_UNKNOWN_ERROR = 2;
	
	public int playerId;
	public int result;
		
	public override void ReadImpl ()
	{
		result = ReadD();	
		playerId = ReadD ();
	}
}
