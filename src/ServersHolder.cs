/*
 * Holds the current server list and the cluster, server and room the client is connected to.
 * Refresh stores a new list and indexes its rooms by type across all clusters. SelectCluster,
 * GetServerToConnect, ConnectToServer and GetRoomIndex read that list, so a Refresh with a
 * non-null config must come first. ConnectToServer records the chosen cluster and server before
 * asking the network manager to connect, while the room is set separately through
 * SetConnectedRoom.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ServersHolder {

    public static ClusterType ConnectedCluster {
        get => connectedCluster;
    }
    public static int ConnectedServer {
        get => _connectedServer;
    }
    public static int ConnectedRoom {
        get => _connectedRoom;
    }
    public static RoomType ConnectedRoomType {
        get => _connectedRoomType;
    }
    
    private static Network.ServerListConfig config = null;
    private static Dictionary<RoomType, List<Network.RoomConfig>> roomByType = new Dictionary<RoomType, List<Network.RoomConfig>>();

    private static ClusterType connectedCluster = ClusterType.none;
    private static int _connectedServer = -1;
    private static int _connectedRoom = -1;
    private static RoomType _connectedRoomType = RoomType.FFA;

    public static void Refresh(Network.ServerListConfig newConfig) {
        // A null config keeps the previous list and room index.
        if(newConfig == null)
            return;
        config = newConfig;
        roomByType.Clear();
        foreach (ClusterType clusterType in config.clusters.Keys) {
            // Keys outside the ClusterType enum are logged and their rooms left out of the index.
            if (!System.Enum.IsDefined(typeof(ClusterType), clusterType)) {
                Debug.LogError("No cluster found in enum: " + clusterType);
                continue;
            }
            foreach (Network.RoomConfig rc in config.clusters[clusterType].GetRooms()) {
                RoomType rt = rc.roomType;
                if (!roomByType.ContainsKey(rt))
                    roomByType.Add(rt, new List<Network.RoomConfig>());
                roomByType[rt].Add(rc);
            }
        }
    }

    public static int GetRoomsCount(RoomType type) {
        if(!roomByType.ContainsKey(type))
            return 0;
        return roomByType[type].Count;
    }

    /// <summary>
    /// Returns a new list on each call, so callers can change it without touching the index; an
    /// unknown type gives an empty list.
    /// </summary>
    public static List<Network.RoomConfig> GetRooms(RoomType type) {
        List<Network.RoomConfig> res = new List<Network.RoomConfig>();
        if (roomByType.ContainsKey(type)) {
            res.AddRange(roomByType[type]);
        }
        return res;
    }

    /// <summary>
    /// Picks the desired cluster, else eu, else the first one the dictionary yields; the result is
    /// null only when the list has no clusters.
    /// </summary>
    public static Network.ClusterConfig SelectCluster() {
        Network.ClusterConfig selected = null;
        if (config.clusters.ContainsKey(SettingsManager.desiredCluster)) {
            selected = config.clusters[SettingsManager.desiredCluster];
        }
        else if (config.clusters.ContainsKey(ClusterType.eu)) {
            selected = config.clusters[ClusterType.eu];
        }
        else {
            foreach (Network.ClusterConfig cluster in config.clusters.Values) {
                selected = cluster;
                break;
            }
        }
        return selected;
    }

    public static void ConnectToServer() {
        Network.ClusterConfig cluster = SelectCluster();
        if (cluster == null) {
            Debug.LogError("No cluster found!!");
            ExEvent.NetworkEvents.Disconnected.Call(Network.DisconnectReason.Disconnect);
            return;
        }
        // The cluster is chosen again inside GetServerToConnect, giving the same result as above
        // while the desired cluster setting does not change.
        Network.ServerConfig server = GetServerToConnect();
        connectedCluster = cluster.cluster;
        _connectedServer = server.id;
        NetworkManager.Instance.ServerConnect(server);
    }

    /// <summary>
    /// The desired server is used only when the chosen cluster is the desired one; if the desired
    /// cluster is missing and eu is chosen, a random eu server is returned.
    /// </summary>
    public static Network.ServerConfig GetServerToConnect() {
        Network.ClusterConfig cluster = SelectCluster();
        return SettingsManager.desiredCluster == cluster.cluster ? 
            cluster.GetServer(SettingsManager.desiredServer) : 
            cluster.GetRandomServer();
    }
	
	/// <summary>
	/// The room type is left as it was.
	/// </summary>
	public static void ResetConnected() {
        connectedCluster = ClusterType.none;
        _connectedServer = -1;
        _connectedRoom = -1;
    }

    public static void SetConnectedRoom(RoomType type, int id) {
        _connectedRoomType = type;
        _connectedRoom = id;
    }

    /// <summary>
    /// Returns the room's index as text, or "?" when the cluster, server or room id is not found.
    /// </summary>
    public static string GetRoomIndex(ClusterType cluster, int serverId, int roomId) {
        foreach (ClusterType clusterType in config.clusters.Keys) {
            if(clusterType != cluster)
                continue;

            foreach (int i in config.clusters[clusterType].servers.Keys) {
                if(i != serverId)
                    continue;
                Network.ServerConfig sc = config.clusters[clusterType].servers[i];
                foreach (Network.RoomConfig room in sc.rooms) {
                    if(room.id != roomId)
                        continue;
                    return room.index.ToString();
                }
            }
        }
        return "?";
    }
}
