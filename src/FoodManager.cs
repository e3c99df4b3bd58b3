/*
 * Keeps battle food objects in step with server spawn data. Enqueue buffers SpawnData by object
 * id, and each Update spawns a limited batch from that buffer and ticks food that is still
 * animating. The batch limit grows by one each frame from 10 up to 50 while food is queued, and
 * resets to 10 once the queue is empty. Spawned food is indexed by id and by 30-unit grid sector,
 * and FixedUpdate checks each visible player cell only against food in the sectors its radius
 * covers. Tutorial food lives in a separate list that is checked against tutorial cells while
 * tutorial events keep it enabled, and a Disconnected event returns main-game food to the pool.
 */
using MiriZa.SDK.Pooling;
using System;
using System.Collections.Generic;
using Battle.CellsControllers;
using ExEvent;
using ExEvent.NetworkEvents;
using ExEvent.TutorialEvents;
using NetworkEvents = ExEvent.NetworkEvents;
using TutorialEvents = ExEvent.TutorialEvents;
using MiriZa.SDK.Core;
using static Pooling.ProjectPools;
using UniRx;
using UnityEngine;
using BaseEvent = ExEvent.BaseEvent;
using Debug = UnityEngine.Debug;

public class FoodManager : EventBehaviour
{
	private const string Logger = "FoodManager";
	/// <summary>
	/// Width of a grid sector in world units, used by both GetSectorHash overloads.
	/// </summary>
	private const int		SectorSize						= 30;
	private const int		InitialFoodSpawnPerFrame		= 10;
	private const int		MaximumFoodSpawnPerFrame		= 50;

	private readonly Dictionary<int, Food>							_foodOnScene			= new Dictionary<int, Food>();
	/// <summary>
	/// Used as a set of ids the server has spawned; Remove returns false for ids that are not in
	/// it.
	/// </summary>
	private readonly Dictionary<int, bool>							_foodOnServer			= new Dictionary<int, bool>();
	private readonly Dictionary<int, SpawnObjects.SpawnData>		_foodToSpawn			= new Dictionary<int, SpawnObjects.SpawnData>();

	/// <summary>
	/// Scratch list reused each frame to hold spawned ids until enumeration of _foodToSpawn has
	/// finished.
	/// </summary>
	private readonly List<int>										_foodSpawnedIds			= new List<int>(InitialFoodSpawnPerFrame * 10);
	/// <summary>
	/// Sector hash mapped to food list; lists are emptied but never removed.
	/// </summary>
	private readonly Dictionary<int, List<Food>>					_sectoredFood			= new Dictionary<int, List<Food>>();
	private readonly List<Food>										_tutorialFoodOnScene	= new List<Food>();
	/// <summary>
	/// Food whose Tick has not yet returned true; ProcessTickFood drops each entry once it does.
	/// </summary>
	private readonly List<Food>										_tickableFood			= new List<Food>();


	private int																_lastFoodSpawnCount		= InitialFoodSpawnPerFrame;
	private Pooling.ProjectPools.FoodPool									_foodPool;
	private bool															_effectsEnabled			= true;
	private bool															_enableTutorPhysics;
	private IDisposable														_batterySaving;

	public static FoodManager Instance { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
		Bind();
	}

	private void Bind()
	{
		var settings = App.Common.Resolve<CSettings>();
		// Keeps _effectsEnabled in step with the battery-saving setting; the value is passed to
		// Setup and EatBy, and the subscription is disposed in OnDestroy.
		_batterySaving = settings.BatterySaving
			.Select(BatterySavingHelper.IsFoodEffectsEnabled)
			.Subscribe(effectsEnabled => _effectsEnabled = effectsEnabled);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		_batterySaving?.Dispose();
	}

	private void Start()
	{
		// The pool is fetched in Start, so spawning must not happen before Start has run.
		_foodPool = PoolsManager.Instance.FindPool<FoodPool>();
	}

	private void Update()
	{
		ProcessTickFood();
		ProcessFoodSpawn();
	}

	private void FixedUpdate()
	{
		MainPhysics();
		TutorPhysics();
	}

	//! *******************   PUBLIC INTERFACE    ******************* //

	public void Enqueue(SpawnObjects.SpawnData foodInfo)
	{
		// Dictionary.Add throws if the same id is already queued and not yet spawned.
		_foodToSpawn.Add(foodInfo.ObjectId, foodInfo);
	}

	public void ClearTutorialScene()
	{
		foreach (Food food in _tutorialFoodOnScene)
			food.ReturnToPool();
		// Main-game food keeps animating; it stays on scene.
		_tickableFood.RemoveAll(_tutorialFoodOnScene.Contains);
		_tutorialFoodOnScene.Clear();
	}

	/// <summary>
	/// Tutorial food skips the id maps and sectors, so only TutorPhysics can eat it.
	/// </summary>
	public void SpawnTutorial(int id, Vector2 pos)
	{
		PoolEntry<Food> entry = _foodPool.Spawn();
		var food = entry.Component;
		food.Setup(_effectsEnabled, new SpawnObjects.SpawnData {ObjectId = id, Position = pos});
		_tutorialFoodOnScene.Add(food);
		_tickableFood.Add(food);

	}


	/// <summary>
	/// Remove from scene or mapping to spawn
	/// </summary>
	/// <param name="objId"></param>
	/// <returns> true if object was found in game</returns>
	public bool Remove(int objId)
	{
		// An id still in the queue is dropped without ever spawning. Eaten food leaves
		// _foodOnScene but stays in _foodOnServer, so Remove still returns true for it.
		if (_foodToSpawn.Remove(objId)) return true;
		if (!_foodOnServer.Remove(objId)) return false;
		if (_foodOnScene.ContainsKey(objId))
		{
			Food food = _foodOnScene[objId];
			_foodOnScene.Remove(objId);
			// UnCacheFood finds the list by the food's current position, so it runs before the
			// object goes back to the pool.
			UnCacheFood(food);
			food.ReturnToPool();
		}

		return true;
	}

	private void ProcessTickFood()
	{
		float deltaTime = Time.deltaTime;

		// Iterating backwards keeps RemoveAt from skipping the element after each removed one.
		for (var i = _tickableFood.Count - 1; i >= 0; i--)
		{
			Food food = _tickableFood[i];
			if (food.Tick(deltaTime))
				_tickableFood.RemoveAt(i);
		}
	}

	private void ProcessFoodSpawn()
	{
		// With 25 queued and a limit of 10, frames spawn 10, then 11, then the last 4. The limit
		// climbs to 13, and the next empty frame resets it to 10.
		var spawnCount = Mathf.Min(_foodToSpawn.Count, _lastFoodSpawnCount);

		if (spawnCount <= 0)
		{
			_lastFoodSpawnCount = InitialFoodSpawnPerFrame;
			return;
		}

		using (var e = _foodToSpawn.GetEnumerator())
			while (e.MoveNext())
			{
				SpawnObjects.SpawnData info = e.Current.Value;
				Spawn(info);
				_foodSpawnedIds.Add(info.ObjectId);
				if (_foodSpawnedIds.Count >= spawnCount)
					break;
			}
		// Removal waits until the enumerator is disposed, because changing a Dictionary while
		// enumerating it throws.
		foreach (int key in _foodSpawnedIds)
			_foodToSpawn.Remove(key);
		_foodSpawnedIds.Clear();

		_lastFoodSpawnCount++;
		if (_lastFoodSpawnCount > MaximumFoodSpawnPerFrame)
			_lastFoodSpawnCount = MaximumFoodSpawnPerFrame;
	}

	private void Spawn(SpawnObjects.SpawnData info)
	{
		_foodOnServer[info.ObjectId] = true;
		// An id already on scene reuses its object. It is uncached at its old position before
		// Setup and recached at its position after Setup.
		if (_foodOnScene.ContainsKey(info.ObjectId))
		{
			Food food = _foodOnScene[info.ObjectId];
			UnCacheFood(food);
			food.Setup(_effectsEnabled, info);
			_tickableFood.Add(food);
			CacheFood(food);
		}
		else
		{
			var entry = _foodPool.Spawn();
			var food = entry.Component;
			food.Setup(_effectsEnabled, info);
			_foodOnScene.Add(info.ObjectId, food);
			_tickableFood.Add(food);
			CacheFood(food);
		}
	}

	private void CacheFood(Food food)
	{
		int currentHash = GetSectorHash(food.Position);
		if (!_sectoredFood.ContainsKey(currentHash))
			_sectoredFood.Add(currentHash, new List<Food>());
		_sectoredFood[currentHash].Add(food);
	}

	private void UnCacheFood(Food food)
	{
		int currentHash = GetSectorHash(food.Position);
		if (_sectoredFood.ContainsKey(currentHash))
			_sectoredFood[currentHash].Remove(food);
	}

	/// <summary>
	/// Clears the scene, queue and server maps and empties sector lists, but leaves the tutorial
	/// and tickable lists untouched.
	/// </summary>
	private void ClearAndReturnToPool()
	{
		MiriZa.SDK.Core.Log.Info(Logger, "ClearAndReturnToPool()");
		foreach (Food food in _foodOnScene.Values)
		{
			food.ReturnToPool();
		}
		_foodOnScene.Clear();
		_foodToSpawn.Clear();
		_foodOnServer.Clear();
		foreach (List<Food> sector in _sectoredFood.Values)
			sector.Clear();
	}


	private void MainPhysics()
	{
		IEnumerable<KeyValuePair<int, PlayerController>> artifacts = GameBoard.Instance.GetPlayerCells();

		foreach (KeyValuePair<int, PlayerController> pair in artifacts)
		{
			PlayerController artifact = pair.Value;

			if (!artifact.IsVisible())
				continue;

			Vector2 centerPos = artifact.Position;

			// Sector span of the cell's bounding box; a cell at (95, 40) with radius 10 spans x
			// sectors 2 to 3 and y sector 1, so hashes 2001 and 3001.
			var startSectorX = (int)((centerPos.x - artifact.Radius) / SectorSize);
			var endSectorX = (int)((centerPos.x + artifact.Radius) / SectorSize);
			var startSectorY = (int)((centerPos.y - artifact.Radius) / SectorSize);

			var endSectorY = (int)((centerPos.y + artifact.Radius) / SectorSize);

			// The eat test is a square: with radius 10, food within 13 units on both axes is
			// eaten.
			float artifactEatRange = artifact.Radius + 3.0f;

			for (int x = startSectorX; x <= endSectorX; x++)
				for (var y = startSectorY; y <= endSectorY; y++)
				{
					List<Food> currentFoods = _sectoredFood.GetOrDefault(GetSectorHash(x, y), null);
					if (currentFoods == null)
						continue;

					for (int i = currentFoods.Count - 1; i >= 0; --i)
					{
						Food food = currentFoods[i];
						// Inactive food is purged from the sector list lazily, the first time it
						// is met here.
						if (!food.gameObject.activeInHierarchy)
						{
							currentFoods.Remove(food);
							continue;
						}
						float dx = Math.Abs(centerPos.x - food.Position.x);
						float dy = Math.Abs(centerPos.y - food.Position.y);

						if (dx > artifactEatRange || dy > artifactEatRange)
							continue;

						// Eaten food leaves _foodOnScene and its sector, and joins the tick list
						// if it still needs updates.
						food.EatBy(_effectsEnabled, centerPos);
						_foodOnScene.Remove(food.FoodId);
						if (food.IsTickable())
							_tickableFood.Add(food);
						currentFoods.Remove(food);
						// At most one food is eaten per sector, per cell, per FixedUpdate.
						break;
					}
				}
		}
	}

	private void TutorPhysics()
	{
		if (!_enableTutorPhysics)
			return;

		GameBoardTutorial gbt = GameBoardTutorial.Instance;
		if (gbt == null || !gbt.gameObject.activeInHierarchy)
			return;


		IEnumerable<KeyValuePair<int, ICell>> artifacts = gbt.GetCells();

		using (var e = artifacts.GetEnumerator())
			while (e.MoveNext())
			{
				var pair = e.Current;
				var artifact = pair.Value;
				float artifactEatRange = artifact.Radius + 3.0f;
				Vector2 centerPos = artifact.Position;
				for (int i = _tutorialFoodOnScene.Count - 1; i >= 0; --i)
				{
					Food food = _tutorialFoodOnScene[i];
					if (!food.gameObject.activeInHierarchy)
					{
						_tutorialFoodOnScene.Remove(food);
						continue;
					}

					float dx = Math.Abs(centerPos.x - food.Position.x);
					float dy = Math.Abs(centerPos.y - food.Position.y);

					if (dx > artifactEatRange || dy > artifactEatRange)
						continue;

					// Tutorial eating always passes true for effects, whatever the battery
					// setting, and then notifies ObjectEater.
					food.EatBy(true, centerPos);
					_tutorialFoodOnScene.Remove(food);
					_tickableFood.Add(food);
					ObjectEater.Instance.DoEatObject(artifact, food);
					break;
				}
			}
	}

	private static int GetSectorHash(Vector2 position)
	{
		// Key is x sector times 1000 plus y sector, so (95, 40) gives 3001; keys stay distinct
		// only for y sectors from 0 to 999, and this overload must agree with the integer one used
		// in MainPhysics.
		return (int) (position.x / SectorSize) * 1000 + (int) (position.y / SectorSize);
	}

	private static int GetSectorHash(int x, int y)
	{
		return x*1000 + y;
	}

	[ExEventHandler(typeof(NetworkEvents.Disconnected))]
	void OnDisconnect(NetworkEvents.Disconnected e)
	{
		ClearAndReturnToPool();
	}

	[ExEventHandler(typeof(TutorialEvents.TutorialStarted))]
	void OnTutorStarted(TutorialEvents.TutorialStarted e)
	{
		_enableTutorPhysics = true;
	}

	[ExEventHandler(typeof(TutorialEvents.TutorialSkipped))]
	[ExEventHandler(typeof(TutorialEvents.TutorialFinished))]
	void OnTutorFinished(BaseEvent e)
	{
		_enableTutorPhysics = false;
	}
}
