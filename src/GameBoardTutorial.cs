/*
 * Runs the offline tutorial board. It spawns player cells, shot mass, viruses and food from pools,
 * groups player cells into BacteriaActor instances by owner id, and resolves their contacts
 * itself. Each spawned object is registered in two dictionaries keyed by object id, one for the
 * object and one for its invincibility timer, and removals go through ClearPhysics so both stay in
 * step. Update steers the local actor from the joystick, ages the timers, mirrors the overlay
 * camera and runs CheckCollision. CheckCollision sends each touching pair by type to a handler
 * that changes masses, spawns pieces or destroys the eaten object. The public handler fields let
 * tutorial scenes react to moves, splits, eats and the stop.
 */
using System;
using System.Collections.Generic;
using Battle.CellsControllers;
using Battle.Skins;
using Managers;
using static Pooling.ProjectPools;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameBoardTutorial : MonoBehaviour
{
    public static GameBoardTutorial Instance { get; private set; }
    
    /// <summary>
    /// Maps an owner id to the actor holding that owner's cells; filled by MakeActor and read when
    /// a cell is split by a virus or eaten.
    /// </summary>
    private Dictionary<int, BacteriaActor> actorCache = new Dictionary<int, BacteriaActor>();
    public int topSortingOrder { get; } = 250;
    public int defSortingOrder => 0;
    
    /// <summary>
    /// One counter serves object ids and owner ids; ids start at 1 and only grow.
    /// </summary>
    private static int idCounter = 0;

    /// <summary>
    /// Handlers default to empty lambdas so Invoke needs no null check when nothing has subscribed.
    /// </summary>
    public Action JoystickMoveHandler = () => { };
    public Action TutorialStopHandler = () => { };
    public Action<VirusController, VirusController> VirusSplitHandler = (a, b) => { };
    public Action<PlayerController, VirusController> PlayerVirusCollisionHandler = (a, b) => { };
    public Action<PlayerController> EatMassHandler = a => { };
    public Action<PlayerController, PlayerController> EatPlayerHandler = (a, b) => {};

    private int _overlayLayerId;

    public int overlayLayerId => _overlayLayerId;

    public PlayerSkinData meDefaultSkin
        => new PlayerSkinData(PlayerSkin.Default, 2, new Color32(255, 115, 115, 255));

    public PlayerSkinData actorDefaultSkin => new PlayerSkinData(PlayerSkin.Default, 0, new Color32(250, 255, 115, 255));

    public BacteriaActor Me => selfActor;
    
    private BacteriaActor selfActor;
    public Camera cameraOverlay;
    
    private GameBoardBase gameBoardBase;

    public bool EnableHandleCameraByActor
    {
        get => handleCameraByActorFlag;
        set => handleCameraByActorFlag = value;
    }

    public bool EnableTouchManagerDoubleClick
    {
        get => touchManagerDoubleClickFlag;
        set => touchManagerDoubleClickFlag = value;
    }

    private VirusPool _virusPool;
    private PlayerPool _playerPool;
    private MassPool _massPool;
    private CInputManager _inputManager;

    /// <summary>
    /// Set once movement has been zeroed, so Update sends the stop only on the first idle frame.
    /// </summary>
    private bool stopActionFlag = false;
    
    public ICollection<ICell> GetAllCells()
    {
        return _cells.Values;    
    }

    private static int GetNextId()
    {
        return ++idCounter;
    }

    private bool handleCameraByActorFlag = true;
    private bool touchManagerDoubleClickFlag = true;
    
    public bool EnableMoving = true;
    public bool EnableVirusBlow = true;

    private void Awake()
    {
        Instance = this;
        _overlayLayerId = LayerMask.NameToLayer("TutorialOverlay");
    }

    /// <summary>
    /// Returns before any setup when the tutorial is already completed, which leaves gameBoardBase
    /// null and makes Update do nothing.
    /// </summary>
    private async void Start()
    {
        if(App.Common.Resolve<CSettings>().TutorialCompleted.Value) return;
        
        gameBoardBase = GameBoardBase.Instance;
        gameBoardBase.SetBoardSize(200);
        
        cameraOverlay.gameObject.SetActive(true);

        _inputManager = await App.Input.ResolveAsync<CInputManager>();
        
        // Food eaten through the shared ObjectEater grows the eater; Free removes this
        // subscription.
        ObjectEater.Instance.EatObjectHandler += OnEatObject;

        _playerPool = MiriZa.SDK.Pooling.PoolsManager.Instance.FindPool<PlayerPool>();
        _massPool = MiriZa.SDK.Pooling.PoolsManager.Instance.FindPool<MassPool>();
        _virusPool = MiriZa.SDK.Pooling.PoolsManager.Instance.FindPool<VirusPool>();
    }

    public void Free()
    {
        ObjectEater.Instance.EatObjectHandler -= OnEatObject;
    }

    /// <summary>
    /// These input paths are gated by the double-click flag; the public OnSplit and OnShoot below
    /// run regardless of it.
    /// </summary>
    private void __OnShoot(Vector2 _worldPoint)
    {
        if(!touchManagerDoubleClickFlag) return;
        OnShoot(_worldPoint);
    }

    private void __OnSplit(Vector2 _worldPoint)
    {
        if(!touchManagerDoubleClickFlag) return;
        OnSplit(_worldPoint);
    }
    
    public void OnSplit(Vector2 _worldPoint)
    {
        Split(_worldPoint);
    }

    public void OnShoot(Vector2 _worldPoint)
    {
        ShootMass(_worldPoint);
    }

    /// <summary>
    /// Destroys every registered object and forgets all actors; clearing selfActor stops Update
    /// from steering or following anything.
    /// </summary>
    public void ClearScene()
    {
        FoodManager.Instance.ClearTutorialScene();
        
        foreach (var cell in _cells.Values)
        {
            cell.HideAndDestroy(true);
        }
        
        _cells.Clear();
        actorCache.Clear();
        _physics.Clear();
        
        selfActor = null;
    }

    /// <summary>
    /// Each part is dropped from both physics maps before it is hidden, so CheckCollision no longer
    /// sees it.
    /// </summary>
    public void DestroyActor(BacteriaActor actor)
    {
        var actorId = actor.GetId();
        
        foreach (var part in actor.Parts)
        {
            ClearPhysics(part);
            part.HideAndDestroy(false);
        }
        
        actorCache.Remove(actorId);
    }
    
    public IEnumerable<KeyValuePair<int, ICell>> GetCells()
    {
        return _cells;
    }

    private void Split(Vector3 worldPoint)
    {
        Split(selfActor, worldPoint);
    }

    /// <summary>
    /// Each part with at least 25 mass gives round(mass / 2.1) to a new cell launched toward
    /// worldPoint at speed 50; a 100 part keeps 52 and spawns 48. New cells take the parent's owner
    /// id and are added after the loop, because adding to actor.Parts while enumerating it would
    /// throw.
    /// </summary>
    public void Split(BacteriaActor actor, Vector3 worldPoint)
    {
        List<PlayerController> splitted = new List<PlayerController>();

        foreach (var part in actor.Parts)
        {
            if(part.Mass < 25) continue;

            var next = Mathf.RoundToInt(part.Mass / 2.1f);
            part.SetMass(part.Mass - next);
            
            var inertia = (new Vector2(worldPoint.x, worldPoint.y) - part.Position).normalized * 50;
            var newCell = MakeCell(next, part.Position, inertia, (PlayerSkinData)part.GetSkin());
            
            newCell.OwnerId = part.OwnerId;

            splitted.Add(newCell);
        }

        splitted.ForEach(actor.AddCell);
    }

    private void ShootMass(Vector3 worldPoint)
    {
        ShootMass(selfActor, worldPoint);
    }

    /// <summary>
    /// Each part above 35 mass loses 15 to a new mass spawned on its edge facing worldPoint and
    /// moving at 30 to 40. A 36 part drops to 21, and a 35 part shoots nothing.
    /// </summary>
    public List<MassController> ShootMass(BacteriaActor actor, Vector3 worldPoint)
    {
        List<MassController> shooted = new List<MassController>();
        foreach (var cell in actor.Parts)
        {
            var dir = new Vector2(worldPoint.x, worldPoint.y) - cell.Position;
            dir.Normalize();
            var shootMass = 15;
            var shootMassMin = 35;
            if (cell.Mass > shootMassMin)
            {
                cell.AddMass(-shootMass);
                var skinData = new MassSkinData(MassSkin.Default, cell.GetColor());
                var inertia = dir * (30 + 10 * Random.value);

                var mass = MakeMass(shootMass, cell.Position + dir * cell.Radius, inertia, skinData);
                // Half a second of invincibility stops the shooter swallowing the pellet it just
                // fired, since OnMassCollision ignores pellets until it runs out.
                _physics[mass.ObjectId].InvincibleTime = 0.5f;

                shooted.Add(mass);
            }   
        }

        return shooted;
    }
    
    private void OnEatObject(ICell cell, object food)
    {
        // Each eaten food item adds 5 mass; the cell is cast to PlayerController to show the new
        // mass.
        cell.AddMass(5);
        ((PlayerController)cell).ShowMass(true);
    }

    private void OnMassCollision(PlayerController cell, MassController massObj, out bool consumed1, out bool consumed2)
    {
        // A pellet still inside its invincibility window is ignored; otherwise the cell takes its
        // full mass and the pellet is removed.
        if(_physics[massObj.ObjectId].InvincibleTime > 0f)
        {
            consumed1 = consumed2 = false;
            return;
        }
        
        ClearPhysics(massObj);
        cell.AddMass(massObj.Mass);
        massObj.HideAndDestroy(false);
        consumed1 = false;
        consumed2 = true;
        EatMassHandler.Invoke(cell);
    }
    
    /// <summary>
    /// Removes an object from both maps; the object itself stays alive until its own
    /// HideAndDestroy.
    /// </summary>
    private void ClearPhysics(ICell cell)
    {
        _cells.Remove(cell.ObjectId);
        _physics.Remove(cell.ObjectId);
    }
    
    private void AddPhysics(ICell controller)
    {
        _cells.Add(controller.ObjectId, controller);
        _physics.Add(controller.ObjectId, new PhysicsData());
    }
    
    /// <summary>
    /// A cell over 150 mass that hits a virus becomes five cells of mass / 5 each (integer
    /// division, so 203 gives 40). The original is resized and four new cells launch at speed 30 in
    /// random directions. The owner must be in actorCache, since the dictionary indexer throws for
    /// an unknown key. The virus is consumed; at 150 or less, or with EnableVirusBlow off, nothing
    /// happens.
    /// </summary>
    private void OnVirusCollision(PlayerController cell, VirusController virusObj, out bool consumed1, out bool consumed2)
    {
        consumed1 = false;
        consumed2 = false;
        
        if (!EnableVirusBlow) return;
        
        if (cell.Mass > 150)
        {
            var dir =  virusObj.Position - cell.Position;
            dir = dir.Rotate(90);
            dir.Normalize();
            
            var newCellsCount = 5;
            var calculatedMass = cell.Mass / newCellsCount;

            cell.SetMass(calculatedMass);
            
            var actor = actorCache[cell.OwnerId];
            List<PlayerController> newSplitted = new List<PlayerController>();
            
            for (int i = 1; i < newCellsCount; i++)
            {
                var inertia = dir.Rotate(Random.value * 360) * 30;

                var newCell = MakeCell(calculatedMass, cell.Position, inertia, (PlayerSkinData)cell.GetSkin());
                newCell.OwnerId = cell.OwnerId;

                newSplitted.Add(newCell);
            }
            
            newSplitted.ForEach(actor.AddCell);
            
            PlayerVirusCollisionHandler.Invoke(cell, virusObj);
            ClearPhysics(virusObj);
            
            virusObj.HideAndDestroy(false);

            consumed1 = false;
            consumed2 = true;
        }
    }

    /// <summary>
    /// Moves the eaten cell's mass to the eater, detaches the eaten cell from its owner's actor and
    /// from physics, then notifies listeners.
    /// </summary>
    private void DoNomNom(PlayerController cell, PlayerController food)
    {
        cell.AddMass(food.Mass);

        var otherActor = actorCache[food.OwnerId];

        otherActor.RemoveCell(food);

        ClearPhysics(food);
        
        food.HideAndDestroy(false);
        
        EatPlayerHandler.Invoke(cell, food);
    }
    
    /// <summary>
    /// The heavier cell eats the lighter one; equal masses leave both untouched.
    /// </summary>
    private void OnPlayerCollision(PlayerController cell1, PlayerController cell2, out bool consumed1, out bool consumed2)
    {
        consumed1 = false;
        consumed2 = false;

        if (cell1.Mass > cell2.Mass)
        {
            DoNomNom(cell1, cell2);
            consumed1 = false;
            consumed2 = true;
        }
        else if (cell2.Mass > cell1.Mass)
        {
            DoNomNom(cell2, cell1);
            consumed1 = true;
            consumed2 = false;
        }
    }
    /// <summary>
    /// The virus always swallows the pellet. Once it reaches 150 it gives half to a new virus sent
    /// along the pellet's travel direction at speed 50: 140 + 15 = 155 splits into 78 kept and 77
    /// launched.
    /// </summary>
    private void OnVirusMassCollision(VirusController virusObj, MassController massObj, out bool consumed1, out bool consumed2)
    {
        virusObj.AddMass(massObj.Mass);

        consumed1 = false;
        consumed2 = true;
        
        if (virusObj.Mass >= 150)
        {
            var halfOfVirusMass = virusObj.Mass / 2;
            virusObj.AddMass(-halfOfVirusMass);
            var massDir = massObj.Speed.normalized * 50;

            var newVirus = MakeVirus(halfOfVirusMass, virusObj.Position, massDir);
            
            VirusSplitHandler.Invoke(virusObj, newVirus);
        }

        ClearPhysics(massObj);
        
        massObj.HideAndDestroy(false);
    }
    
    /// <summary>
    /// Puts the player first, or the virus for virus-mass pairs. Out flags are swapped with the
    /// arguments so consumed1 still refers to cell1. Unlisted pairs do nothing.
    /// </summary>
    private void OnCollision(ICell cell1, ICell cell2, out bool consumed1, out bool consumed2)
    {
        if (cell1 is PlayerController)
        {
            if (cell2 is MassController)
            {
                OnMassCollision((PlayerController) cell1, (MassController) cell2, out consumed1, out consumed2);
                return;
            }
            else if (cell2 is VirusController)
            {
                OnVirusCollision((PlayerController) cell1, (VirusController)cell2, out consumed1, out consumed2);
                return;
            }
            else if (cell2 is PlayerController)
            {
                OnPlayerCollision((PlayerController) cell1, (PlayerController) cell2,out consumed1, out consumed2);
                return;
            }
        }
        else if (cell2 is PlayerController)
        {
            if (cell1 is MassController)
            {
                OnMassCollision((PlayerController) cell2, (MassController) cell1, out consumed2, out consumed1);
                return;
            }
            else if (cell1 is VirusController)
            {
                OnVirusCollision((PlayerController) cell2, (VirusController)cell1, out consumed2, out consumed1);
                return;
            }
        }
        else if (cell1 is MassController)
        {
            if (cell2 is VirusController)
            {
                OnVirusMassCollision((VirusController) cell2, (MassController) cell1, out consumed2, out consumed1);
                return;
            }
        }
        else if (cell2 is MassController)
        {
            if (cell1 is VirusController)
            {
                OnVirusMassCollision((VirusController) cell1, (MassController) cell2, out consumed1, out consumed2);
                return;
            }
        }

        consumed1 = false;
        consumed2 = false;
    }

    public VirusController MakeVirus(int mass, Vector2 pos, Vector2 inertia)
    {
        // A virus made during CheckCollision is missing from that pass's snapshot and joins
        // collision tests on the next frame.
        var newId = GetNextId();
        var inst = _virusPool.Spawn(true);
        
        inst.Component.Init(new SpawnObjects.SpawnData() {ObjectId = newId, Mass = (short) mass, Position = pos, Inertia =  inertia});
        
        AddPhysics(inst.Component);
        
        return inst.Component;
    }

    /// <summary>
    /// Food takes an id from the same counter but is spawned and tracked by FoodManager, not by the
    /// collision maps.
    /// </summary>
    public void MakeFood(Vector2 pos)
    {
        var newId = GetNextId();
        FoodManager.Instance.SpawnTutorial(newId, pos);
    }
    
    public MassController MakeMass(int mass, Vector2 pos, Vector2 inertia, MassSkinData skin)
    {
        var newId = GetNextId();

        var inst = _massPool.Spawn(true);
        
        inst.Component.Init(new SpawnObjects.SpawnData()
        {
            ObjectId = newId,
            Mass = (short) mass,
            Position = pos,
            Inertia = inertia
        });
        
        inst.Component.SetSkin(skin);
        
        AddPhysics(inst.Component);
        
        return inst.Component;
    }

    public PlayerController MakeCell(int mass, Vector2 pos, Vector2 inertia, PlayerSkinData skin)
    {
        var inst = _playerPool.Spawn(true);
        
        inst.Component.SetSkin(skin);

        // Draws two ids, object then owner, so each new cell starts as its own owner; Split and
        // virus splits overwrite OwnerId with the parent's.
        var newId = GetNextId();
        var ownerId = GetNextId();
        
        inst.Component.Init(new SpawnObjects.SpawnData()
        {
            ObjectId = newId,
            OwnerId = ownerId,
            Mass = (short) mass,
            Position = pos,
            Inertia = inertia
        });
        
        inst.Component.SetNick(null, Color.white);

        AddPhysics(inst.Component);
        
        return inst.Component;
    }

    public BacteriaActor MakeMe(int mass, Vector3 pos)
    {
        selfActor = MakeActor(mass, pos, meDefaultSkin);
        return selfActor;
    }

    public BacteriaActor MakeActor(int mass, Vector3 pos, PlayerSkinData skin)
    {
        var controller = MakeCell(mass, pos, Vector2.zero, skin);
        var actor = new BacteriaActor();
        actor.AddCell(controller);
        
        // The actor is cached under the fresh owner id of its first cell, which is also what GetId
        // returns.
        actorCache.Add(controller.OwnerId, actor);

        return actor;
    }
    
    /// <summary>
    /// Keeps the overlay camera at the battle camera's zoom and position so overlay-layer objects
    /// line up with the board.
    /// </summary>
    private void HandleCamera()
    {
        cameraOverlay.orthographicSize = gameBoardBase.battleCamera.orthographicSize;
        cameraOverlay.transform.position = gameBoardBase.battleCamera.transform.position;
    }

    /// <summary>
    /// Clears the board before hiding it and invokes TutorialStopHandler last, so subscribers see
    /// an empty, inactive tutorial.
    /// </summary>
    public void StopTutorial()
    {
        ClearScene();
        Free();
        
        gameObject.SetActive(false);
        cameraOverlay.gameObject.SetActive(false);
        
        TutorialStopHandler.Invoke();
    }

    private void Update()
    {
        if (gameBoardBase == null) return;
        
        // Camera follow and joystick steering need a local actor; timers and collisions run
        // without one.
        if (selfActor != null)
        {
            if(handleCameraByActorFlag)
                gameBoardBase.HandleCameraByActor(selfActor);
            
            // Every part of the local actor gets the same velocity, the joystick vector scaled by
            // 15.
            if (EnableMoving && _inputManager.MoveNormal.Value != Vector2.zero)
            {
                JoystickMoveHandler.Invoke();
                
                stopActionFlag = false;
                
                foreach (var bacteriaInst in selfActor.Parts)
                {
                    float speedCoeff = 15;
                    Vector2 move = _inputManager.MoveNormal.Value * speedCoeff;
                    
                    bacteriaInst.SetMovement(move, bacteriaInst.Position);
                }
            }
            else
            {
                if (!stopActionFlag)
                {
                    stopActionFlag = true;
                    
                    foreach (var bacteriaInst in selfActor.Parts) 
                        bacteriaInst.SetMovement(Vector2.zero, bacteriaInst.Position); 
                }
            }
        }

        // Timers keep falling below zero after expiry; only values above zero block eating.
        foreach (var physicsData in _physics.Values)
            physicsData.InvincibleTime -= Time.deltaTime;
        
        HandleCamera();

        CheckCollision();
    }
    
    /// <summary>
    /// Objects consumed during the current CheckCollision pass; both lists are cleared at the end
    /// of it.
    /// </summary>
    private readonly List<ICell> _ignored = new List<ICell>();
    private readonly List<ICell> _collisionTmp = new List<ICell>();

    
    private Dictionary<int, ICell> _cells = new Dictionary<int, ICell>();
    
    private Dictionary<int, PhysicsData> _physics = new Dictionary<int, PhysicsData>();

    /// <summary>
    /// Tests every ordered pair from a snapshot of _cells, because handlers add and remove entries
    /// while the pass runs. Two objects touch when their distance is under 0.8 of their summed
    /// radii: radii 2 and 3 collide below a distance of 4.
    /// </summary>
    private void CheckCollision()
    {
        _collisionTmp.AddRange(_cells.Values);
        
        foreach (var cell1 in _collisionTmp)
        {
            if (_ignored.Contains(cell1)) continue;
            
            var r = cell1.Radius;
            foreach (var cell2 in _collisionTmp)
            {
                if (_ignored.Contains(cell2)) continue;
                
                float r2;
                Vector2 dif;

                {
                    // Parts of one actor share an owner id and never collide, which also skips a
                    // player cell paired with itself.
                    if (cell1 is PlayerController && cell2 is PlayerController)
                    {
                        var player1 = (PlayerController) cell1;
                        var player2 = (PlayerController) cell2;
                        if (player1.OwnerId == player2.OwnerId)
                        {
                            continue;
                        }
                    }

                    r2 = cell2.Radius;
                    dif = cell1.Position - cell2.Position;
                }

                if (dif.magnitude / (r + r2) < 0.8f)
                {
                    bool consumed1 = false;
                    bool consumed2 = false;
                    OnCollision(cell1, cell2, out consumed1, out consumed2);

                    // A consumed cell1 can touch nothing else, so the inner loop stops; a consumed
                    // cell2 is skipped by all later pairs.
                    if (consumed1)
                    {
                        _ignored.Add(cell1);
                        break;
                    }
                    
                    if (consumed2)
                    {
                        _ignored.Add(cell2);
                    }
                }
            }
        }

        _ignored.Clear();
        _collisionTmp.Clear();
    }
    
    private class PhysicsData
    {
        public int ObjectId;
        public float InvincibleTime;
    }
}
