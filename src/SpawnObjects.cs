/*
 * Parses a batch of spawned battle objects into ObjectsList. A leading flag byte decides whether
 * every record carries an inertia vector. A count follows, then one record per object, where the
 * type byte selects which owner, color, skin and material fields come before the shared id, mass
 * and position fields.
 */
using UnityEngine;

public class SpawnObjects : Packet
{
    public SpawnData[] ObjectsList;
    private BattleObjectType _type;
    private short _mass;
    private float _x;
    private float _y;
    /// <summary>
    /// These underscore fields are scratch values overwritten for each record. SpawnData receives
    /// their struct values, so afterwards they hold only the last record.
    /// </summary>
    private int _id = -1;
	private int _owner;
	private Color32 _color;
	private Vector2 _inertia;
	private int _skinId;
	private int _materialId;

    public override void ReadImpl()
    {
        var isInertiaNeeds = ReadC() == 1;
        var len = ReadH();
        ObjectsList = new SpawnData[len];
        for (var i = 0; i < len; i++)
        {
            // Blob reads owner, color, skin and material. Mass reads the same except material,
            // which is set to 0. Any other type reads none of them and gets owner -1.
            _type = (BattleObjectType)ReadC();
			switch (_type) {
				case BattleObjectType.Blob:
					_owner = ReadD();
					// Alpha is fixed at 255, since the stream has only three color bytes.
					_color = new Color32(ReadC(), ReadC(), ReadC(), 255);
                    _skinId = ReadC();
                    _materialId = ReadC();
                    break;
                case BattleObjectType.Mass:
					_owner = ReadD();
					_color = new Color32(ReadC(), ReadC(), ReadC(), 255);
                    _skinId = ReadC();
                    _materialId = 0;
                    break;
				default:
					_owner = -1;
                    _skinId = 0;
                    _materialId = 0;
                    break;
			}
            _id = ReadD();
            _mass = ReadH();
            _x = ReadHFloat();
            _y = ReadHFloat();
            // Inertia is read only when the leading flag byte was exactly 1. Otherwise no bytes
            // are consumed and Inertia is zero.
            _inertia = isInertiaNeeds ? ReadVec2Half() : Vector2.zero;

            ObjectsList[i] = new SpawnData{
                ObjectId = _id,
                Type = _type,
                Mass = _mass,
                Position = new Vector2(_x, _y),
                OwnerId = _owner,
                Color = _color,
                Inertia = _inertia,
                SkinId = _skinId,
                MaterialId = _materialId
            };
        }
    }

    public class SpawnData {
        public int ObjectId;
        public int OwnerId;
        public BattleObjectType Type;
        public short Mass;
        public Vector2 Position;
        public Color32 Color;
        public Vector2 Inertia;
        public int SkinId;
        public int MaterialId;
    }
}
