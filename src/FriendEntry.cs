/*
 * Friend list record with identity, level, presence and server and room location.
 */
using System;

public class FriendEntry
{
	public int friendId;

	public string tag;

	public string lastName;

	public int level;

	public bool online;

	public int lastSeenOnline;

	public string cluster;

	public int serverId;

	public int roomType;

	public int roomId;

	/// <summary>
	/// Names that are not ClusterType members give none; a null cluster makes Enum.IsDefined throw.
	/// </summary>
	public ClusterType GetCluster()
	{
		if (!Enum.IsDefined(typeof(ClusterType), cluster))
		{
			return ClusterType.none;
		}
		return (ClusterType)Enum.Parse(typeof(ClusterType), cluster);
	}
}
