/*
 * Data models deserialized from the server list JSON and then post-processed from the top down.
 * ServerListConfig.PostProcess passes each cluster its dictionary key. Each cluster then drops
 * servers whose protocol is above 19, sums the online counts of the servers it keeps and stamps
 * its cluster onto each of them. Each server gives its rooms a 1-based index plus its own cluster
 * and id. Fields marked JsonIgnore are filled only by this pass, so they keep their defaults until
 * PostProcess runs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Utils.Extensions;

/**
 * Config data models, map directly to json endpoint.
 */
namespace Network
{
    [System.Serializable]
    public class ChatConfig
    {
        public string uri;
        public string secureUri;
        public string rooms;
        private string[] cached = null;

        /// <summary>
        /// Splits the comma-separated rooms string once and returns the same array on every later
        /// call, so "a,b" gives ["a","b"]. Later changes to rooms are not picked up.
        /// </summary>
        public string[] Rooms()
        {
            if (cached != null) return cached;

            cached = rooms.Split(',');

            return cached;
        }
    }

    [System.Serializable]
    public class ServerListConfig
    {
        public string error_msg;
        public string error_code;

        public Dictionary<ClusterType, ClusterConfig> clusters;
        public ChatConfig chat;
        public string ads;

        public override string ToString()
        {
            return $"ServerListConfig [clusters: {clusters.Count}, chat: {chat},  ads: {ads}]";
        }

        /// <summary>
        /// Must run after deserialization so that each cluster learns its ClusterType from its
        /// dictionary key.
        /// </summary>
        public void PostProcess()
        {
            foreach (KeyValuePair<ClusterType, ClusterConfig> entry in clusters)
            {
                entry.Value.PostProcess(entry.Key);
            }
        }
    }

    [System.Serializable]
    public class ClusterConfig
    {
        public Dictionary<int, ServerConfig> servers; // serverId - ServerConfig
        [JsonIgnore]
        public ClusterType cluster;
        [JsonIgnore]
        public int clusterOnline;

        public void PostProcess(ClusterType cluster)
        {
            this.cluster = cluster;
            // Ids are collected here and removed after the loop, because removing from servers
            // while enumerating its values would throw.
            var removeIds = new List<int>();
            foreach (var server in servers.Values)
            {
                if (server.protocol > 19)
                {
                    removeIds.Add(server.id);
                    Debug.LogWarning("Inconsistent server " + server.id + " protocol: " + server.protocol);
                    continue;
                }
                // Only servers that pass the protocol check add to clusterOnline and get
                // post-processed.
                clusterOnline += server.online;
                server.PostProcess(this);
            }
            removeIds.ForEach(id => servers.Remove(id));
        }

        /// <summary>
        /// Unknown ids fall back to a random server, so callers get null only when the cluster has
        /// no servers.
        /// </summary>
        public ServerConfig GetServer(int id)
        {
            if (servers.ContainsKey(id))
                return servers[id];

            return GetRandomServer();
        }

        public ServerConfig GetRandomServer()
        {
            if (servers.Count == 0) return null;
            // The keys are copied into a list so that one can be picked by position, and the
            // integer Random.Range never returns its upper bound.
            var serversList = new List<int>(servers.Keys);
            var index = Random.Range(0, serversList.Count);
            return servers[serversList[index]];
        }

        public override string ToString()
        {
            return "Cluster: (" + cluster.ToString() + ") servers: " + servers.Count + " online: " + clusterOnline;
        }

        public List<RoomConfig> GetRooms()
        {
            var result = new List<RoomConfig>();

            foreach (ServerConfig entry in servers.Values)
            {
                result.AddRange(entry.rooms);
            }

            return result;
        }
    }

    [System.Serializable]
    public class RoomConfig
    {
        public int id;
        public int online;
        [JsonProperty("type")]
        public RoomType roomType;

        [JsonIgnore]
        public int index;
        [JsonIgnore]
        public ClusterType cluster;
        [JsonIgnore]
        public int serverId;

        public void PostProcess(int index, ServerConfig server)
        {
            this.index = index;
            this.cluster = server.cluster;
            this.serverId = server.id;
        }

        /// <summary>
        /// True only when the cluster, server id and room id all match the connection recorded in
        /// ServersHolder.
        /// </summary>
        public bool IsConnectedTo()
        {
            return cluster == ServersHolder.ConnectedCluster
                && serverId == ServersHolder.ConnectedServer
                && id == ServersHolder.ConnectedRoom;
        }
    }

    [System.Serializable]
    public class ServerConfig
    {
        public List<RoomConfig> rooms;
        public int protocol;
        public ClusterType cluster;
        [JsonProperty("server_id")]
        public int id;

        public string ip;
        public string host;
        [JsonProperty("ws")]
        public string webSocket;
        [JsonProperty("wss")]
        public string webSocketSecure;
        public string https;

        public int port;
        public int online;
        public long time;

        public void PostProcess(ClusterConfig cluster)
        {
            this.cluster = cluster.cluster;
            for (int i = 0; i < rooms.Count; i++)
            {
                var room = rooms[i];
                // Passing i + 1 makes room indexes start at 1, so the third room gets index 3.
                room.PostProcess(i + 1, this);
            }
        }

        public override string ToString()
        {
            return $"ServerEntry[Cluster: {cluster.ToString()} Id: {id}]";
        }
    }
}
