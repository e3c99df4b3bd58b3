/// <summary>
/// Serializable request to join a room, carrying the fixed action "join", the room and the device
/// id.
/// </summary>
[System.Serializable]
public class JoinRoomOut
{
    public string action = "join";
    public string deviceId;
    public string room;

    public JoinRoomOut(string room, string deviceId){
        this.deviceId = deviceId;
        this.room = room;
    }
}
