/*
 * Serializable clan invite request payload; ACTION holds its action name.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class ClanInviteIn
{
	public const string ACTION = "requestClanInvite";

	public string	action;
	public int		userId;
	public int		clanId;
	public string	clanTag;
	public int		level;
	public string	name;
}
