/*
 * Holds one clan member's fields and maps its cluster string to ClusterType.
 */
using System;

namespace UI.Windows
{
	public class ClanEntry
	{
		public int playerId;

		public int level;

		public bool online;

		public int lastSeenOnline;

		public string nick;

		public long exp;

		public string tag;

		public string cluster;

		public int serverId;

		public int roomType;

		public int roomId;

		public int clanPerms;

		public bool isLeader;

		public ClusterType GetCluster()
		{
			// A null or empty string, or any name that does not exactly match a member
			// (case-sensitive), yields none, so Enum.Parse never sees bad input.
			if (string.IsNullOrEmpty(cluster) || !Enum.IsDefined(typeof(ClusterType), cluster))
			{
				return ClusterType.none;
			}
			return (ClusterType)Enum.Parse(typeof(ClusterType), cluster);
		}
	}
}
