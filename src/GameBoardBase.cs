/*
 * Holds the battle camera and the board borders, places the borders for a given board size and
 * makes the orthographic camera follow the player's cells. The cell-list overload gathers
 * PlayerController cells into a fresh BacteriaActor and hands it to the actor overload. That
 * overload smooths the camera's size and position on each call and scrolls the background for
 * parallax.
 */
using System.Collections.Generic;
using System.Linq;
using Battle.CellsControllers;
using UnityEngine;

public class GameBoardBase : MonoBehaviour
{
    public Camera battleCamera;

    /// <summary>
    /// Awake assigns this unconditionally, so the last board to wake is the one that is kept.
    /// </summary>
    public static GameBoardBase instance;
    public static GameBoardBase Instance => instance;

    [SerializeField] private Scriptable.SkinsDatabase _skinsDatabase;
    public Scriptable.SkinsDatabase SkinsDatabase => _skinsDatabase;

    public GameObject LeftBorder;
    public GameObject RightBorder;
    public GameObject TopBorder;
    public GameObject BottomBorder;

    public GameObject background;

    private Vector3 _cameraMoveVelocity;
    private float _cameraOrthoVelocity;
    private float _cameraMoveSmoothTime = 0.18f;
    private float _cameraOrthoSmoothTime = 0.25f;

    private void Awake()
    {
        instance = this;
    }

    public void SetBoardSize(int boardSize)
    {
        // boardSize / 2 is integer division done before conversion, so a size of 25 puts the
        // borders at ±12, not ±12.5.
        LeftBorder.transform.position = new Vector3(-boardSize / 2, 0, 0);
        RightBorder.transform.position = new Vector3(boardSize / 2, 0, 0);
        TopBorder.transform.position = new Vector3(0, boardSize / 2, 0);
        BottomBorder.transform.position = new Vector3(0, -boardSize / 2, 0);
    } //———————————————————
    
    public void HandleCameraByActor(IEnumerable<ICell> cellList)
    {
        // Only PlayerController cells are added; other ICell types are ignored.
        BacteriaActor player = new BacteriaActor();
        foreach (ICell cell in cellList)
        {
            if(cell is PlayerController)
                player.AddCell((PlayerController)cell);
        }
        
        player.RefreshRadius();

        HandleCameraByActor(player);
    } //———————————————————

    public void HandleCameraByActor(BacteriaActor player)
    {
        // With no player cells, the camera and background stay unchanged.
        if (player.Count == 0) return; //Nothing to update
        
        Vector3 massCenter = player.MassCenter();
        massCenter.z = battleCamera.transform.position.z; //z in camera transform is the depth

        player.RefreshRadius();
    
        // Example: a SumRadius of 10 gives 32. If the farthest cell is 20 from the center and
        // MaxRadius is 5, the spread term is 27, so the target is 32.
        float desiredSize = 17 + player.SumRadius * 1.5f;
        float mindPosCamSize =  player.MyMaxDistance(massCenter) * 1.1f + player.MaxRadius;
        mindPosCamSize = Mathf.Max(desiredSize, mindPosCamSize);

        float newCamSize = Mathf.SmoothDamp(battleCamera.orthographicSize, mindPosCamSize, ref _cameraOrthoVelocity, _cameraOrthoSmoothTime);
        // The cap is applied after smoothing, so the stored size never exceeds 260 even when the
        // target does.
        battleCamera.orthographicSize = Mathf.Min(newCamSize, 260.0f);
        
        Vector3 newCamPos = Vector3.SmoothDamp(battleCamera.transform.position, massCenter, ref _cameraMoveVelocity, _cameraMoveSmoothTime);
        battleCamera.transform.position = newCamPos;
        
        // The background moves at 1/25 of the camera position and keeps its own z, which gives a
        // parallax effect.
        background.transform.position = new Vector3(newCamPos.x / 25f, newCamPos.y / 25f, background.transform.position.z);
    } //———————————————————
}
