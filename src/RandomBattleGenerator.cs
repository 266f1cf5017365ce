/*
 * Builds a random battle scene from a seed: it picks a difficulty from the run's floor, derives
 * map size, enemy density, enemy set and tileset from it, and asks RandomMapGenerator for a grid
 * of integer tile codes until one passes its check. The grid is then turned into sprite
 * GameObjects under the named containers, with player stubs and enemies placed on specific codes.
 * Finally, a BoxCollider and the level camera are fitted around every sprite. The one
 * System.Random instance is threaded through all steps, so the same seed yields the same battle
 * only while the order of rng calls stays unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RandomBattleGenerator : MonoBehaviour {
	public Sprite[] tiles;
	public Sprite[] tiles2;
	public Sprite[] tiles3;

	public Unit basicUnitStub;

	public EnemySet[] enemySets;

	public TextAsset[] roomSets;

	void Awake () {
		RandomMapGenerator generator = new RandomMapGenerator ();
		// Outside a running Game the seed is drawn from Unity's global generator; it is logged so
		// that a layout can be reproduced.
		int seed = (Game.instance != null) ? Game.instance.randomSeed : UnityEngine.Random.Range (0, 10000);
		System.Random rng = new System.Random (seed);
		Debug.Log ("Random seed: " + seed);

		// generate a new room until a suitable room was found (null if not compatible with enemy placement)
		int difficulty = this.Difficulty ();
		int width = MapSizeBasedOnDifficulty(difficulty);
		int height = MapSizeBasedOnDifficulty(difficulty);
		int enemyDensity = EnemyDensityBasedOnDifficulty(difficulty);
		EnemySet enemySet = EnemySetBasedOnDifficulty (difficulty, rng);
		// The room set is chosen with the same rng, before any map generation, so it also depends
		// only on the seed.
		TextAsset random_roomSet = roomSets [rng.Next (roomSets.Length)];
		Debug.Log ("Room set: " + random_roomSet.name);

		int [,] map = null;
		// GenerateDungeon returns null when its grid holds no cell of code 5. The shared rng keeps
		// advancing, so each retry produces a different layout.
		while (map == null) {
			map = generator.GenerateDungeon (width, height, rng, random_roomSet.text);
		}
		GenerateMapEnvironment (map, generator, rng, enemyDensity, enemySet, Tileset(rng));

		FitCollider ();
	}

	/// <summary>
	/// Floor 0 picks one of the three tilesets at random. Floors 1 to 3 (and any negative floor)
	/// use tiles, 4 to 6 use tiles2, and 7 and above use tiles3.
	/// </summary>
	Sprite[] Tileset(System.Random rng) {
		int floor = (Game.instance != null ? Game.instance.rogueFloor : 0);
		if (floor == 0) {
			int selection = rng.Next(3);
			if (selection == 0) {
				return tiles;
			}
			else if (selection == 1) {
				return tiles2;
			}
			else {
				return tiles3;
			}
		}
		else if (floor <= 3) {
			return tiles;
		}
		else if (floor <= 6) {
			return tiles2;
		}
		return tiles3;
	}

	/// <summary>
	/// Maps the floor to a difficulty from 1 to 6: floor 1 gives 1, 2-3 give 2, 4-5 give 3, 6-7
	/// give 4, 8-9 give 5, and 10 or more give 6. Floor 0 uses the skirmish setting, or 2 without a
	/// Game.
	/// </summary>
	int Difficulty() {
		int floor = (Game.instance != null ? Game.instance.rogueFloor : 0);

		int diff = 1;

		if (floor == 0) {
			diff = (Game.instance != null ? Game.instance.skirmishDifficulty : 2);
		}
		else if (floor == 1) {
			diff = 1;
		}
		else if (floor <= 3) {
			diff = 2;
		}
		else if (floor <= 5) {
			diff = 3;
		}
		else if (floor <= 7) {
			diff = 4;
		}
		else if (floor <= 9) {
			diff = 5;
		}
		else {
			diff = 6;
		}

		return diff;

	}
	
	/// <summary>
	/// Width and height both come from here, so the map is always square. Any value other than 1 to
	/// 5 falls through to 22.
	/// </summary>
	int MapSizeBasedOnDifficulty(int difficulty) {
		if (difficulty == 1) {
			return 12;
		}
		else if (difficulty == 2) {
			return 14;
		}
		else if (difficulty == 3) {
			return 16;
		}
		else if (difficulty == 4) {
			return 18;
		}
		else 
		if (difficulty == 5) {
			return 20;
		}
		return 22;
	}
	
	/// <summary>
	/// The result is a percentage compared against rng.Next(0, 100). For example, difficulty 3
	/// gives 75, so roughly three in four candidate cells pass.
	/// </summary>
	int EnemyDensityBasedOnDifficulty(int difficulty) {
		if (difficulty == 1) {
			return 60;
		}
		else if (difficulty == 2) {
			return 65;
		}
		else if (difficulty == 3) {
			return 75;
		}
		else if (difficulty == 4) {
			return 80;
		}
		else 
				if (difficulty == 5) {
			return 85;
		}
		return 90;
	}
	
	/// <summary>
	/// rng.Next(a, b) excludes b, so difficulty 3 draws index 2, 3 or 4, and difficulty 6 draws 6
	/// or 7. The enemySets array therefore needs at least eight entries for the highest difficulty.
	/// </summary>
	EnemySet EnemySetBasedOnDifficulty(int difficulty, System.Random rng) {
		if (difficulty == 1) {
			return enemySets[0];
		}
		else if (difficulty == 2) {
			return enemySets[rng.Next(0,2)];
		}
		else if (difficulty == 3) {
			return enemySets[rng.Next(2,5)];
		}
		else if (difficulty == 4) {
			return enemySets[rng.Next(4,6)];
		}
		else if (difficulty == 5) {
			return enemySets[rng.Next(5,7)];
		}
		else if (difficulty == 6) {
			return enemySets[rng.Next(6,8)];
		}
		return enemySets[rng.Next (enemySets.Length)];
	}
	
	/// <summary>
	/// Containers are looked up by name, so the scene must contain Ground, Walls, Units, Obstacles
	/// and Decorations objects. The first dimension of the grid is treated as rows here and is
	/// passed as the x coordinate to CreateTile.
	/// </summary>
	void GenerateMapEnvironment(int [,] dungeon, RandomMapGenerator generator, System.Random rng, int enemyDensity, EnemySet enemySet, Sprite[] tileset) {
		GameObject groundContainer = GameObject.Find ("Ground");
		Transform ground = groundContainer.transform;
		GameObject wallsContainer = GameObject.Find("Walls");
		Transform walls = wallsContainer.transform;
		GameObject unitsContainer = GameObject.Find("Units");
		Transform units = unitsContainer.transform;
		GameObject obstaclesContainer = GameObject.Find("Obstacles");
		Transform obstacles = obstaclesContainer.transform;
		GameObject decorationsContainer = GameObject.Find("Decorations");
		Transform decorations = decorationsContainer.transform;


		int height = dungeon.GetLength(0);
		int width = dungeon.GetLength(1);

		List<Vector3> validEnemyPositions = new List<Vector3> ();
		List<Vector3> validUnitPositions = new List<Vector3> ();
	
		// Draw Tiles
		for (int h = height - 1; h >= 0; --h) {
			for (int w = width - 1; w >= 0; --w) {
				int tileType = dungeon[h, w];
				if(tileType == RandomMapGenerator.TILETYPE_FLOOR) {
					// Vary floor a little :)
					int tile = 0;
					// Floor sprite variants: draws 0-1 give sprite 39, 2-3 give 38, 4-5 give 37,
					// and the rest give sprite 0. That is about 2% each.
					int rand = rng.Next(0, 100);
					if(rand < 2) {
						tile = 39;
					}
					else if(rand < 4) {
						tile = 38;
					}
					else if(rand < 6) {
						tile = 37;
					}
					CreateTile(h, w, tile, ground, tileset);

					int decoRand = rng.Next (0, 100);
					// In about 4% of floor cells, decoRand (0 to 3) selects a decoration sprite
					// from 40 to 43, drawn at sorting order 1.
					if(decoRand < 4) {
						CreateTile(h, w, 40 + decoRand, decorations, tileset, 1);
					}
				}
				else if(tileType > RandomMapGenerator.TILETYPE_LASTSTUB && tileType < RandomMapGenerator.TILETYPE_DECORATION_START) {
					// Wall shape codes 10 to 31 map to sprites 2 to 23. For example, code 22 gives
					// 22 - 9 + 1 = 14.
					CreateTile(h, w, tileType - RandomMapGenerator.TILETYPE_LASTSTUB + 1, walls, tileset);
				}
				else if(tileType >= RandomMapGenerator.TILETYPE_FIRSTSTUB && tileType <= RandomMapGenerator.TILETYPE_LASTSTUB) {
					CreateTile(h, w, 0, ground, tileset);
				}

				// Handle units/obstacles
				if(tileType == RandomMapGenerator.TILETYPE_FIRSTSTUB) {
					validUnitPositions.Add(new Vector3(h * TileHelper.tileSize, w * TileHelper.tileSize, 0));
				}
				else if(tileType == 5) {
					// The first cell with code 5 is always kept, so at least one enemy position
					// exists whenever the grid passed Verify. Later cells are kept with the
					// density chance.
					if(validEnemyPositions.Count == 0 || rng.Next(0, 100) < enemyDensity) {
						validEnemyPositions.Add(new Vector3(h * TileHelper.tileSize, w * TileHelper.tileSize, 0));
					}
				}
				// Decoration codes from DecorationPass are drawn only when the tileset has enough
				// sprites. The length checks short-circuit before the rng calls, so a short
				// tileset also consumes fewer random numbers.
				if(tileType == RandomMapGenerator.TILETYPE_DECORATION_START && tileset.Length > 24) {
					CreateTile (h, w, rng.Next (24, 26), walls, tileset);
				}
				if(tileType == 33 && tileset.Length > 26) {
					CreateTile (h, w, rng.Next (26, 29), walls, tileset);
				}
				if(tileType == 34 && tileset.Length > 29 && rng.Next (0, 100) < 25) {
					CreateTile (h, w, 29, walls, tileset);
				}
				else if(tileType == 34) {
					CreateTile (h, w, 6, walls, tileset);
				}
				if(tileType == 35) {
					CreateTile (h, w, 0, ground, tileset);
					CreateTile (h, w, 30, obstacles, tileset, 1);
				}
				if(tileType == 36) {
					CreateTile (h, w, 0, ground, tileset);
					CreateTile (h, w, 31, obstacles, tileset, 1);
				}
				if(tileType == 37) {
					CreateTile (h, w, 0, ground, tileset);
					CreateTile (h, w, 32, obstacles, tileset, 1);
				}
				if(tileType == 38) {
					CreateTile (h, w, 33, walls, tileset);
				}
				if(tileType == 6) {
					CreateTile (h, w, 0, ground, tileset);
					CreateTile (h, w, 34, obstacles, tileset, 1);
				}
			}
		}

		CreateUnitStubs (validUnitPositions, units);
		// validUnitPositions must hold at least one cell of code 4; its first entry is the
		// reference point enemies turn to face.
		CreateEnemies (validEnemyPositions, enemySet, rng, enemyDensity, units, validUnitPositions [0]);
	}

	/// <summary>
	/// Grid indices are scaled by TileHelper.tileSize into world space. A depth of 0 leaves the
	/// renderer's default sorting order.
	/// </summary>
	void CreateTile(int x, int y, int tile, Transform container, Sprite[] tileset, int depth = 0) {
		GameObject tileObject = new GameObject ();
		SpriteRenderer spriteRenderer = tileObject.AddComponent<SpriteRenderer> ();
		spriteRenderer.sprite = tileset [tile];
		if (depth != 0) {
			spriteRenderer.sortingOrder = depth;
		}
		Transform tf = tileObject.transform;
		tf.parent = container;
		tf.position = new Vector3(x * TileHelper.tileSize, y * TileHelper.tileSize, 0);
	}
	
	void CreateUnitStubs(List<Vector3> validUnitPositions, Transform unitContainer) {
		for (int i = 0; i < validUnitPositions.Count; ++i) {
			GameObject basicUnit = (GameObject)Instantiate (basicUnitStub.gameObject);
			basicUnit.transform.parent = unitContainer;
			basicUnit.transform.position = validUnitPositions [i];
		}
	}
	
	/// <summary>
	/// One enemy is always created at a random candidate position, which is removed so it cannot be
	/// reused. With a 25% chance, the set's first unique enemy takes another removed position.
	/// </summary>
	void CreateEnemies(List<Vector3> validEnemyPositions, EnemySet enemySet, System.Random rng, int enemyDensity, Transform unitContainer, Vector3 anyUnitPosition) {

		int sel = rng.Next (validEnemyPositions.Count);
		Vector3 pos = validEnemyPositions [sel];
		validEnemyPositions.RemoveAt (sel);

		Unit randomEnemy = RandomEnemy (enemySet, rng);
		CreateEnemy (pos, randomEnemy, unitContainer, anyUnitPosition);

		if (rng.Next (0, 100) < 25 && validEnemyPositions.Count > 0) {
			sel = rng.Next (validEnemyPositions.Count);
			pos = validEnemyPositions [sel];
			validEnemyPositions.RemoveAt (sel);
			
			Unit uniqueEnemy = enemySet.uniqueEnemies[0];
			CreateEnemy (pos, uniqueEnemy, unitContainer, anyUnitPosition);
		}

		// create a high density of enemies!
		for (int i = 0; i < validEnemyPositions.Count; ++i) {
			if(rng.Next (0, 100) < enemyDensity) {
				Unit enemy = RandomEnemy(enemySet, rng);
				CreateEnemy(validEnemyPositions[i], enemy, unitContainer, anyUnitPosition);
			}
		}

	}
	
	/// <summary>
	/// The x scale is set to exactly -1 or 1, replacing any x scale on the prefab. An enemy lying
	/// at a smaller x than the reference unit is mirrored to face it.
	/// </summary>
	void CreateEnemy(Vector3 position, Unit randomEnemy, Transform unitContainer, Vector3 anyUnitPosition) {
		GameObject enemy = (GameObject)Instantiate (randomEnemy.gameObject);
		enemy.name = randomEnemy.name;
		enemy.transform.parent = unitContainer;
		enemy.transform.position = position;

		Vector3 scale = enemy.transform.localScale;
		if (anyUnitPosition.x > position.x) {
			scale.x = -1;
		}
		else {
			scale.x = 1;
		}
		enemy.transform.localScale = scale;
	}
	
	/// <summary>
	/// Draws 0-49 give a common enemy (50%), 50-84 an uncommon one (35%), and 85-99 a rare one
	/// (15%). The chosen array must not be empty.
	/// </summary>
	public Unit RandomEnemy(EnemySet set, System.Random rng) { 
		int rng_val = rng.Next(100);
		if(rng_val < 50) {
			Unit adapted = set.commonEnemies[rng.Next(set.commonEnemies.Length)];
			return adapted; 
		}
		else if(rng_val < 85) {
			Unit adapted = set.uncommonEnemies[rng.Next(set.uncommonEnemies.Length)];
			return adapted; 
		}
		
		Unit adapted_rare = set.rareEnemies[rng.Next(set.rareEnemies.Length)];
		return adapted_rare;
	}

	/// <summary>
	/// Walks the hierarchy depth first. An ignored transform is skipped together with all of its
	/// children.
	/// </summary>
	public void CollectSpriteRenderers(Transform parent, List<SpriteRenderer> renderers, List<Transform> ignoreList) {
		if (ignoreList != null && ignoreList.Contains (parent)) {
			return;
		}

		// gather all sprite renderers
		SpriteRenderer renderer = parent.GetComponent<SpriteRenderer>();
		if (renderer != null) {
			renderers.Add (renderer);
		}
		for (int i = 0; i < parent.childCount; ++i) {
			CollectSpriteRenderers(parent.GetChild(i), renderers, ignoreList);
		}
	}

	/// <summary>
	/// A new BoxCollider is added on every call. The scene needs objects named Starfield and
	/// LevelCamera, because their lookups are dereferenced directly.
	/// </summary>
	public void FitCollider() {
		BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
		if (boxCollider == null) {
			return;
		}

		Vector3 combinedMin = Vector3.zero;
		Vector3 combinedMax = Vector3.zero;

		List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();
		List<Transform> ignoreList = new List<Transform>();
		ignoreList.Add (GameObject.Find ("Starfield").transform);
		CollectSpriteRenderers (transform, spriteRenderers, ignoreList);
		for (int i = 0; i < spriteRenderers.Count; ++i) {
			SpriteRenderer renderer = spriteRenderers[i];
		
			Bounds bounds = renderer.bounds;

			// The first renderer seeds the box, and the rest widen it. Only x and y are merged, so
			// z keeps the first renderer's bounds. With no renderers, the box stays at the origin
			// with the size of the buffer alone.
			if (i == 0) {
				combinedMin = bounds.min;
				combinedMax = bounds.max;
			}
			else {
				combinedMin.x = Mathf.Min(combinedMin.x, bounds.min.x);
				combinedMin.y = Mathf.Min(combinedMin.y, bounds.min.y);
				
				combinedMax.x = Mathf.Max(combinedMax.x, bounds.max.x);
				combinedMax.y = Mathf.Max(combinedMax.y, bounds.max.y);
			}
		}

		// The buffer pads the box by 10 tiles in width and 5 in height.
		Vector3 buffer = new Vector3 (TileHelper.tileSize * 10, TileHelper.tileSize * 5, 0);
		Vector3 center = (combinedMax + combinedMin) / 2.0f;
		Vector3 size = combinedMax - combinedMin + buffer;
		boxCollider.center = center;
		boxCollider.size = size;

		Camera cam = GameObject.Find ("LevelCamera").GetComponent<Camera>();
		// Example with a tile size of 1 and sprites spanning 20 units vertically: size.y = 25, so
		// orthographicSize = (25 - 6 + 10) / 2 = 14.5.
		cam.orthographicSize = ((size.y - TileHelper.tileSize * 6) + 10) / 2.0f;
		cam.transform.position = new Vector3 (center.x, center.y, -10);
	}

		public struct IntVector2 {
			public int X, Y;
			
			public IntVector2(int x, int y) {
				X = x;
				Y = y;
			}
		};

		/// <summary>
		/// A room template read from a room set. Map is indexed [x, y] in room-local cells, Exits
		/// holds the local positions of its code-2 cells, and Probability is its relative weight in
		/// random selection.
		/// </summary>
		public class Room {
			protected string mName;
			protected int mWidth;
			protected int mHeight;
			protected int[,] mMap;
			protected List<IntVector2> mExits = new List<IntVector2>();
			protected float mProbability;
			
			public Room(string name, int width, int height, float prob) {
				mName = name;
				mWidth = width;
				mHeight = height;
				mMap = new int[mWidth, mHeight];
				mProbability = prob;
			}
			
			public string Name {
				get { return mName; }
			}
			
			public int Width {
				get { return mWidth; }
			}
			
			public int Height {
				get { return mHeight; }
			}
			
			public int[,] Map {
				get { return mMap; }
				set { mMap = value; }
			}
			
			public float Probability {
				get { return mProbability; }
			}
			
			// list of IntVector2s that represent exits
			public List<IntVector2> Exits {
				get { return mExits; }
				set { mExits = value; }
			}
		};

		/// <summary>
		/// Keeps the running sum of room weights, so that GetRandomRoom can scale one uniform draw
		/// over all rooms.
		/// </summary>
		public class RoomSet {
			protected List<Room> mRooms = new List<Room>();
			
			protected float mTotalProbability;

			public RoomSet() {
				
			}
			
			public void AddRoom(Room room) {
				mRooms.Add(room);
				mTotalProbability += room.Probability;
			}
			
			public void RemoveRoom(Room room) {
				mTotalProbability -= room.Probability;
				mRooms.Remove(room);
			}
			
			public Room FirstRoom() {
				return mRooms[0];
			}
			
			/// <summary>
			/// Returns the first room with a matching name, or null when none matches.
			/// </summary>
			public Room GetRoom(string name) {
				for (int i = 0; i < mRooms.Count; ++i) {
					if (mRooms[i].Name == name) {
						return mRooms[i];
					}
				}
				return null;
			}
			
			/// <summary>
			/// Weighted pick. With weights 1 and 3, the total is 4 and the draw falls in [0, 4);
			/// values up to 1 pick the first room (25%) and the rest pick the second. The final
			/// return covers a draw that float rounding leaves past the summed weights.
			/// </summary>
			public Room GetRandomRoom(System.Random rng) {
				float randomValue = (float)rng.NextDouble() * mTotalProbability;
				float endChanceSummation = 0;
				foreach (Room room in mRooms) {
					endChanceSummation += room.Probability;
					if (randomValue <= endChanceSummation) {
						return room;
					}
				}
				
				return mRooms[mRooms.Count - 1];
			}
		};

	/// <summary>
	/// Generates dungeons as integer grids indexed [x, y]. Codes 0 to 3 are raw room cells, 4 to 9
	/// are floor-like stubs, 10 to 31 are classified wall shapes, and 32 upward are decoration
	/// codes set by DecorationPass.
	/// </summary>
	public class RandomMapGenerator {
		public const int TILETYPE_EMPTY = 0;
		public const int TILETYPE_WALL = 1;
		public const int TILETYPE_EXIT = 2;
		public const int TILETYPE_FLOOR = 3;
		public const int TILETYPE_FIRSTSTUB = 4;
		public const int TILETYPE_LASTSTUB = 9;
		public const int TILETYPE_UR_INT = 10;
		public const int TILETYPE_UL_INT = 11;
		public const int TILETYPE_DR_INT = 12;
		public const int TILETYPE_DL_INT = 13;
		public const int TILETYPE_FF = 14;
		public const int TILETYPE_TF = 15;
		public const int TILETYPE_UR_EXT = 16;
		public const int TILETYPE_UL_EXT = 17;
		public const int TILETYPE_DR_EXT = 18;
		public const int TILETYPE_DL_EXT = 19;
		public const int TILETYPE_S = 20;
		public const int TILETYPE_L = 21;
		public const int TILETYPE_R = 22;
		public const int TILETYPE_LH = 23;
		public const int TILETYPE_RH = 24;
		public const int TILETYPE_DH = 25;
		public const int TILETYPE_UH = 26;
		public const int TILETYPE_C = 27;
		public const int TILETYPE_LE = 28;
		public const int TILETYPE_RE = 29;
		public const int TILETYPE_UE = 30;
		public const int TILETYPE_DE = 31;
		public const int TILETYPE_DECORATION_START = 32;
		

		public RandomMapGenerator() {
		
		}

		/// <summary>
		/// A fresh grid is all 0 (TILETYPE_EMPTY). Rooms are stamped onto it exit-to-exit, and then
		/// Verify, PostPass and DecorationPass run in that order.
		/// </summary>
		public int [,] GenerateDungeon(int width, int height, System.Random rng, string roomSetStr) {
			int[,] map = new int [width, height];
					
			RandomBattleGenerator.RoomSet roomSet = ReadRoomSet(roomSetStr);
			
			// create a list of openExits and start room
			List<RandomBattleGenerator.IntVector2> openExits = new List<RandomBattleGenerator.IntVector2>();
			RandomBattleGenerator.IntVector2 mapCenter = new RandomBattleGenerator.IntVector2(width/2, height/2);
			
			// place starting room
			bool chosenRoom = false;		
			// The room named "Start" must exist. One of its exits is aligned to the map centre,
			// and a new random exit is tried until the room fits inside the grid.
			while(!chosenRoom) {
				RandomBattleGenerator.Room toPlace = roomSet.GetRoom("Start");
				RandomBattleGenerator.IntVector2 toPlaceExit = toPlace.Exits[rng.Next(toPlace.Exits.Count)];
				
				if(TestRoom(map, mapCenter, toPlace, toPlaceExit, width, height, true)) {
					chosenRoom = true;
					PlaceRoom(map, mapCenter, toPlace, toPlaceExit, openExits); 
				}
			}
			
			// continue to pick a random open exit to branch the level off of ...
			for(int maxRooms = 50, maxAttempts = 5000; maxRooms > 0 && maxAttempts > 0; --maxAttempts) {
				// randomly pick one openExit
				int randomExitIndex = rng.Next(openExits.Count);  //random number between 0 - exits length		
				RandomBattleGenerator.IntVector2 openExit = openExits[randomExitIndex];
				
				// randomly pick a room and random exit
				RandomBattleGenerator.Room toPlace = roomSet.GetRandomRoom(rng);
				int randomExit = rng.Next(toPlace.Exits.Count);
				RandomBattleGenerator.IntVector2 toPlaceExit = toPlace.Exits[randomExit];
				
				// if room can be placed here, place it and add all open exits to list
				if(TestRoom(map, openExit, toPlace, toPlaceExit, width, height)) {
					PlaceRoom(map, openExit, toPlace, toPlaceExit, openExits);
					maxRooms--; 			
				}				
			}

			if (Verify (map, width, height)) {
				PostPass (map, width, height);
				DecorationPass(map, width, height, rng);
			} else {
				return null;
			}

			return map;
		}

		/// <summary>
		/// Reports whether any cell holds code 5, which GenerateMapEnvironment turns into enemy
		/// candidate positions.
		/// </summary>
		private bool Verify(int [,] map, int width, int height) {
			for (int h = 0; h < width; ++h) {
				for(int w = 0; w < height; ++w) {
					if (map [h,w] == 5) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Moves each code-6 cell to a random neighbouring floor cell, diagonals included. Because
		/// the scan runs forward, a cell moved ahead of the scan can be moved again.
		/// </summary>
		public void EnemyShiftPass(int [,] map, int width, int height, System.Random rng) {
			for(int h = 0; h < width; ++h) {
				for(int w = 0; w < height; ++w) {
					if(map[h, w] == 6) {
						int xch = rng.Next(-1, 2);
						int ych = rng.Next(-1, 2);
						if(h + xch >= 0 && h + xch < width && w + ych >= 0 && w + ych < height && map[h+xch, w+ych] == RandomMapGenerator.TILETYPE_FLOOR) {
							map[h,w] = RandomMapGenerator.TILETYPE_FLOOR;
							map[h+xch, w+ych] = 6;
						}
					}			
				}
			}
		}
		
		public bool IsFloor(int tile) {
			return (tile == RandomMapGenerator.TILETYPE_FLOOR || (tile >= RandomMapGenerator.TILETYPE_FIRSTSTUB && tile <= RandomMapGenerator.TILETYPE_LASTSTUB));
		}
		
		/// <summary>
		/// Turns floor (3) into wall (1) and lowers every code of 10 or more by 12; for example, 22
		/// becomes 10.
		/// </summary>
		protected void RearrangeTiles(int [,] map, int width, int height) {
			for(int h = 0; h < width; ++h) {
				for(int w = 0; w < height; ++w) {
					if(map[h, w] == 3) {
						map[h, w] = 1;
					}
					else if(map[h,w] >= RandomMapGenerator.TILETYPE_UR_INT) {
						map[h, w] -= RandomMapGenerator.TILETYPE_DR_INT;
					}
				}
			}
		}
		
		/// <summary>
		/// The first pass counts orthogonal floor-like neighbours of each exit. An exit with at
		/// most one, such as an unused door touching only its own room, becomes wall. It must
		/// finish before the second pass turns exits into floor, or those new floors would change
		/// the counts.
		/// </summary>
		protected void PostPass(int [,] map, int width, int height) {
			for(int h = 0; h < width; ++h) {
				for(int w = 0; w < height; ++w) {
					if(map[h,w] == RandomMapGenerator.TILETYPE_EXIT) {
						int floors = 0;
						if(h - 1 >= 0 && IsFloor(map[h-1, w])) {
							floors++;
						}
						if(h + 1 < width && IsFloor(map[h+1, w])) {
							floors++;
						}
						if(w - 1 >= 0 && IsFloor(map[h, w-1])) {
							floors++;
						}
						if(w + 1 < height && IsFloor(map[h, w+1])) {
							floors++;
						}
						
						if(floors <= 1) {
							map[h, w] = RandomMapGenerator.TILETYPE_WALL;
						}
					}
				}
			}
			
			for(int h = 0; h < width; ++h) {
				for(int w = 0; w < height; ++w) {
					if(map[h,w] == RandomMapGenerator.TILETYPE_EXIT) {
						map[h, w] = RandomMapGenerator.TILETYPE_FLOOR;
					}
					// Classifying in place during the scan is possible because IsWall also accepts
					// codes 10 to 31, so neighbours that were already reclassified still count as
					// walls.
					if(IsWall(map[h,w])) {
						int wallType = ClassifyWall(map, h, w, width, height);
						map[h, w] = wallType;
					}
				}
			}
		}

		protected void DecorationPass(int [,] map, int width, int height, System.Random rng) {
			// Drawn once per map, so every isolated wall and every RE-LE pair gets the same code,
			// from 34 to 37.
			int randomTile = rng.Next (0,4);

			for (int h = 0; h < height; ++h) {
				for (int w = 0; w < width;) {
					// first count the length of a run of horizontal walls
					if(map[w, h] == RandomMapGenerator.TILETYPE_FF) {
						int count = CountStrip(map, w, h, width, height, RandomMapGenerator.TILETYPE_FF);
						if(count == 1) {
							// just one, stay put
						}
						else if(count % 2 == 1) {
							int selType = rng.Next (0, 100) < 50 ? RandomMapGenerator.TILETYPE_DECORATION_START : 34;
							int step = selType == 34 ? 1 : 2;
							// Put them in a strip
							FillStrip(map, w, h, count, step, selType);
						}
						else if(count % 2 == 0 && count < 3) {
							if(rng.Next(0, 100) < RandomMapGenerator.TILETYPE_DH) {
								FillStrip(map, w, h, count, 1, 33);
							}
						}
						else if(count % 2 == 0) {
							FillStrip(map, w, h, count, 1, 34);
						}
						
						// The whole run is skipped, so its cells are not examined again.
						w += count;
					}
					else if(map[w, h] == RandomMapGenerator.TILETYPE_S) {
						int which = rng.Next (0, 100);
						map[w, h] = 34 + randomTile;
						++w;
					}
					else if(map[w, h] == RandomMapGenerator.TILETYPE_RE) {
						if(w + 1 < width && map[w + 1, h] == RandomMapGenerator.TILETYPE_LE) {
							map[w,h] = 34 + randomTile;
							map[w + 1, h] = 34 + randomTile;
						}
						// The pair is skipped in one step whether or not it matched.
						w += 2;
					}
					else if(map[w, h] == RandomMapGenerator.TILETYPE_L || map[w, h] == RandomMapGenerator.TILETYPE_R) {
						// TILETYPE_DH equals 25 and serves here as a 25% threshold, so vertical
						// wall pieces become 38 about one time in four.
						if(rng.Next (0, 100) < RandomMapGenerator.TILETYPE_DH) {
							map[w,h] = 38;
						}
						++w;
					}
					else {
						w++;
					}
				}
			}
		}

		/// <summary>
		/// Counts equal codes from x rightwards, stopping at the grid edge.
		/// </summary>
		protected int CountStrip(int [,] map, int x, int y, int width, int height, int tileType) {
			int count = 0;
			while (x < width && map[x, y] == tileType) {
				++count;
				++x;
			}
			return count;
		}

		protected void FillStrip(int [,] map, int x, int y, int count, int sep, int tileType) {
			for (int i = x; i < x + count; i += sep) {
				map[i, y] = tileType;
			}
		}
		
		/// <summary>
		/// Maps each room cell onto the grid so that roomExit lands on mapExit, and rejects the
		/// room if any cell falls outside. Exits count as walls on both sides, and room cells of
		/// code 3 and above count as empty. Room floor must therefore cover empty grid cells, while
		/// room walls may overlap existing walls or exits, which lets rooms share walls.
		/// </summary>
		protected bool TestRoom(int [,] map, RandomBattleGenerator.IntVector2 mapExit, RandomBattleGenerator.Room room, RandomBattleGenerator.IntVector2 roomExit,
		                      int width, int height, bool canBeStart=false) {
			if(room.Name == "Start" && !canBeStart) {
				return false;	
			}
			
			for(int rw = 0; rw < room.Width; rw++) {
				for(int rh = 0; rh < room.Height; rh++) {		
					// Example: mapExit (7, 7) and roomExit (2, 0) put room column 0 at grid x 5
					// and room column 2 at x 7.
					int w = mapExit.X - (roomExit.X - rw);
					int h = mapExit.Y - (roomExit.Y - rh);
					if(w < 0 || h < 0 || w >= width || h >= height) {
						return false;
					}
					int maptile = map[w, h];
					int roomtile = room.Map[rw, rh]; 
					if(maptile == RandomMapGenerator.TILETYPE_EXIT) {
						maptile = RandomMapGenerator.TILETYPE_WALL;
					}
					if(roomtile == RandomMapGenerator.TILETYPE_EXIT) {
						roomtile = RandomMapGenerator.TILETYPE_WALL;	
					}
					if(roomtile >= RandomMapGenerator.TILETYPE_FLOOR) {
						roomtile = RandomMapGenerator.TILETYPE_EMPTY;
					}
					
					// test that map == room tile
					// a room wall over an empty map tile is also allowed
					if(maptile != roomtile && !(roomtile == RandomMapGenerator.TILETYPE_WALL && maptile == RandomMapGenerator.TILETYPE_EMPTY)) {
						return false;
					}
				}
			}
			
			return true;
		}
		
		protected void PlaceRoom(int [,] map, RandomBattleGenerator.IntVector2 mapExit, RandomBattleGenerator.Room room, RandomBattleGenerator.IntVector2 roomExit,
		                       List<RandomBattleGenerator.IntVector2> exits) {
			for(int rw = 0; rw < room.Width; rw++) {
				for(int rh = 0; rh < room.Height; rh++) {		
					int w = mapExit.X - (roomExit.X - rw);
					int h = mapExit.Y - (roomExit.Y - rh);
					// Overwrites shared walls as well. Every room exit except the joining one
					// becomes a new open exit.
					map[w, h] = room.Map[rw, rh];
					if(room.Map[rw, rh] == RandomMapGenerator.TILETYPE_EXIT) {
						if(w != mapExit.X || h != mapExit.Y) {
							exits.Add(new RandomBattleGenerator.IntVector2(w, h));
						}
					}
				}
			}
		}

		public bool IsWall(int tile) {
			return (tile == RandomMapGenerator.TILETYPE_WALL || (tile >= RandomMapGenerator.TILETYPE_UR_INT && tile <= RandomMapGenerator.TILETYPE_DE));
		}

		/// <summary>
		/// "up" checks y - 1 and "down" checks y + 1. exL and exR are true at the grid edge or
		/// beside an empty cell, which separates outer corners from inner ones.
		/// </summary>
		public int ClassifyWall(int [,] map, int x, int y, int width, int height) {
			bool left = (x - 1 >= 0 && IsWall (map [x - 1, y]));
			bool right = (x + 1 < width && IsWall (map [x + 1, y]));
			bool up = (y - 1 >= 0 && IsWall (map [x, y - 1]));
			bool down = (y + 1 < height && IsWall (map [x, y + 1]));

			// check for outside corners
			bool exL = (x - 1 < 0 || map[x-1,y] == RandomMapGenerator.TILETYPE_EMPTY);
			bool exR = (x + 1 >= width || map[x+1,y] == RandomMapGenerator.TILETYPE_EMPTY);

			if (!left && !right && !up && !down) {	
				return RandomMapGenerator.TILETYPE_S;
			}
			else if (up && right && !left && !down) {
				if(exL) {
					return RandomMapGenerator.TILETYPE_UR_EXT;
				}
				else {
					return RandomMapGenerator.TILETYPE_UR_INT;
				}
			}
			else if (up && left && !right && !down) {
				if(exR) {
					return RandomMapGenerator.TILETYPE_UL_EXT;
				}
				else {
					return RandomMapGenerator.TILETYPE_UL_INT;
				}
			}
			else if (down && right && !up && !left) {
				if(exL) {
					return RandomMapGenerator.TILETYPE_DR_EXT;
				}
				else {
					return RandomMapGenerator.TILETYPE_DR_INT;
				}
			}
			else if (down && left && !up && !right) {
				if(exR) {
					return RandomMapGenerator.TILETYPE_DL_EXT;
				}
				else {
					return RandomMapGenerator.TILETYPE_DL_INT;
				}
			}
			else if (up && down && !left && !right) {
				return RandomMapGenerator.TILETYPE_L;
			}
			else if (left && right && up && !down) {
				return RandomMapGenerator.TILETYPE_DH;
			}
			else if (left && right && down && !up) {
				return RandomMapGenerator.TILETYPE_UH;
			}
			else if (up && down && left && !right) {
				return RandomMapGenerator.TILETYPE_LH;
			}
			else if (up && down && !left && right) {
				return RandomMapGenerator.TILETYPE_RH;
			}
			else if (left && right && up && down) {
				return RandomMapGenerator.TILETYPE_C;
			}
			else if(left && !right && !up && !down) {
				return RandomMapGenerator.TILETYPE_LE;
			}
			else if(right && !left && !up && !down) {
				return RandomMapGenerator.TILETYPE_RE;
			}
			else if(down && !right && !left && !up) {
				return RandomMapGenerator.TILETYPE_DE;
			}
			else if(up && !right && !left && !down) {
				return RandomMapGenerator.TILETYPE_UE;
			}
			else if(!down) {
				return RandomMapGenerator.TILETYPE_FF;
			}
			else if(!up) {
				return RandomMapGenerator.TILETYPE_TF;
			}

			// could treat the top special... for now we'll turn it into a face'd wall
			return RandomMapGenerator.TILETYPE_TF;
		}
				
		/// <summary>
		/// Expects a header line whose second to fifth words are name, width, height and weight,
		/// followed by height lines of width digit characters. A blank line is skipped, and a line
		/// reading exactly "exit" ends parsing.
		/// </summary>
		public RandomBattleGenerator.RoomSet ReadRoomSet(string roomSetStr) {
			RandomBattleGenerator.RoomSet roomSet = new RandomBattleGenerator.RoomSet();
			string [] lines = roomSetStr.Split('\n');
			for (int i = 0; i < lines.Length;) {
				string line = lines [i];
				if (line.CompareTo (string.Empty) == 0 || line.Length == 0) {
					++i;
					continue;
				}
				

				if (line.CompareTo ("exit") == 0) {
					break;
				}
				
				string [] items = line.Split(' ', '\n');
				string name = items [1];
				int width = int.Parse (items [2]);
				int height = int.Parse (items [3]);
				float prob = float.Parse (items [4]);
				
				RandomBattleGenerator.Room room = new RandomBattleGenerator.Room (name, width, height, prob);
				for (int h = 0; h < height; ++h) {
					++i;
					line = lines [i];
					
					for (int w = 0; w < width; ++w) {
						// Each character's numeric value becomes the tile code, so only codes 0 to
						// 9 can be written. A non-digit gives -1, and -1 + 0.5 truncates to 0.
						int num = (int)((char.GetNumericValue (line [w])) + 0.5); // rounding nonsense to be safe
						room.Map [w, h] = num;
						if (num == RandomMapGenerator.TILETYPE_EXIT) {
							room.Exits.Add (new RandomBattleGenerator.IntVector2 (w, h));
						}
					}
				}
				roomSet.AddRoom(room);
				++i;
			}

			return roomSet;
		}
	}
}
