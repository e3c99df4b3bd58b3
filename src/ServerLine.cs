/*
 * Clickable row in a server list. Setup copies a room's cluster, server, room id and type, shows
 * its flag and a translated label, and tints the row by whether it is the connected room. Clicking
 * the row selects it in the list panel.
 */
using System;
using Network;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Scriptable;

public class ServerLine : MonoBehaviour, IPointerClickHandler {
    [SerializeField] private CountryFlagDatabase _flagDatabase;
    [Serializable] public class FlagInfo {
        public ClusterType cluster;
        public Sprite image;
    }
    
    public int roomId;
    public int serverId;
    public ClusterType Cluster;
    public RoomType roomtype;
    public Image Flag;
    [SerializeField] TextMeshProUGUI _text;
    public Color SelectedColor;
    public Color DefaultColor;

    public void OnPointerClick(PointerEventData pointer) {
        ServersListPanel.Instance.SelectServer(this);
    }

    /// <summary>
    /// Previews the flag for the cluster set in the inspector, outside play mode only.
    /// </summary>
    void OnValidate() {
        if (!Application.isPlaying) {
            Flag.sprite = _flagDatabase.GetFlagWithoutBorder(Cluster);
        }
    }

    public void Setup(RoomConfig room) {
        serverId = room.serverId;
        Cluster = room.cluster;
        roomId = room.id;
        roomtype = room.roomType;
        Flag.sprite = _flagDatabase.GetFlagWithoutBorder(Cluster);

        // Fills the translated template with the server id, room index and online count as
        // arguments 0, 1 and 2.
        _text.text = String.Format(Legacy_TranslationManager.GetTranslation("@Servers_Room"), room.serverId,
                                   room.index, room.online);

        GetComponent<Image>().color = room.IsConnectedTo() ? SelectedColor : DefaultColor;
    }

    public bool RefreshConnected() {
        bool connected = IsConnectedTo();
        GetComponent<Image>().color = connected ? SelectedColor : DefaultColor;
        return connected;
    }

    /// <summary>
    /// The row counts as connected only when cluster, server and room all match the stored
    /// connection.
    /// </summary>
    public bool IsConnectedTo() {
        return Cluster == ServersHolder.ConnectedCluster
            && serverId == ServersHolder.ConnectedServer
            && roomId == ServersHolder.ConnectedRoom;
    }
}
