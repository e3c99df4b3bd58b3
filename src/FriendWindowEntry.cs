/*
 * Shows one friend in the friends list and handles three actions on it: jumping to the friend's
 * room, a two-click delete and inline tag editing. UpdateData copies a FriendEntry into the
 * widgets and into the location fields that ServerClick reads later. The static _editing and
 * _deleting fields are shared by every entry. At most one tag is edited and one delete button
 * shakes at a time, and starting either on one entry ends it on the other first.
 */
using System;
using System.Collections;
using DG.Tweening;
using Scriptable;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendWindowEntry : MonoBehaviour
{
    [SerializeField]
    private CountryFlagDatabase _flagDatabase;
    [SerializeField]
    private TextMeshProUGUI _levelText;
    [SerializeField]
    private Image _levelImage;
    [SerializeField]
    private TextMeshProUGUI _serverText;
    [SerializeField]
    private TextMeshProUGUI _lastOnlineText;
    [SerializeField]
    private Image _flag;
    [SerializeField]
    private InputField _tagInput;
    [SerializeField]
    private Button _deleteButton;

    [SerializeField]
    private Text _tagText;
    [SerializeField]
    private Text _nickText;
	
    /// <summary>
    /// Location of the friend's room, written only while the friend is online; ServerClick compares
    /// it with the current connection.
    /// </summary>
    private ClusterType _cluster = ClusterType.eu;
    private int _serverId = 0;
    private int _roomType = 0;
    private int _roomId = 0;
    /// <summary>
    /// Stays -1 until UpdateData runs.
    /// </summary>
    private int _playerId = -1;
    private int _level = 1;
    public int PlayerId
    {
        get
        {
            return _playerId;
        }
    }

    public int Level
    {
        get
        {
            return _level;
        }
        set
        {
            _level = value;
            _levelImage.gameObject.SetActive(true);
            _levelImage.color = ColorUtils.GetPlayerLevelColor(value);
            _levelText.text = value.ToString();
        }
    }		

    public event Action<FriendWindowEntry> OnDeleteClick;

    private void Awake()
    {
        _deleteButton.onClick.AddListener(Delete);
    }

    public void UpdateData(FriendEntry fe)
    {
        if (!fe.online)
        {
            _flag.gameObject.SetActive(false);
        }
        else
        {
            _flag.gameObject.SetActive(true);
            _cluster = fe.GetCluster();
            _flag.sprite = _flagDatabase.GetFlagWithBorder(_cluster);
            _serverId = fe.serverId;
            _roomId = fe.roomId;
            _roomType = fe.roomType;
            var roomIndex = ServersHolder.GetRoomIndex(_cluster, _serverId, _roomId);
            // Shows the server and the room index, e.g. server 3 with index 2 gives "3:2".
            _serverText.text = _serverId + ":" + roomIndex;
        }
        _playerId = fe.friendId;
        _tagText.text = fe.tag;
        _nickText.text = fe.lastName;
        Level = fe.level;
        // Negative last-seen values are clamped to 0 before formatting.
        _lastOnlineText.text = TimeUtils.ConvertSecondsToString(Mathf.Max(0, fe.lastSeenOnline));
    }

    /// <summary>
    /// The first click starts the shake as a confirmation. A second click while this entry is still
    /// shaking, within about 2.5 s, clears the shared state and raises OnDeleteClick.
    /// </summary>
    private void Delete()
    {
        if (_deleting == this)
        {
            _deleting = null;
            OnDeleteClick?.Invoke(this);
        }
        else
        {
            if (_deleting != null) _deleting.Stop();
            StartCoroutine(Shake());
        }

    }

    public void Stop()
    {
        _deleteButton.transform.DOKill();
        StopAllCoroutines();
        _deleteButton.transform.rotation = Quaternion.identity;
    }

    private IEnumerator Shake()
    {
        _deleting = this;
        for (int i = 0; i < 4; i++)
        {
            _deleteButton.transform.DORotate(new Vector3(0, 0, -30), .3f);
            // Each wait is 0.31 s against a 0.3 s tween, so one swing ends before the next starts;
            // four back-and-forth swings take about 2.48 s.
            yield return new WaitForSeconds(.31f);
            _deleteButton.transform.DORotate(new Vector3(0, 0, 30), .3f);
            yield return new WaitForSeconds(.31f);
        }

        _deleteButton.transform.rotation = Quaternion.identity;
        _deleting = null;
    }

    public void ServerClick()
    {
        if (ServersHolder.ConnectedCluster == _cluster && ServersHolder.ConnectedServer == _serverId &&
            ServersHolder.ConnectedRoom == _roomId) return;
        // Room ids of 0 or less are not joined; otherwise the desired location is stored before
        // disconnecting.
        if (_roomId > 0)
        {
            SettingsManager.desiredCluster = _cluster;
            SettingsManager.desiredServer = _serverId;
            SettingsManager.desiredRoom = _roomId;
            SettingsManager.desiredRoomType = (RoomType)_roomType;
            NetworkManager.Disconnect();
        }
    }

    /// <summary>
    /// Ending another entry's edit sends that tag first; clicking the entry already being edited
    /// sends its tag and reopens the input.
    /// </summary>
    public void OnTagClick()
    {
        if (_editing != null)
        {
            _editing.FinishEdit();
        }

        _editing = this;
        _editing.Edit();
    }

    public void Edit()
    {
        _tagText.gameObject.SetActive(false);
        _tagInput.gameObject.SetActive(true);
        _tagInput.text = _tagText.text;
    }

    public void FinishEdit()
    {
        _tagText.gameObject.SetActive(true);
        _tagInput.gameObject.SetActive(false);
        _tagText.text = _tagInput.text;
        NetworkManager.Instance.SendPacket(new RequestEditFriend(PlayerId, _tagText.text));
    }

    private static FriendWindowEntry _editing = null;
    private static FriendWindowEntry _deleting = null;
}
