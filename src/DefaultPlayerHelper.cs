/*
 * Builds the starting PlayerVO for a new player: default currencies and settings, terrain
 * generation parameters, then a list of serialized item instances. getDefaultPlayer loads the
 * terrain first, then PlaceCC and PlaceBuilding add a command center and a scrap factory, and
 * PlaceDecorations scatters randomly chosen decorations. Decorations are spawned as real
 * ItemInstances so that GridSpace can test their placement through TryPlace. Placed ones are
 * serialized into the player, and every spawned instance is destroyed at the end. The code reads
 * the shared GridSpace, TileTerrain and Model singletons throughout.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is the authority for default players.
/// these are the players that the server should rely on to think that a client
/// is supposed to be in some sort of basic state very soon after they start, before
/// they begin actually playing the game.
/// </summary>
class DefaultPlayerHelper
{
	public const int DEFAULT_BASE_WIDTH = 50 ; 
	public const int DEFAULT_BASE_LENGTH = 50; 
	/// <summary>
	/// this is the size of the grid after all expansions have maxed out
	/// </summary>
	public const int MAX_BASE_WIDTH = 110;  
	/// <summary>
	/// this is the size of the grid after all expansions have maxed out
	/// </summary>
	public const int MAX_BASE_LENGTH = 110; 
	
	
	/// <summary>
	/// Upper bound on placement attempts per decoration; PlaceDecorations also treats reaching it
	/// as a failed placement.
	/// </summary>
	static int MAX_TRIES = 10;
	public static PlayerVO getDefaultPlayer()
	{
		TileTerrain.GenerationParameters genParams = null;
		// Terrain parameters come from the base definition when it has them; on OSX editor or
		// player builds without them, a fresh default GenerationParameters is used.
		if ( Model.baseDefinition == null || Model.baseDefinition.TerrainGeneration == null )
		{
			switch ( Application.platform )
			{
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					genParams = new TileTerrain.GenerationParameters();
					break;
				default:
					genParams = Model.baseDefinition.TerrainGeneration;
					break;
			}
		}
		else
		{
			genParams = Model.baseDefinition.TerrainGeneration;
		}
			
		PlayerVO newPlayerVO = new PlayerVO
		{
			numSessions = 0,
			xp = 0,
			scrap = 0,
			oil = 0,
			cashMoney = 100,
			cashMoneyFree = 100,
			lifetimeFree = 100,
			createDateTicks = System.DateTime.UtcNow.Ticks,
			lastLoginTicks = System.DateTime.UtcNow.Ticks,
			lastSaveToServer = 0,
			musicVolume = 1f,
			sfxVolume = 1f,
			uiVolume = 1f,
			missions = new Dictionary<string, string>(),
			m_terrainGeneration = genParams
		};
		
		// Terrain is loaded before PlaceCC and PlaceDecorations because both query TileTerrain for
		// road positions.
		if (TileTerrain.Instance != null)
		{
			TileTerrain.Instance.LoadTerrain( newPlayerVO.m_terrainGeneration, false ) ;
		}
		
		// Must exist before PlaceCC, since PlaceBuilding appends to it.
		newPlayerVO.itemInstances = new List<SerializedItemInstance>();

		// Center cell, rounded down: with 101 columns and 100 rows it is (50, 50).
		GridIndex gridCenter = new GridIndex(Mathf.FloorToInt(GridSpace.Instance.NumCols * 0.5f), Mathf.FloorToInt(GridSpace.Instance.NumRows * 0.5f));
		PlaceCC(gridCenter, newPlayerVO);
		
		PlaceBuilding(newPlayerVO, Model.hardcodedGUIDs.getScrapFactoryProperty(), 160, 160);
		
		PlaceDecorations(newPlayerVO);
		return newPlayerVO;
	}
	
	static void PlaceBuilding(PlayerVO player, ItemStaticProperties buildingItemStaticProperties, int col, int row)
	{
		// Records the building as already built with a finished contract, so it starts complete
		// rather than under construction.
		SerializedItemInstance buildItem = new SerializedItemInstance
		{
			buildingContract = new ContractInstance
			{
				status = ContractInstance.ContractUpdateStatus.FINISHED,
				modifiedAtGMT = System.DateTime.UtcNow,
				millisecondsAcitve = 100,
				millisecondsTotalToFinishContract = 100
			},
			gridIndex = new GridIndex(col,row),
			hasBeenBuilt = true,
			itemTypeIDString = buildingItemStaticProperties.itemId.DefinitionID
		};
		player.itemInstances.Add(buildItem);
	}
		
	
	static void PlaceCC(GridIndex gridCenter, PlayerVO newPlayerVO)
	{
		GridIndex targetGridIndex = new GridIndex();
		ItemStaticProperties ccPropery = Model.hardcodedGUIDs.getCommandCenterProperty();
		
		int ccW = ccPropery.Placeable.gridWidth;
		int ccH = ccPropery.Placeable.gridLength;
		
		int ccWHalf = Mathf.FloorToInt(ccW * 0.5f);
		int ccHHalf = Mathf.FloorToInt(ccH * 0.5f);
		int offset = 5;
		// we upate this so the cc doesn't stick out so far into the edge of the world
		int smallOffset = 2;

		// Four candidate spots on either side of the center along columns and rows, each paired by
		// index with a probe cell in pointsToTestIfOnRoad. With center (50, 50) and a 6x6 command
		// center, the half size is 3, so the first candidate is (55, 49) and its probe is (60,
		// 52).
		GridIndex[] gridCenterPoints = new GridIndex[] 
		{
			new GridIndex(gridCenter.col + offset, gridCenter.row - ccHHalf+smallOffset),
			new GridIndex(gridCenter.col - ccW, gridCenter.row - ccHHalf+smallOffset),
			new GridIndex(gridCenter.col - ccWHalf + smallOffset, gridCenter.row + offset),
			new GridIndex(gridCenter.col - ccWHalf + smallOffset, gridCenter.row - ccH)
		};
		
		GridIndex[] pointsToTestIfOnRoad = new GridIndex[] 
		{
			new GridIndex(gridCenter.col + offset*smallOffset, gridCenter.row + smallOffset),
			new GridIndex(gridCenter.col - offset*smallOffset, gridCenter.row + smallOffset),
			new GridIndex(gridCenter.col + smallOffset, gridCenter.row + offset*smallOffset),
			new GridIndex(gridCenter.col + smallOffset, gridCenter.row - offset*smallOffset)
		};
		
		bool foundAnEmptyRoadSpot = false;
		// Takes the first candidate whose probe cell is not on a road.
		for (int i = 0; i < 4; i++)
		{
			if (!TileTerrain.Instance.IsRoadAt(GridSpace.Instance.GetGridPos(pointsToTestIfOnRoad[i], false)))
			{
				foundAnEmptyRoadSpot = true;
				targetGridIndex = gridCenterPoints[i];
				break;
			}
		}
		// If every probe is on a road, a spot 5 cells past the center on both axes is used.
		if (!foundAnEmptyRoadSpot)
		{
			Warning.Log.Invoke("Failed to place the Command Center at a default location, falling back to failsafe coordinates");
			targetGridIndex = new GridIndex(gridCenter.col + offset, gridCenter.row + offset);
		}

		PlaceBuilding(newPlayerVO, ccPropery, targetGridIndex.col, targetGridIndex.row);
	}

	static void PlaceDecorations(PlayerVO player)
	{
		List<ItemStaticProperties> decorationTypes = Model.PropertiesWithTags(ItemTags.Decoration);
		List<ItemInstance> items = new List<ItemInstance>();
		float step;
		// Random.Range with ints excludes the maximum, so between decorationsMin and
		// decorationsMax - 1 decorations are attempted, each of a random decoration type.
		for (int i = UnityEngine.Random.Range(Model.baseDefinition.Decorations.decorationsMin, Model.baseDefinition.Decorations.decorationsMax); i > 0; i--)
		{
			ItemStaticProperties properties = decorationTypes[UnityEngine.Random.Range(0, decorationTypes.Count)];
			ItemInstance decoration = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(properties, null, ArmyName.None, false);
			Placeable placeable = decoration.placeable;
			GridIndex gridIndex;
			int tries = 0;
			// Environmental pieces try random points around the world origin; the offset spans
			// half the grid width, so with a 200-unit-wide grid, x and z fall between -50 and 50.
			if (Util.HasTag(properties.itemTags, ItemTags.Environmental))
			{
				bool mirror = UnityEngine.Random.value > 0.5f;
				float distance = GridSpace.Instance.GridBounds.size.x * 0.5f;
				Vector3 worldPos = Vector3.zero;
				do
				{
					worldPos.x = (UnityEngine.Random.value - 0.5f) * distance;
					worldPos.z = (UnityEngine.Random.value - 0.5f) * distance;
					tries++;
				}
				while(!TryPlace(placeable, worldPos, mirror) && tries < MAX_TRIES);
			}
			else if (Util.HasTag(properties.itemTags, ItemTags.RoadSign))
			{
				Vector3 worldPos = TileTerrain.Instance.RandomPointOnRoad();
				Vector3 pos = worldPos;
				bool mirror;
				// Road signs search outward from a random road point: the radius starts at 3 and
				// grows by signStep each try, and the sign is mirrored when its offset runs more
				// along z than x. An off-grid point restarts from a new road point.
				step = 3f;
				do
				{
					worldPos = pos + UnityEngine.Random.onUnitSphere * step;
					worldPos.y = 0f;
					step += Model.baseDefinition.Decorations.signStep;
					Vector3 normal = worldPos - pos;
					mirror = Mathf.Abs(normal.x) < Mathf.Abs(normal.z);
					if ( !GridSpace.Instance.TryGetGridIndex(worldPos, out gridIndex))
					{
						pos = worldPos = TileTerrain.Instance.RandomPointOnRoad();
					}
					tries++;
				}
				while(!TryPlace(placeable, worldPos, mirror) && tries < MAX_TRIES);
			}
			else if (Util.HasTag(properties.itemTags, ItemTags.Wreckage))
			{
				Vector3 worldPos = TileTerrain.Instance.RandomPointOnRoad();
				bool mirror;
				do
				{
					mirror = UnityEngine.Random.value > 0.5f;
					// Wreckage drifts from a road point by adding random offsets of up to
					// wreckDistance each try, and jumps to a new road point if it leaves the grid.
					worldPos += UnityEngine.Random.insideUnitSphere * Model.baseDefinition.Decorations.wreckDistance;
					worldPos.y = 0f;
					if ( !GridSpace.Instance.TryGetGridIndex(worldPos, out gridIndex))
					{
						worldPos = TileTerrain.Instance.RandomPointOnRoad();
					}
					tries++;
				}
				while(!TryPlace(placeable, worldPos, mirror) && tries < MAX_TRIES);
			}

			// Kept only with a non-negative grid index and fewer than MAX_TRIES counted attempts,
			// so a placement that first succeeds on the tenth attempt is dropped as well.
			if (placeable.gridIndex.col >= 0 && placeable.gridIndex.row >= 0 && tries < MAX_TRIES)
			{
				decoration.updateSerializedVersion();
				player.itemInstances.Add(decoration.getSerializedVersion());
			}
			else
			{
				// didn't get placed, just make sure we clean it up!
				decoration.IsTemporaryItem = true;
			}
			items.Add(decoration);
		}
		// Every spawned instance is destroyed, placed or not; only the serialized copies added
		// above stay in the player.
		foreach(ItemInstance tempD in items)
			Object.Destroy(tempD.gameObject);
	}

	static bool TryPlace(Placeable p, Vector3 worldPos, bool mirror)
	{
		GridIndex gridIndex;
		if ( !GridSpace.Instance.TryGetGridIndex(worldPos, out gridIndex) ) { return false; }
		int col0 = gridIndex.col;
		int row0 = gridIndex.row;
		int col1 = col0 + p.me.Properties.Placeable.gridWidth;
		int row1 = row0 + p.me.Properties.Placeable.gridLength;
		
		// Scans the whole footprint: an item at (10, 20) with width 2 and length 3 checks columns
		// 10-11 and rows 20-22, six cells. Any cell for which IsDefaultGridIndex(col, row, 5)
		// holds rejects the spot.
		for( int col = col0; col < col1; ++col )
		{
			for ( int row = row0; row < row1; ++row )
			{
				if (GridSpace.Instance.IsDefaultGridIndex(col, row, 5))
					return false;
			} 
		}
		// Only a footprint that passes the scan reaches PlaceOnGrid, whose result becomes the
		// answer.
		return GridSpace.Instance.PlaceOnGrid(p, gridIndex, mirror, false, false);
	}

}
