/*
 * Lists the rooms of the selected tab's room type as ServerLine rows and keeps track of the room
 * the player picked. The rows are rebuilt when a tab is selected, or when the server list manager
 * reports SUCCESS while the panel is active. A rebuild sorts rooms by cluster preference, trims or
 * grows the rows to match, fills each row, then refreshes the connected and selected markers. The
 * chosen cluster, server, room and room type live in fields, and ClickPlay copies them into
 * SettingsManager only when they differ from the connected room.
 */
using System.Collections.Generic;
using Managers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ServersListPanel : TabManager
{
    /// <summary>
    /// Assigned in Awake, so it is null until a panel has awoken.
    /// </summary>
    public static ServersListPanel Instance { get; private set; }

    [SerializeField]
    private Transform _serverListRoot;

    [SerializeField]
    private ServerLine _serverLineTemplate;

    public Image SelectFrame;

    /// <summary>
    /// Both ids start at -1 to mean no selection, but IsReconnectNeeded checks only the room id for
    /// this.
    /// </summary>
    private int _selectedServerId = -1;
    private int _selectedRoomId = -1;
    private ClusterType _selectedCluster;
    private RoomType _selectedRoomType = RoomType.FFA;
    /// <summary>
    /// Cluster ids in display priority; a room's place in this list decides where it sorts.
    /// </summary>
    private readonly List<int> _sortedClusterOrder = new List<int>();

    private readonly List<ServerLine> _roomLines = new List<ServerLine>();
    private readonly CompositeDisposable _dispose = new CompositeDisposable();

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        // The template stays hidden so it never shows as a row; its clones are activated in
        // AddMissingLines.
        _serverLineTemplate.gameObject.SetActive(false);
        OrderClusters();
        Bind();
    }

    /// <summary>
    /// The subscription exists only once the manager has resolved, and it is stored in _dispose so
    /// OnDestroy can clear it.
    /// </summary>
    private async void Bind()
    {
        var manager = await App.Common.ResolveAsync<CServerListManager>();
        // The activeSelf check skips rebuilds while the panel is hidden; OnEnable selects a tab,
        // which rebuilds the rows anyway.
        manager.State.Where(s => s.Type == ServerListState.SUCCESS && gameObject.activeSelf).Subscribe(_ => { RefreshServerLines(); }).AddTo(_dispose);
    }

    private void OnDestroy()
    {
        _dispose.Clear();
    }

    /// <summary>
    /// With a desired cluster of ru the order is ru, eu, en, followed by any other ClusterType
    /// values in the order Enum.GetValues returns them.
    /// </summary>
    private void OrderClusters()
    {
        _sortedClusterOrder.Clear();
        switch (SettingsManager.desiredCluster)
        {
            case ClusterType.en:
                _sortedClusterOrder.Add((int)ClusterType.en);
                _sortedClusterOrder.Add((int)ClusterType.eu);
                _sortedClusterOrder.Add((int)ClusterType.ru);
                break;
            case ClusterType.ru:
                _sortedClusterOrder.Add((int)ClusterType.ru);
                _sortedClusterOrder.Add((int)ClusterType.eu);
                _sortedClusterOrder.Add((int)ClusterType.en);
                break;
            case ClusterType.eu:
                _sortedClusterOrder.Add((int)ClusterType.eu);
                _sortedClusterOrder.Add((int)ClusterType.en);
                _sortedClusterOrder.Add((int)ClusterType.ru);
                break;
        }

        foreach (ClusterType clusterType in System.Enum.GetValues(typeof(ClusterType)))
        {
            if (!_sortedClusterOrder.Contains((int)clusterType))
                _sortedClusterOrder.Add((int)clusterType);
        }
    }

    /// <summary>
    /// Called from a row: it moves the frame onto that row and stores its ids, and when no socket
    /// is connected ClickPlay runs at once so the choice is saved for the next connection.
    /// </summary>
    public void SelectServer(ServerLine line)
    {
        SelectFrame.gameObject.SetActive(true);
        SelectFrame.transform.position = line.transform.position;
        _selectedCluster = line.Cluster;
        _selectedServerId = line.serverId;
        _selectedRoomId = line.roomId;
        _selectedRoomType = line.roomtype;

        if (!NetworkManager.IsSocketConnected)
            ClickPlay();
    }

    public override void SelectTab(Tab tab)
    {
        base.SelectTab(tab);
        RefreshServerLines();
    }

    /// <summary>
    /// Resets the selection to the connected room, so the frame lands on the connected row or is
    /// hidden if that row is not in the current list.
    /// </summary>
    public void OnConnectedToRoom()
    {
        _selectedCluster = ServersHolder.ConnectedCluster;
        _selectedRoomId = ServersHolder.ConnectedRoom;
        _selectedServerId = ServersHolder.ConnectedServer;

        RefreshConnectedLine();
        RefreshSelectedLine();
    }

    /// <summary>
    /// Each time the panel is shown, the tab that matches the connected room type is selected,
    /// which rebuilds its rows; if no tab matches, nothing is selected or rebuilt before the
    /// selection is reset.
    /// </summary>
    void OnEnable()
    {
        // Select tab with connected type and focus on connected room
        DeselectAllTabs();
        foreach (var tab in tabs)
        {
            var roomType = (tab as ServerTab).roomType;
            if (roomType == ServersHolder.ConnectedRoomType)
            {
                SelectTab(tab);
                _selectedRoomType = roomType;
            }
        }
        OnConnectedToRoom();
    }

    /// <summary>
    /// With the order ru, eu, en, a ru room with index 2 sorts before an eu room with index 0;
    /// rooms with the same cluster and index put the one with more players online first.
    /// </summary>
    private void RefreshServerLines()
    {
        var roomsOfGivenType = ServersHolder.GetRooms((SelectedTab as ServerTab).roomType);
        roomsOfGivenType.Sort((r1, r2) =>
        {
            // A cluster missing from the order list gets IndexOf -1, so its rooms sort ahead of
            // every listed cluster.
            int clusterComparison = _sortedClusterOrder.IndexOf((int)r1.cluster).CompareTo(_sortedClusterOrder.IndexOf((int)r2.cluster));
            if (clusterComparison != 0) return clusterComparison;

            int indexComparison = r1.index.CompareTo(r2.index);
            if (indexComparison != 0) return indexComparison;

            // The arguments are swapped here to sort online counts from high to low.
            return r2.online.CompareTo(r1.online);
        });

        HideEmptyTabs();
        // Trimming and adding bring the row count to the room count and reuse existing rows, which
        // FillLinesInformation needs because it refuses to fill when the counts differ.
        TrimExistingLines(roomsOfGivenType.Count);
        AddMissingLines(roomsOfGivenType.Count);
        FillLinesInformation(roomsOfGivenType);
        RefreshConnectedLine();
        RefreshSelectedLine();
    }

    private void HideEmptyTabs()
    {
        foreach (var tab in tabs)
        {
            var serverTab = (ServerTab)tab;
            // Tutorial and Team tabs stay as they are; every other tab is hidden when it has no
            // rooms.
            if (serverTab.roomType == RoomType.Tutorial || serverTab.roomType == RoomType.Team)
            {
                continue;
            }
            serverTab.gameObject.SetActive(ServersHolder.GetRoomsCount(serverTab.roomType) > 0);
        }
    }

    private void TrimExistingLines(int newListCount)
    {
        // Rows are removed from the end so the indexes still to be visited stay valid.
        if (newListCount >= _roomLines.Count) return;
        // Trim overall lines
        for (int i = _roomLines.Count - 1; i >= newListCount; i--)
        {
            Destroy(_roomLines[i].gameObject);
            _roomLines.RemoveAt(i);
        }
    }

    private void AddMissingLines(int newListCount)
    {
        if (newListCount <= _roomLines.Count) return;
        // Add missing lines
        for (int i = _roomLines.Count; i < newListCount; i++)
        {
            var line = Instantiate(_serverLineTemplate, _serverListRoot.transform);
            // Resets the clone's local position and scale after it is parented under the list
            // root.
            line.transform.localPosition = Vector3.zero;
            line.transform.localScale = Vector3.one;
            line.gameObject.SetActive(true);
            _roomLines.Add(line);
        }
    }

    private void FillLinesInformation(List<Network.RoomConfig> roomsOfGivenType)
    {
        // The counts are matched just before this call, so a mismatch only logs an error and
        // leaves the rows as they were.
        if (roomsOfGivenType.Count != _roomLines.Count)
        {
            Debug.LogError("Rooms count not equals Lines count!");
            return;
        }
        for (int i = 0; i < roomsOfGivenType.Count; i++)
        {
            Network.RoomConfig config = roomsOfGivenType[i];
            ServerLine line = _roomLines[i];
            line.Setup(config);
        }
    }

    public void RefreshConnectedLine()
    {
        foreach (var line in _roomLines)
        {
            line.RefreshConnected();
        }
    }

    /// <summary>
    /// If several rows match, the frame ends on the last one; if none matches, the frame is hidden,
    /// and IsReconnectNeeded then returns false.
    /// </summary>
    public void RefreshSelectedLine()
    {
        bool selected = false;
        foreach (var line in _roomLines)
        {
            if (line.roomId == _selectedRoomId && line.serverId == _selectedServerId && line.Cluster == _selectedCluster)
            {
                SelectFrame.gameObject.SetActive(true);
                selected = true;
                SelectFrame.transform.position = line.transform.position;
            }
        }

        if (!selected) SelectFrame.gameObject.SetActive(false);
    }

    public bool ClickPlay()
    {
        if (!IsReconnectNeeded()) return false;
        SettingsManager.desiredCluster = _selectedCluster;
        SettingsManager.desiredServer = _selectedServerId;
        SettingsManager.desiredRoom = _selectedRoomId;
        SettingsManager.desiredRoomType = _selectedRoomType;
        return true;
    }

    /// <summary>
    /// A reconnect is needed only when a room id is set, the frame is visible, and the selection
    /// differs from the connected cluster, server or room; picking the connected room itself
    /// returns false.
    /// </summary>
    public bool IsReconnectNeeded()
    {
        if (_selectedRoomId == -1)
            return false;

        if (!SelectFrame.gameObject.activeSelf)
            return false;

        if (_selectedCluster == ServersHolder.ConnectedCluster && _selectedRoomId == ServersHolder.ConnectedRoom &&
            _selectedServerId == ServersHolder.ConnectedServer)
            return false;

        return true;
    }
}
