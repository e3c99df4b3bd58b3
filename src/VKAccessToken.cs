/*
 * Server answer with VK token data: token, lifetime, user id, secret, HTTPS flag, creation time,
 * email and granted scopes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Answer from server
/// </summary>
[System.Serializable]
public class VKAccessToken
{
	public string	accessToken		= null;
	public int		expiresIn		= 0;
	public string	userId			= null;

	public string					secret			= null;
	public bool						httpsRequired	= false;
	public long						created			= 0;
	public string					email			= null;
	public System.Collections.Generic.List<string>	scope			= null;
}
