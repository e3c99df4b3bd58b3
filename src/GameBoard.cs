/*
 * Runs the client side of a battle room by registering ProcessNetPacket as a network packet hook
 * and routing each packet type to a handler. The handlers keep an instance table of players and
 * static registries of spawned objects in step with the server. Start first awaits Bind, which
 * resolves services and wires input, spectator and account streams. Only after the tutorial is
 * done does it start four endless coroutines and the hook: movement sending, visibility, render
 * order and mass/leaderboard refresh. _actor collects the cells the camera follows: the player's
 * own cells, or the top player's cells while spectating. A disconnect returns pooled objects and
 * empties every registry.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using ExEvent;
using MiriZa.SDK.Pooling;
using UI.Windows.LeaderboardWindow;
using UnityEngine;
using Battle.Skins;
using static Pooling.ProjectPools;
using UI.Windows;
using UI.Windows.Popups;
using UniRx.Async;
using UniRx;
using GameEvents = ExEvent.GameEvents;
using TutorialEvents = ExEvent.TutorialEvents;
using NetworkEvents = ExEvent.NetworkEvents;
using Debug = UnityEngine.Debug;
using Log = MiriZa.SDK.Core.Log;
using Network;
using Network.Models;
using Battle.CellsControllers;
using Battle.Manager;
using Network.AuthSystem;
using UI.Core;
using Managers;

public class GameBoard : EventBehaviour
{
    /// <summary>
    /// Tag passed to every Log call from this class.
    /// </summary>
    protected static string Logger = "GameBoard";
    /// <summary>
    /// Starts at 1000 and is replaced by the room size in RoomJoin before being handed to
    /// gameBoardBase.
    /// </summary>
    public static int boardSize = 1000;

    /// <summary>
    /// Replaced whenever the account stream emits a non-null value; CoinsGained writes coins into
    /// it directly.
    /// </summary>
    public static AccountInfo accInfo = new AccountInfo();
    /// <summary>
    /// Indexed by Player.Team, so only teams 0 to 2 fit; PlayersOrderRefresher zeroes it and sums
    /// cell masses into it each pass.
    /// </summary>
    public static int[] TeamMass = new int[3];
    private Vector3 _lastVelocity;
    private GameBoardBase gameBoardBase;
    protected CInputManager _inputManager;
    private CGameManager _gameManager;
    private CNetworkManager _networkManager;
    private CAccountInfo _accountInfo;
    private CRoom _roomInfo;
    /// <summary>
    /// Keyed by player id; filled by PlayerConnected and emptied by PlayerDisconnected, and
    /// _playersSortedByMass holds the same Player objects.
    /// </summary>
    private Dictionary<int, Player> _players = new Dictionary<int, Player>();
    private List<Player> _playersSortedByMass = new List<Player>();
    /// <summary>
    /// -1 means no id yet; set by a successful login and reset to -1 on disconnect.
    /// </summary>
    private static int _myPlayerId = -1;
    /// <summary>
    /// Id of the player the spectator camera follows, or -1 when none is chosen.
    /// </summary>
    private static int _mySpectatePlayerId = -1;
    /// <summary>
    /// Keyed by object id: _objects holds every non-food object (blobs, viruses, mass), while
    /// _playersCells and _virusCells hold only the blob and virus subsets.
    /// </summary>
    private static Dictionary<int, PlayerController> _playersCells = new Dictionary<int, PlayerController>();
    private static Dictionary<int, VirusController> _virusCells = new Dictionary<int, VirusController>();
    /// <summary>
    /// Set of cells the camera tracks; HandleCamera passes it to gameBoardBase on every Update.
    /// </summary>
    private static readonly BacteriaActor _actor = new BacteriaActor();
    private static Dictionary<int, ICell> _objects = new Dictionary<int, ICell>();

    private VirusPool _virusPool;
    private PlayerPool _playerPool;
    private MassPool _massPool;
    public static GameBoard Instance { get; private set; }

    public Camera battleCamera => gameBoardBase.battleCamera;

    public static int PlayerId => _myPlayerId;

    public static int ClanId => accInfo.clanId;

    public static int SpectatePlayerId => _mySpectatePlayerId;

    /// <summary>
    /// Both read Instance._gameManager, so they work only after Bind has resolved it.
    /// </summary>
    public static bool isPlaying => Instance._gameManager.GameState.Value == GameState.BattleSession;
    public static bool IsSpectator => Instance._gameManager.GameState.Value == GameState.Spectator;

    private bool gameStarted = false;

    /// <summary>
    /// Last emoticon picked in the panel; ShootMass sends it as the skin of shot mass.
    /// </summary>
    private MassSkin _selectedSmile = MassSkin.Default;

    /// <summary>
    /// Outgoing packets held back until RoomJoinEnd calls SendScheduled.
    /// </summary>
    private List<INetOutPacket> scheduledPackets = new List<INetOutPacket>();

    protected override void Awake()
    {
        base.Awake();
        // Assigned in Awake so other components can reach the board from their own Start.
        Instance = this;
    }

    private async void Start()
    {
        // Keeps the game running while the window is unfocused, so the coroutines keep ticking.
        Application.runInBackground = true;
        // Awaited first so every manager used by the coroutines and packet handlers is resolved
        // before they start.
        await Bind();
        Log.Verbose(Logger, "GameBoard Start");

        gameBoardBase = GameBoardBase.Instance;

        // Before the tutorial is complete the component stays disabled and no coroutine or packet
        // hook runs; OnTutorial starts them later.
        if (SettingsManager.Reactive.TutorialCompleted.Value)
            _Start();
        else
            enabled = false;

        _playerPool = PoolsManager.Instance.FindPool<PlayerPool>();
        _massPool = PoolsManager.Instance.FindPool<MassPool>();
        _virusPool = PoolsManager.Instance.FindPool<VirusPool>();
    }

    private async UniTask Bind()
    {
        _networkManager = await App.Network.ResolveAsync<CNetworkManager>();

        _accountInfo = App.Network.Resolve<CAccountInfo>();
        _roomInfo = App.Network.Resolve<CRoom>();

        _gameManager = await App.Common.ResolveAsync<CGameManager>();

        _gameManager.OnSpectator.Subscribe(Spectate);

        // Null emissions are filtered, so accInfo keeps its last real value.
        _accountInfo.Data.Where(d => d != null).Subscribe(d => accInfo = d);

        _inputManager = await App.Input.ResolveAsync<CInputManager>();

        // Input commands send action packets straight to the server with the current shoot/split
        // target point.
        _inputManager.SplitCommand.Subscribe(_ => Split());
        _inputManager.ShootCommand.Subscribe(_ => ShootMass());

        var emoticons = await App.Common.ResolveAsync<CEmoticonsPanel>();
        emoticons.Selected.Subscribe(s => _selectedSmile = s);
        
    }

    [ExEventHandler(typeof(TutorialEvents.TutorialFinished))]
    [ExEventHandler(typeof(TutorialEvents.TutorialSkipped))]
    [ExEventHandler(typeof(TutorialEvents.TutorialPlayScene))]
    private void OnTutorial(BaseEvent e)
    {
        // The enabled check keeps repeated tutorial events (three event types) from starting the
        // coroutines and hook twice.
        if (!enabled)
        {
            enabled = true;
            _Start();
        }
    }

    private async void _Start()
    {
        // All four loops run for the life of this component, and the hook routes every incoming
        // packet to ProcessNetPacket.
        StartCoroutine(VelocitySender());
        StartCoroutine(RefreshPlayerVisibility());
        StartCoroutine(SortingOrderRefresher());
        StartCoroutine(PlayersOrderRefresher());
        NetworkManager.Instance.AddPacketHook(ProcessNetPacket);
    }

    [ExEventHandler(typeof(NetworkEvents.Disconnected))]
    private void OnDisconnect(NetworkEvents.Disconnected e)
    {
        Log.Info(Logger, "GameBoard::OnDisconnect() clearing");
        ServersHolder.ResetConnected();

        // Cells go back to their pools before the dictionaries are cleared, because clearing first
        // would lose the references.
        foreach (var cell in _objects.Values)
            cell.ReturnToPool();
        _players.Clear();
        _playersSortedByMass.Clear();
        _objects.Clear();
        _playersCells.Clear();
        _virusCells.Clear();
        _myPlayerId = -1;

        _actor.ClearCells();
    }

    private void Update()
    {
        // gameBoardBase is assigned only after Bind finishes, so the camera is skipped until then.
        if (gameBoardBase == null) return;
        HandleCamera();
    }

    private void Split()
    {
        // Split sends 0 as the third argument, where ShootMass sends the selected emoticon skin.
        NetworkManager.Instance.SendPacket(
            new RequestAction(_inputManager.ShootSplitWorldPoint.Value, RequestAction.BlobAction.Split, 0));
    }

    private void ShootMass()
    {
        NetworkManager.Instance.SendPacket(
            new RequestAction(_inputManager.ShootSplitWorldPoint.Value, RequestAction.BlobAction.Shoot,
                (int) _selectedSmile));
    }

    private IEnumerator VelocitySender()
    {
        while (true)
        {
            // Waits before each check, so a move is sent about every 0.15 s, and only with tracked
            // cells, an authenticated connection and an active battle.
            yield return new WaitForSeconds(.15f);
            if (_actor.Count == 0 || !NetworkManager.ConnectedAndAuthed() ||
                !(_gameManager.GameState.Value == GameState.BattleSession))
                continue;

            NetworkManager.Instance.SendPacket(new RequestMove(_inputManager.MoveWorldPoint.Value,
                _inputManager.MoveNormal.Value));
        }
    }

    private void HandleCamera()
    {
        gameBoardBase.HandleCameraByActor(_actor);
    }

    public bool IsOnline(int playerId)
    {
        return _players.ContainsKey(playerId);
    }

    public bool IsVisible(int playerId)
    {
        // Reads the flag RefreshPlayerVisibility sets, so the answer can be up to a second old.
        return _players.ContainsKey(playerId) && _players[playerId].IsVisible;
    }

    public bool TeamMate(int friendId)
    {
        // Returns false when either id is unknown, including while the player's own id is still
        // -1.
        if (!_players.ContainsKey(friendId) || !_players.ContainsKey(_myPlayerId))
            return false;
        return _players[_myPlayerId].Team == _players[friendId].Team;
    }

    private IEnumerator RefreshPlayerVisibility()
    {
        while (true)
        {
            // Every player is first marked hidden, then marked visible if at least one of their
            // cells reports visible; cells whose owner is not in _players are ignored.
            foreach (var player in _players)
                player.Value.IsVisible = false;
            foreach (var cell in _playersCells.Values)
            {
                if (cell.IsVisible())
                {
                    if (_players.ContainsKey(cell.OwnerId))
                    {
                        _players[cell.OwnerId].IsVisible = true;
                    }
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }

    private void Spectate(bool spec)
    {
        // Resetting the target makes the spectate loop choose a leader afresh.
        _mySpectatePlayerId = -1;
        if (spec)
        {
            StartCoroutine(SpectateForTheTopPlayer());
        }
        else
        {
            StopCoroutine(SpectateForTheTopPlayer());
            // The running spectate loop ends by itself once the state leaves Spectator; clearing
            // the actor releases the camera.
            _actor.ClearCells();
        }
    }

    private IEnumerator SpectateForTheTopPlayer()
    {
        // Every 5 s it follows index 0 of the mass-sorted list and rebuilds the actor only when
        // the leader changes; later cells of the same leader join through the spawn check on
        // isMyspectateTarget.
        while (_gameManager.GameState.Value == GameState.Spectator)
        {
            if (_playersSortedByMass.Count > 0)
            {
                var player = _playersSortedByMass[0];
                if (player.Id != _mySpectatePlayerId)
                {
                    _actor.ClearCells();
                    _mySpectatePlayerId = player.Id;
                    foreach (var cell in _playersCells.Values)
                    {
                        if (cell.OwnerId != _mySpectatePlayerId)
                            continue;
                        _actor.AddCell(cell);
                    }
                }
            }
            else
            {
                _actor.ClearCells();
                _mySpectatePlayerId = -1;
            }

            yield return new WaitForSeconds(5f);
        }
    }


    private IEnumerator SortingOrderRefresher()
    {
        // One cached wait object serves every 0.25 s tick instead of allocating a new one each
        // loop.
        WaitForSeconds waiter = new WaitForSeconds(.25f);
        while (true)
        {
            yield return waiter;
            // Any exception is logged without details and the loop carries on at the next tick.
            try
            {
                foreach (var entry in _playersCells.Values)
                {
                    if (entry == null) continue;
                    entry.ResortRenderOrder();
                }
            }
            catch
            {
                Debug.LogError("Something wrong in SortingOrderRefresher");
            }
        }
    }

    private IEnumerator PlayersOrderRefresher()
    {
        WaitForSeconds waiter = new WaitForSeconds(.5f);
        int iteration = 0;
        while (true)
        {
            // Idles in 0.5 s steps until at least one player is known.
            while (_players == null || _players.Count == 0)
                yield return waiter;
            try
            {
                // Alternates passes: with iteration 0, 1, 2, 3 the leaderboard updates on 0 and 2,
                // about once a second.
                bool makeLeaderboardUpdate = (iteration++) % 2 == 0;
                for (int i = 0; i <= 2; i++)
                    TeamMass[i] = 0;

                foreach (var pair in _players)
                    pair.Value.ResetCalculator();

                // Sums each cell's mass into its owner's calculator and team total; for example,
                // cells of mass 10 and 15 owned by team-1 players give TeamMass[1] = 25.
                foreach (var cell in _playersCells.Values)
                {
                    if (!_players.ContainsKey(cell.OwnerId)) continue;
                    Player player = _players[cell.OwnerId];
                    player.AddCellToCalculator(cell);
                    TeamMass[player.Team] += cell.Mass;
                }

                // Centers are computed only after every cell has been added to the calculators.
                foreach (var pair in _players)
                    pair.Value.CalculatePlayerCenter();

                // The score tracks the player's own mass only during a battle and once that player
                // is in the table.
                if(_gameManager.GameState.Value ==  GameState.BattleSession && _players.ContainsKey(_myPlayerId))
                {
                    Player me = _players[_myPlayerId];
                    _gameManager.Score.Value = me.Mass;
                }

                if (makeLeaderboardUpdate)
                {
                    // Comparing p2 to p1 sorts by descending mass, e.g. masses 5, 20, 10 become
                    // 20, 10, 5; the spectate loop relies on index 0 being the largest.
                    _playersSortedByMass.Sort((p1, p2) => p2.Mass.CompareTo(p1.Mass));
                    LeaderboardPanel.UpdateInfo(_playersSortedByMass);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Something wrong in PlayersRefresher");
                Debug.LogException(e);
            }

            yield return waiter;
        }
    }

    public Vector3 PlayerCenter(int friendId)
    {
        // An unknown id gives Vector3.zero, which callers cannot tell apart from a real center at
        // the origin.
        if (!_players.ContainsKey(friendId))
            return Vector3.zero;
        return _players[friendId].PlayerCenter;
    }

    public IEnumerable<KeyValuePair<int, PlayerController>> GetPlayerCells()
    {
        // Returns the live dictionary itself, so callers see later spawns and removals.
        return _playersCells;
    }

    private void ProcessNetPacket(Packet toProcess)
    {
        // SendMessage and GameAccountInfo are ignored on purpose; any other unmatched type is
        // logged unless the packet reports it handled itself.
        if (toProcess is SendMessage)
            return;
        else if (toProcess is AuthLoginResult)
            AuthLoginResultProcess(toProcess as AuthLoginResult);
        else if (toProcess is RoomJoined)
            RoomJoin(toProcess as RoomJoined);
        else if (toProcess is SpawnObjects)
            SpawnObjects(toProcess as SpawnObjects);
        else if (toProcess is MoveObjects)
            MoveObjects(toProcess as MoveObjects);
        else if (toProcess is ChangeMass)
            ChangeMass(toProcess as ChangeMass);
        else if (toProcess is RemoveObject)
            RemoveObject(toProcess as RemoveObject);
        else if (toProcess is PlayerDisconnected)
            PlayerDisconnected(toProcess as PlayerDisconnected);
        else if (toProcess is PlayerConnected)
            PlayerConnected(toProcess as PlayerConnected);
        else if (toProcess is RoomJoinEnd)
            RoomJoinEnd(toProcess as RoomJoinEnd);
        else if (toProcess is CoinsGained)
            CoinsGained(toProcess as CoinsGained);
        else if (toProcess is ShopInfo)
            ShopInfo(toProcess as ShopInfo);
        else if (toProcess is FriendList)
            FriendList(toProcess as FriendList);
        else if (toProcess is FriendRequest)
            ShowFriendRequest(toProcess as FriendRequest);
        else if (toProcess is GameAccountInfo)
        {
            return;
        }
        else if(!toProcess.isProcessedByPacket())
            Debug.LogWarning("Net packet not processed: " + toProcess.GetType());

    }

    private void AuthLoginResultProcess(AuthLoginResult packet)
    {
        // Result codes other than these three do nothing.
        switch (packet.result)
        {
            case AuthLoginResult.RESULT_OK:
                PurchaseManager.Instance.SyncNonConsumable();
                // This stored id is how TeamMate, the score update and RoomJoinEnd find the
                // player's own Player entry.
                _myPlayerId = packet.playerId;
                Debug.Log("Player ID: " + _myPlayerId);
                break;
            case AuthLoginResult.RESULT_WRONG_VERSION:
                GameStartPanel.instance.SetTitle("Client outdated, Please update!");
                _networkManager.UpdateRequired.Execute();
                Debug.LogError("Wrong version");
                break;
            case AuthLoginResult.RESULT_UNKNOWN_ERROR:
                Debug.Log("Unknown error");
                break;
        }
    }

    private void RoomJoin(RoomJoined packet)
    {
        // The room size goes to the static board size, the room service and the board, and only
        // then is RoomJoinStart raised.
        boardSize = packet.size;
        ServersHolder.SetConnectedRoom(packet.type, packet.id);

        _roomInfo.Id.Value = packet.id;
        _roomInfo.Type.Value = packet.type;
        _roomInfo.Size.Value = packet.size;

        gameBoardBase.SetBoardSize(boardSize);

        ServersListPanel.Instance.OnConnectedToRoom();
        GameEvents.RoomJoinStart.Call();
    }

    private void PlayerDisconnected(PlayerDisconnected packet)
    {
        // Ignores ids that are not in the table, such as a repeated disconnect.
        if (!_players.ContainsKey(packet.id)) return;
        Player player = _players[packet.id];
        _players.Remove(player.Id);
        _playersSortedByMass.Remove(player);

        // The leaving player's cells are only stopped; they stay in the registries until
        // RemoveObject arrives.
        foreach (var playerCell in _playersCells.Values)
        {
            if (playerCell.OwnerId == packet.id)
            {
                playerCell.Stop();
            }
        }

        if (isPlaying && FriendsHolder.IsFriend(player.Id))
        {
            MarkerManager.instance.Refresh();
        }

        // Losing the player's own entry ends the battle: the state returns to MenuConnected and
        // Loose carries the remaining player count.
        if (player.IsMe)
        {
            MarkerManager.instance.Stop();
            _actor.ClearCells();
            _gameManager.GameState.Value = GameState.MenuConnected;
            GameEvents.Loose.Call(_players.Count);
        }
        else if (_gameManager.GameState.Value == GameState.MenuConnected)
        {
            GameEvents.OnlineChanged.Call(_players.Count);
        }
    }

    private void PlayerConnected(PlayerConnected packet)
    {
        // Dictionary.Add throws on an id that is already present, so a repeated connect packet
        // fails here.
        Player player = new Player(packet);
        _players.Add(player.Id, player);
        _playersSortedByMass.Add(player);

        if (isPlaying && FriendsHolder.IsFriend(player.Id))
        {
            MarkerManager.instance.Refresh();
        }

        // For the player's own entry the state switches to BattleSession and the mass-display flag
        // is applied to every existing blob.
        if (player.IsMe)
        {
            GameEvents.StartPlaying.Call();
            _gameManager.GameState.Value = GameState.BattleSession;
            GameStartPanel.Hide(false);
            MarkerManager.instance.Refresh();
            _inputManager.ResetControls.Execute();
            bool showMass = accInfo.isShowMass();
            foreach (var playerCell in _playersCells.Values)
            {
                if (playerCell == null) continue;
                playerCell.SetMassShowBooster(showMass);
            }
        }
        else if (_gameManager.GameState.Value == GameState.MenuConnected)
        {
            GameEvents.OnlineChanged.Call(_players.Count);
        }
    }

    private void SpawnObjects(SpawnObjects packet)
    {
        // Food goes to FoodManager with no duplicate check; other kinds with an id already in
        // _objects are logged and skipped.
        foreach (SpawnObjects.SpawnData spawnData in packet.ObjectsList)
        {
            if (spawnData.Type == BattleObjectType.Food)
            {
                FoodManager.Instance.Enqueue(spawnData);
            }
            else if (_objects.ContainsKey(spawnData.ObjectId))
            {
                Log.Error(Logger,
                    $"Already contains object: {spawnData.ObjectId} oldtype: {_objects[spawnData.ObjectId].GetType()} newtype:{spawnData.Type}");
                continue;
            }
            else
            {
                switch (spawnData.Type)
                {
                    case BattleObjectType.Blob:
                        PoolEntry<PlayerController> playerEntry = _playerPool.Spawn();
                        PlayerController playerController = playerEntry.Component;
                        playerController.Init(spawnData);
                        playerController.SetSkin(
                            new PlayerSkinData((PlayerSkin) spawnData.SkinId, spawnData.MaterialId, spawnData.Color));
                        // A blob whose owner is not connected yet gets no nick and a white color.
                        if (!_players.ContainsKey(spawnData.OwnerId))
                            playerController.SetNick(null, Color.white);
                        else if (_players.ContainsKey(spawnData.OwnerId))
                            playerController.SetNick(_players[spawnData.OwnerId].BattleName,
                                SkinsManager.GetNickColor(spawnData.SkinId));
                        // This Add cannot collide, because _objects holds every blob id and was
                        // just checked.
                        _playersCells.Add(spawnData.ObjectId, playerController);
                        _objects.Add(spawnData.ObjectId, playerController);
                        // Own blobs and blobs of the spectated player join the camera actor as
                        // they spawn.
                        if (playerController.isMe || playerController.isMyspectateTarget)
                            _actor.AddCell(playerController);
                        break;
                    case BattleObjectType.Virus:
                        PoolEntry<VirusController> virusEntry = _virusPool.Spawn();
                        VirusController virusController = virusEntry.Component;
                        virusController.Init(spawnData);
                        _objects.Add(spawnData.ObjectId, virusController);
                        _virusCells.Add(spawnData.ObjectId, virusController);
                        break;
                    case BattleObjectType.Mass:
                        PoolEntry<MassController> massEntry = _massPool.Spawn();
                        MassController massController = massEntry.Component;
                        massController.Init(spawnData);
                        // SkinId is reused as the mass skin and cast to MassSkin for shot mass.
                        massController.SetSkin(new MassSkinData((MassSkin)spawnData.SkinId, spawnData.Color));
                        _objects.Add(spawnData.ObjectId, massController);
                        break;
                }
            }
        }
    }

    private void RoomJoinEnd(RoomJoinEnd packet)
    {
        _gameManager.GameState.Value = GameState.MenuConnected;
        GameEvents.RoomJoinEnd.Call(_players.Count);
        SendScheduled();
        if (_players.ContainsKey(_myPlayerId) && _players[_myPlayerId].Level > 4)
            RateUs.Check();
    }

    private void MoveObjects(MoveObjects packet)
    {
        foreach (MoveObjects.MovementData move in packet.ObjectsList)
        {
            // Only blobs take movement; ids of any other kind are skipped.
            if (!_playersCells.ContainsKey(move.Id)) continue;
            PlayerController player = _playersCells[move.Id];
            player.SetMovement(move);
        }
    }

    private void ChangeMass(ChangeMass packet)
    {
        foreach (var mass in packet.masses)
        {
            if (!_objects.ContainsKey(mass.Key)) continue;
            ICell cell = _objects[mass.Key];
            // The packet carries absolute mass, converted here to a delta: a cell at 40 given 55
            // gets AddMass(15), and given 30 gets AddMass(-10).
            cell.AddMass(mass.Value - cell.Mass);
        }
    }

    private void RemoveObject(RemoveObject packet)
    {
        foreach (var key in packet.ObjIds)
        {
            // Food removal is tried first; if only FoodManager held the id the work is done, but
            // if _objects also held it the error is logged and the object is removed there too.
            if (FoodManager.Instance.Remove(key))
            {
                if (_objects.ContainsKey(key))
                    Log.Error(Logger, $"FoodManager and _objects contains one object: {key}");
                else
                {
                    continue;
                }
            }

            if (!_objects.ContainsKey(key))
            {
                Log.Warn(Logger, key + " Not found in _objects");
                continue;
            }

            ICell cell = _objects[key];
            // The blob leaves _playersCells before the neighbour loop, so it is never asked to
            // remove itself, and every remaining player cell drops it as a neighbour.
            _objects.Remove(key);
            if (cell is PlayerController)
            {
                PlayerController playerCell = (PlayerController) cell;

                if (playerCell.isMe || playerCell.isMyspectateTarget)
                    _actor.RemoveCell(playerCell);

                _playersCells.Remove(cell.ObjectId);
                foreach (PlayerController otherCell in _playersCells.Values)
                {
                    otherCell.RemoveNeighbour(playerCell);
                }
            }
            else if (cell is VirusController)
            {
                VirusController virusCell = (VirusController) cell;
                _virusCells.Remove(cell.ObjectId);
                foreach (PlayerController playerController in _playersCells.Values)
                {
                    playerController.RemoveNeighbour(virusCell);
                }
            }
            else if (cell is MassController) { }

            // Every removed kind, mass included, is hidden and destroyed after leaving the
            // registries.
            cell.HideAndDestroy();
        }
    }

    private void CoinsGained(CoinsGained packet)
    {
        int id = packet.blobId;
        int coinsGained = packet.coinsGained;
        // With no matching blob or no positive gain the balance is set directly; otherwise
        // CoinsManager plays the gain at the blob's position and the balance is not written here.
        if (!_playersCells.ContainsKey(id) || coinsGained <= 0)
        {
            accInfo.coins = packet.balance;
            return;
        }

        PlayerController pc = _playersCells[id];
        CoinsManager.AddCoins(coinsGained, pc.transform.position);
    }

    private void ShopInfo(ShopInfo packet)
    {
        CShopInfo shopInfo = App.Network.Resolve<CShopInfo>();
        var json = SimpleJSON.JSON.Parse(packet.json);
        // Entries sit two levels deep in the JSON, and nodes without goodTypeId are skipped.
        foreach (var mainNode in json.Children)
        {
            foreach (var node in mainNode.Children)
            {
                if (node["goodTypeId"] == null)
                    continue;

                // The id packs both ids, e.g. type 3 with good 17 gives 3017, which stays distinct
                // only while goodId is below 1000.
                ShopEntry entry = new ShopEntry()
                {
                    goodType = (GoodType) node["goodTypeId"].AsInt,
                    price = node["price"].AsInt,
                    amount = node["amount"].AsInt,
                    time = node["time"].AsInt,
                    percent = node["percent"].AsInt,
                    goodId = node["goodId"].AsInt,
                    id = node["goodTypeId"].AsInt * 1000 + node["goodId"].AsInt
                };
                // Each entry is pushed to the shop service stream one at a time.
                shopInfo.InputStream.OnNext(entry);
            }
        }
    }

    private async void FriendList(FriendList packet)
    {
        FriendsHolder.RefreshWithPacket(packet);
        // Map markers are refreshed only during a battle.
        if (isPlaying)
            MarkerManager.instance.Refresh();
    }

    private async void ShowFriendRequest(FriendRequest packet)
    {
        var window = await App.UI.ResolveWindow<CPlayerRequestPopup>();
        // If the popup is already open the request is answered BUSY, so requests never stack.
        if (window.IsClosed.Value)
        {
            PlayerRequestPopupSettings settings = new PlayerRequestPopupSettings()
            {
                Text = MiriZa.SDK.Localization.TranslationManager.GetTranslation("popup.addfriendrequest"),
                PlayerLevel = packet.level,
                PlayerName = packet.name
            };
            var result = await window.OpenAndResultAsync(settings, ObserveWindowStage.Closing);
            // Any result other than Accept, including a plain close, sends DECLINED.
            if (result == PlayerRequestPopupResult.Accept)
                NetworkManager.Instance.SendPacket(new RequestAnswerFriend(packet.requestId, RequestAnswerFriend.ACCEPTED, -1));
            else
                NetworkManager.Instance.SendPacket(new RequestAnswerFriend(packet.requestId, RequestAnswerFriend.DECLINED, -1));
        }
        else
        {
            NetworkManager.Instance.SendPacket(new RequestAnswerFriend(packet.requestId, RequestAnswerFriend.BUSY, -1));
        }
    }
    
    public void ScheduleOnConnect(INetOutPacket packet)
    {
        // Queued packets go out when RoomJoinEnd calls SendScheduled.
        scheduledPackets.Add(packet);
    }

    public void SendScheduled()
    {
        // An exception stops the remaining sends, and the list is cleared anyway, so unsent
        // packets are dropped.
        try
        {
            foreach (var packet in scheduledPackets)
            {
                NetworkManager.Instance.SendPacket(packet);
            }    
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error in scheduled packets: "+e.Message);
        }
        
        scheduledPackets.Clear();
    }
}
