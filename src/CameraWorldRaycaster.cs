using UnityEngine;
using Battle.CellsControllers;

// Класс занимается определением видимости объектов в рамках камеры
[RequireComponent(typeof(Camera))]
public class CameraWorldRaycaster : MonoBehaviour {

    private static Vector3 _bottomLeft;
    private static Vector3 _topRight;
    private Camera _worldCamera;
    private static float _minDeformationRadius = 1f;
    private static float _minNickVisibleRadius = 1f;
    private static float _minMassVisibleRadius = 1f;

    void Start () {
        _worldCamera = GetComponent<Camera>();
    }

    public static bool IsDeformationVisible(DeformableController cell) {
        if(cell.Radius < _minDeformationRadius) return false;
        return true;
    }

    // Проверка является ли переданная функции точка видимой
    public static bool IsFoodVisible(Vector2 pos) {
        // Food has no radius of its own here, so a fixed margin of 3 world units lets food near
        // the edge count as visible.
        return IsVisible(pos.x, pos.y, 3f);
    }

    // Является ли ник ячейки видимым
    public static bool IsNickVisible(ICell cell) {
        return cell.Radius > _minNickVisibleRadius;
    }

    // Является ли количество энергии ячейки видимым
    public static bool IsMassVisible(ICell cell) {
        return cell.Radius > _minMassVisibleRadius;
    }

    // Проверка является ли ячейка видимой
    public static bool IsVisible(ICell cell) {
        return IsVisible(cell.Position.x, cell.Position.y, cell.Radius);
    }

    // Проверка является ли игровой объект видимым
    private static bool IsVisible(float x, float y, float radius) {
        // Circle-versus-rectangle test done on the bounding square, so corners count as visible
        // slightly early.
        return x + radius > _bottomLeft.x && x - radius < _topRight.x && y + radius > _bottomLeft.y && y - radius < _topRight.y;
    }

    private void Update () {
        // The bounds are static and refreshed every frame, so all the static checks read the last
        // frame's camera. Before the first Update they are zero vectors.
        _bottomLeft = _worldCamera.ScreenToWorldPoint(Vector3.zero);
        _topRight = _worldCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        // The thresholds scale with the visible world width, so zooming out hides nick, mass and
        // wobble on smaller cells. For example, a width of 170 units gives area 2, so nicks need
        // radius above 2, wobbles 2.2 and mass above 3.
        var area = (_topRight.x - _bottomLeft.x) / 85f;
        _minDeformationRadius = area * 1.1f;
        _minNickVisibleRadius = area;
        _minMassVisibleRadius = area * 1.5f;
	}
}
