using UnityEngine;
using System;
using System.Collections.Generic;
using Type = System.Type;
using Convert = System.Convert;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using Encoding = System.Text.Encoding;

/// <summary> 
/// A representation of the game world and how it is divided into individual grid spaces
/// </summary>
[RequireComponent(typeof(BoxCollider))]
[ExecuteInEditMode]
public class GridSpace : MonoBehaviour
{
	private struct AgentPath
	{
		public Vector3 startPos;
		public Vector3 endPos;
		public int width;
		public AgentPath(Vector3 start, Vector3 end, int w)
		{
			this.startPos = start;
			this.endPos = end;
			this.width = w;
		}
	}
	private static GridSpace instance = null;
	public GameObject fogOfWar;
	
	public Heuristic heuristic = Heuristic.Diagonal;
	
	public Transform flyingNavMesh;
	public Transform hiddenNavMesh;
	public Transform groundTroopNavmesh;
	public SpawnZone spawnZonePrefab;
	public RepairIcon repairIconPrefab;
	public CollectIcon collectIconPrefab;
	public GameObject badgeIconPrefab;
	
	public ItemStaticProperties[] wallProperties;
	
	public bool showPlaceableArea;
	
	[SerializeField]
	private float tileSize = 1.0f;
	private int colCount;
	private int rowCount;
	private Vector3 center = Vector3.zero;
	private Vector3 origin =  Vector3.zero;
	Bounds bounds;
	
	// height for the various nav meshes
	private float flyingHeight;
	private float hiddenHeight;
	private float groundtroopHeight;
	
	// track where the player is trying to attack
	private ItemInstance curAttackTarget;
	
	// list of what's on the grid
	private List<Placeable> expansionList = new List<Placeable>();
	private List<Placeable> obstacleList = new List<Placeable>();
	
	// persistent connection to a subset of the grid that has objects on it or has beed modified
	// this is the fastest way to query grid for object
	Dictionary<int, GridTile> obstacleGrid = new Dictionary<int, GridTile>();
	
	// pathfinding
	GridNav gridNav;
	Dictionary<Mobile, AgentPath> requestedPaths = new Dictionary<Mobile, AgentPath>();
	List<Mobile> pathQueue = new List<Mobile>();
	
	SpawnZone spawnZone;	
	
	public GameObject clickTargetPrefab;
	private ItemInstance clickTargetItemInstance;
	private GroundClickTarget groundClickTarget;
	
	public bool debugPathfinding = false;
	public bool debugShowAllPaths = false;
	public bool debugShowGrid = false;
	public bool debugShowActiveGrid = false;
	
	public ItemInstance ClickTarget
	{
		get{ return this.clickTargetItemInstance; }
	}
	
	/// <summary>
	/// Static accessor to the GridSpace instance
	/// </summary>
	public static GridSpace Instance
	{
		get
		{
			return instance;
		}
	}
	
	/// <summary>
	/// Gets the number of columns a grid space in terms of tile units
	/// </summary>
	public int NumCols
	{
		get
		{
			return this.colCount;
		}
	}
	
	/// <summary>
	/// Gets the numbers of rows in the grid space in terms of tile units
	/// </summary>
	public int NumRows
	{
		get
		{
			return this.rowCount;
		}
	}
	
	/// <summary>
	/// Gets the world-space dimension of a grid tile 
	/// </summary>
	public float TileSize
	{
		get
		{
			return this.tileSize;
		}
	}
	
	/// <summary>
	/// Gets the world-space center of the grid space
	/// </summary>
	public Vector3 Center
	{
		get
		{
			return this.center;
		}
	}
	
	/// <summary>
	/// Gets the default height of the grid space in world-space
	/// </summary>
	public float DefaultHeight
	{
		get
		{
			return 0.0f;
		}
	}
	
	/// <summary>
	/// Gets the world space height of the flying navigation mesh
	/// </summary>
	public float FlyingHeight
	{
		get
		{
			return this.flyingHeight;
		}
	}
	
	/// <summary>
	/// Gets the world space height of the hidden navigation mesh
	/// </summary>
	public float HiddenHeight
	{
		get
		{
			return this.hiddenHeight;
		}
	}
	
	/// <summary>
	/// Gets the world space height of the groundtroop navigation mesh
	/// </summary>
	public float GroundTroopHeight
	{
		get
		{
			return this.groundtroopHeight;
		}
	}
	
	/// <summary>
	/// Gets the list of all active objects in the grid
	/// </summary>
	public List<Placeable> GridObjects
	{
		get
		{
			return this.obstacleList;
		}
	}
	
	public List<Placeable> ExpansionList
	{
		get
		{
			return this.expansionList;
		}
	}
	
	public Vector3 SpawnPos
	{
		get{
			return spawnZone.transform.position;
		}
	}
	
	public float SpawnRadius
	{
		get
		{
			return spawnZone.spawnRadius;
		}
	}
	
	public SpawnZone.SpawnState SpawnState
	{
		get
		{
			return spawnZone.State;
		}
	}
	
	public bool IsSpawnValid
	{
		get{
			return spawnZone.State == SpawnZone.SpawnState.Valid;
		}
	}
	
	public float FogRadius
	{
		get{
			return fogOfWar.transform.localScale.x * 0.5f * 10f;
		}
	}
	
	public Bounds GridBounds
	{
		get{ return bounds; }
	}
	
	#region API
	public void ResetGridSpace()
	{
		requestedPaths = new Dictionary<Mobile, AgentPath>();
		pathQueue = new List<Mobile>();
		expansionList = new List<Placeable>();
		obstacleList = new List<Placeable>();
		obstacleGrid = new Dictionary<int, GridTile>();
		this.ConfigureGrid();
		ShowFogOfWar(false);
	}
	
	public bool IsValidGridIndex(GridIndex gridIndex)
	{
		return this.IsValidGridIndex((int)gridIndex.col, (int)gridIndex.row);
	}
	
	/// <summary>
	/// Determines whether a col-row index pair represents a valid index within the grid space
	/// </summary>
	/// <returns>
	/// true if the col-row index pair is within the grid, false otherwise
	/// </returns>
	/// <param name="col">
	/// the desired column index
	/// </param>
	/// <param name="row">
	/// the desired row index
	/// </param>
	public bool IsValidGridIndex(int col, int row)
	{
		return (col >= 0 && col < this.colCount && row >= 0 && row < this.rowCount);
	}
	
	public GridIndex GetGridCenter()
	{
		return new GridIndex(Mathf.FloorToInt(GridSpace.Instance.NumCols * 0.5f), Mathf.FloorToInt(GridSpace.Instance.NumRows * 0.5f));
	}
	
	public GridIndex GetExpansionStartIndex()
	{
		GridIndex gridCenter = new GridIndex(Mathf.FloorToInt(GridSpace.Instance.NumCols * 0.5f), Mathf.FloorToInt(GridSpace.Instance.NumRows * 0.5f));
		// The default (baked) area is a 50 by 50 square centred on the grid: its lower corner sits
		// 25 tiles below and left of centre.
		return new GridIndex((int)gridCenter.col - Mathf.FloorToInt(25f), (int)gridCenter.row - Mathf.FloorToInt(25f));
	}
	
	public bool IsDefaultGridIndex(int col, int row, int buffer = 0)
	{
		GridIndex startMin =  this.GetExpansionStartIndex();
		
		// Half-open range [start, start + 50) widened by buffer on every side.
		if(col >= (int)startMin.col - buffer && col < (int)startMin.col + 50 + buffer
		&& row >= (int)startMin.row - buffer && row < (int)startMin.row + 50 + buffer)
		{
			return true;
		}
		return false;
	}
	
	//called when col-row checks are required but a bounds check is not, so we do it here
	public bool IsOutOfBoundsGridIndex(int col, int row)
	{
		GridIndex gridCenter = new GridIndex(Mathf.FloorToInt(GridSpace.Instance.NumCols * 0.5f), Mathf.FloorToInt(GridSpace.Instance.NumRows * 0.5f));
		// Expansions are limited to a 110 by 110 square around the centre, 55 tiles each way.
		int minCol = (int)gridCenter.col - Mathf.FloorToInt(55f);
		int minRow = (int)gridCenter.row - Mathf.FloorToInt(55f);
		if(col < minCol || col >= minCol + 110
		|| row < minRow || row >= minRow + 110)
		{
			return true;
		}
		return false;
	}
	
	public bool IsPlaceableGridIndex(GridIndex gridIndex, Placeable gridObject = null)
	{
		return this.IsPlaceableGridIndex((int)gridIndex.col, (int)gridIndex.row, gridObject);
	}
	
	/// <summary>
	/// Determines whether a col-row index pair represents a valid index within the placeable area boundary
	/// </summary>
	/// <returns>
	/// true if the col-row index pair is owned by the player, false otherwise
	/// </returns>
	/// <param name="col">
	/// the column index
	/// </param>
	/// <param name="row">
	/// the row index
	/// </param>
	public bool IsPlaceableGridIndex(int col, int row, Placeable gridObject = null)
	{
		if(IsValidGridIndex(col, row) == false)
		{
			return false;
		}
		
		var roadness = TileTerrain.Instance.IsRoadAt(GetGridPos(col, row, false));
		
		if (gridObject != null) {
			// check for placeable on horrible locations
			if (!gridObject.me.Properties.Placeable.canPlaceOnRoads && roadness) {
				return false;
			}
			
			if (!gridObject.me.Properties.Placeable.canPlaceOnLand && !roadness) {
				return false;
			}
		}
		
		bool instanceIsDecoration = gridObject != null && Util.HasTag(gridObject.me.Properties.itemTags, ItemTags.Decoration);
		bool instanceHasBeenBuilt = instanceIsDecoration && gridObject.me.getSerializedVersion().hasBeenBuilt;
		GridTile tile;
		bool isTileOwned = TryGetGridTile(col, row, out tile);
		
		if (isTileOwned)
		{
			//Check to see if there is a gridObject present for current tile
			if (tile.obj != null)
			{
				return false;
			}
			
			// isPlaceable 0 means not owned, 1 a saved expansion, 2 a temporary expansion; any
			// positive value counts as owned here.
			if (tile.isPlaceable > 0)
			{
				//Allow locked and unlocked decoration to be placed on any placeable tile during the tutorial battle
				if (MissionSystem.isTutorialBattle == true)
				{
					return true;
				}
				
				//Allow decoration that have already been built to be placed on owned tiles
				if (instanceHasBeenBuilt == true)
				{
					return true;
				}
				
				//Decoration that has not been built can't go on owned tiles
				return !instanceIsDecoration;
			}
		}
		
		//Default behavior - decoration can only be built on unowned ground tiles
		//			         all other premium objects can be built on owned ground tiles (the baked default square)
		return instanceIsDecoration != IsOwnedGridIndex(col, row);
	}
	
	public bool IsExpandableGridIndex(int col, int row, bool checkBounds, Placeable gridObject)
	{		
		//VPPs can be placed anywhere and unlocked
		if (gridObject != null && Model.hardcodedGUIDs.IsDeprecatedExpansion(gridObject.me.Properties) == true) {
			return true;
		}
		
		// The baked default square is always owned, so expansions may never cover it.
		if (IsDefaultGridIndex(col, row)) 
		{
			return false;
		}
		if (checkBounds && IsOutOfBoundsGridIndex(col, row)) 
		{
			return false;
		}		
		GridTile tile;
		bool isTileOwned = TryGetGridTile(col, row, out tile);
		if (isTileOwned && tile.isPlaceable > 0) 
		{
			return false;
		}
		return true;
	}
	
	public bool IsOwnedGridIndex(GridIndex gridIndex)
	{
		return this.IsOwnedGridIndex((int)gridIndex.col, (int)gridIndex.row);
	}
	
	/// <summary>
	/// Determines whether a col-row index pair represents a valid index within the owned tile boundary
	/// </summary>
	/// <returns>
	/// true if the col-row index pair is owned by the player, false otherwise
	/// </returns>
	/// <param name="col">
	/// the column index
	/// </param>
	/// <param name="row">
	/// the row index
	/// </param>
	public bool IsOwnedGridIndex(int col, int row, bool isTemp = false)
	{
		//If you're not checking from a temp tile, check to see if you're not on a road
		//If you're not on a road, check to see if you're on the baked grid
		if (isTemp == false) 
		{
			// Roads are never owned, even inside the default square, so this check must stay
			// before the default-square check.
			if (TileTerrain.Instance.IsRoadAt(GetGridPos(col, row, false)) == true) 
			{
				return false;
			}
			if (IsDefaultGridIndex(col, row) == true) 
			{
				return true;
			}
		}
		GridTile tile;
		
		if(TryGetGridTile(col, row, out tile))
		{
			if (isTemp == true) 
			{
				//Temp expansions set isPlaceable to 2 and serialized expansions set isPlaceable to 1
				if (tile.isPlaceable > 1) 
				{
					return true;
				}
			}
			else
			{
				if(tile.isPlaceable > 0)
				{
					return true;
				}
			}
		} 
		return false;
	}
	
	private bool IsTempOwnedGridIndex(int col, int row)
	{
		return this.IsOwnedGridIndex(col, row, true);
	}
	
	/// <summary>
	/// Determines whether a world space position represents a valid index within the owned tile boundary
	/// </summary>
	/// <returns>
	/// true if the world space position is owned by the player, false otherwise
	/// </returns>
	/// <param name="worldPosition">
	/// the position as measured in world space
	/// </param>
	public bool IsInPlaceableArea(Vector3 worldPosition)
	{
		GridIndex gridIndex;
		if(this.TryGetGridIndex(worldPosition, out gridIndex))
		{
			return this.IsOwnedGridIndex(gridIndex);
		}
		return false;
	}
	
	public bool IsInTempPlaceableArea(Vector3 worldPosition)
	{
		GridIndex gridIndex;
		if(this.TryGetGridIndex(worldPosition, out gridIndex))
		{
			return this.IsTempOwnedGridIndex((int)gridIndex.col, (int)gridIndex.row);
		}
		return false;
	}
	
	public Vector3 ScreenToGridWorldPos(Vector2 screenPos)
	{
		Vector3 pos = center;
		if(Camera.main != null)
		{
			Ray camRay = Camera.main.ScreenPointToRay(screenPos);
			RaycastHit hitInfo;
			if(Physics.Raycast(camRay, out hitInfo, float.MaxValue, 1 << LayerMask.NameToLayer("Grid")))
			{
				pos = hitInfo.point;
			}
		}
		return pos;
	}
	
	private void OnDefenderDestroyed(ItemInstance defender)
	{
		if (this.curAttackTarget == defender)
		{
			this.SetAttackTarget(null);
		}
	}
	
	/// <summary>
	/// Attempts to convert a world space position to a world space position that is centered on a grid tile
	/// </summary>
	/// <returns>
	/// true if the centering was successful, false otherwise
	/// </returns>
	/// <param name="worldPos">
	/// The offset position in world-space
	/// </param>
	/// <param name="gridWorldPos">
	/// The new position in world-space that is centered on a grid tile
	/// </param>
	/// <param name="centered">
	/// </param>
	public bool TryGetGridPos(Vector3 worldPos, out Vector3 gridWorldPos, bool centered = false)
	{
		gridWorldPos = Vector3.zero;
		
		// get grid index
		GridIndex gridIndex;
		if(this.TryGetGridIndex(worldPos, out gridIndex))
		{
			return TryGetGridPos((int)gridIndex.col, (int)gridIndex.row, out gridWorldPos, centered);
		}
		return false;
	}
	
	public bool TryGetGridPos(GridIndex gridIndex, out Vector3 gridWorldPos, bool centered = false)
	{
		return this.TryGetGridPos((int)gridIndex.col, (int)gridIndex.row, out gridWorldPos, centered);
	}
	
	/// <summary>
	/// Attempts to convert a col row index combo to the corresponding world space position
	/// </summary>
	/// <returns>
	/// true if the calculation is successful, false otherwise
	/// </returns>
	/// <param name="col">
	/// The column index
	/// </param>
	/// <param name="row">
	/// The row index
	/// </param>
	/// <param name="centered">
	/// </param>
	public bool TryGetGridPos(int col, int row, out Vector3 gridWorldPos, bool centered = false)
	{
		gridWorldPos = origin;
		
		if(this.IsValidGridIndex(col, row))
		{
			gridWorldPos.x += col * this.tileSize;
			gridWorldPos.z += row * this.tileSize;
			if(centered)
			{
				gridWorldPos.x += this.TileSize * 0.5f;
				gridWorldPos.z += this.TileSize * 0.5f;
			}
			return true;
		}
		return false;
	}
	
	public Vector3 GetGridPos(Vector3 worldPos, bool centered = false)
	{
		GridIndex gridIndex = GetGridIndex(worldPos);
		return GetGridPos((int)gridIndex.col, (int)gridIndex.row, centered);
	}
	
	public Vector3 GetGridPos(GridIndex gridIndex, bool centered = false)
	{
		return GetGridPos((int)gridIndex.col, (int)gridIndex.row, centered);
	}
	
	public Vector3 GetGridPos(int linearIndex, bool centered = false)
	{
		int row = linearIndex % this.NumRows;
		int col = linearIndex / this.NumRows;
		return GetGridPos(col, row, centered);
	}
	
	public Vector3 GetGridPos(int col, int row, bool centered = false)
	{
		Vector3 gridWorldPos = origin;
		
		gridWorldPos.x += col * this.tileSize;
		gridWorldPos.z += row * this.tileSize;
		if(centered)
		{
			gridWorldPos.x += this.tileSize * 0.5f;
			gridWorldPos.z += this.tileSize * 0.5f;
		}
		
		return gridWorldPos;
	}
	
	public bool TryGetGridIndex(Vector3 worldPos, out GridIndex gridIndex)
	{
		gridIndex = new GridIndex(-1,-1);
		
		// Points exactly on the collider edge pass. The far edge can then floor to colCount or
		// rowCount, one past the last valid index.
		if( worldPos.x < center.x - bounds.extents.x ||
			worldPos.x > center.x + bounds.extents.x ||
			worldPos.z < center.z - bounds.extents.z ||
			worldPos.z > center.z + bounds.extents.z )
		{
			return false;
		}
		
		Vector3 offsetPos = worldPos - origin;
		
		gridIndex.col = Mathf.FloorToInt( offsetPos.x / tileSize );
		gridIndex.row = Mathf.FloorToInt( offsetPos.z / tileSize );
		
		return true;
	}
	
	/// <summary>
	/// No bounds check; can return negative or out-of-range indices.
	/// </summary>
	public GridIndex GetGridIndex(Vector3 worldPos)
	{
		Vector3 offsetPos = worldPos - origin;
		return new GridIndex( Mathf.FloorToInt( offsetPos.x / tileSize ), Mathf.FloorToInt( offsetPos.z / tileSize ) );
	}
	
	public Placeable GetGridObject(Vector3 worldPos)
	{
		GridIndex gridIndex;
		if(this.TryGetGridIndex(worldPos, out gridIndex))
		{
			return GetGridObject((int)gridIndex.col, (int)gridIndex.row);
		}
		return null;
	}
	
	public Placeable GetGridObject(GridIndex gridIndex)
	{
		return this.GetGridObject((int)gridIndex.col, (int)gridIndex.row);
	}
	
	public Placeable GetGridObject(int col, int row)
	{
		GridTile tile;
		if(TryGetGridTile(col, row, out tile))
		{
			return tile.obj;
		}
		return null;
	}
	
	public bool CanPlaceOnGrid(Placeable gridObject, Vector3 worldPos)
	{
		GridIndex gridIndex;
		return this.CanPlaceOnGrid(gridObject, worldPos, out gridIndex);
	}
	
	public bool CanPlaceOnGrid(Placeable gridObject, Vector3 worldPos, out GridIndex gridIndex)
	{
		if(this.TryGetGridIndex(worldPos, out gridIndex))
		{
			return this.CanPlaceOnGrid(gridObject, (int)gridIndex.col, (int)gridIndex.row);
		}
		return false;
	}
	
	public bool CanPlaceOnGrid(Placeable gridObject, GridIndex gridIndex)
	{
		return this.CanPlaceOnGrid(gridObject, (int)gridIndex.col, (int)gridIndex.row);
	}
	
	public bool CanPlaceOnGrid(Placeable gridObject, int col, int row, bool updateGrid = true)
	{
		if(IsValidGridIndex(col, row) == false)
		{
			return false;
		}
		
		bool valid = true;

		bool isExpandable = Util.HasTag(gridObject.me.Properties.itemTags, ItemTags.BaseExpansion);
		// Checks every tile of the footprint starting at the lower-left corner. With updateGrid it
		// keeps going after a failure so each cell's free or blocked flag is refreshed for
		// display.
		for(int i = col; i < col + gridObject.gridWidth; i++)
		{
			for(int j = row; j < row + gridObject.gridLength; j++)
			{
				bool freespace = false;
				if(isExpandable)
				{
					freespace = IsExpandableGridIndex(i, j, true, gridObject);
				}
				else
				{
					freespace = IsPlaceableGridIndex(i, j, gridObject);
				}
				if(updateGrid)
				{
					gridObject.SetSpaceFree(i - col, j - row, freespace);
				}
				
				if(freespace == false)
				{
					valid = false;
					if(updateGrid == false)
					{
						break;
					}
				}
			}
			
			if(updateGrid == false && valid == false)
			{
				break;
			}
		}
		
		if(updateGrid)
		{
			gridObject.RegenColors();
		}
		
		return valid;
	}
	
	public bool PlaceOnGrid(Placeable gridObject, Vector3 worldPos, bool mirror, bool updateGrid = true, bool forceInsert = false)
	{
		GridIndex gridIndex;
		if(this.TryGetGridIndex(worldPos, out gridIndex))
		{
			return this.PlaceOnGrid(gridObject, (int)gridIndex.col, (int)gridIndex.row, mirror, updateGrid, forceInsert);
		}
		return false;
	}
	
	public bool PlaceOnGrid(Placeable gridObject, GridIndex gridIndex, bool mirror = false, bool updateGrid = true, bool forceInsert = false)
	{
		return this.PlaceOnGrid(gridObject, (int)gridIndex.col, (int)gridIndex.row, mirror, updateGrid, forceInsert);
	}
	
	public bool PlaceOnGrid(Placeable gridObject, int col, int row, bool mirror = false, bool updateGrid = true, bool forceInsert = false)
	{	
		bool oldMirror = gridObject.mirrored;
		gridObject.mirrored = mirror;
		
		if(forceInsert == false)
		{			
			// Walls skip placement validation entirely and always get placed.
			if( Util.HasTag(gridObject.me.Properties.itemTags, ItemTags.Wall) == false &&
				CanPlaceOnGrid(gridObject, col, row, updateGrid) == false)
			{
				// On failure the previous mirror flag is restored so a refused placement leaves
				// the object unchanged.
				gridObject.mirrored = oldMirror;
				return false;
			}
		}
		
		gridObject.transform.position = GetGridPos(col, row, false);
		gridObject.gridIndex = new GridIndex(col, row);
		
		//Adjust the depth of map displayables when they're being placed on the grid
		if (gridObject.me.Properties.MapDisplayable.display.displayType == ItemDisplayProperties.DisplayType.SpritePrefab ||
			gridObject.me.Properties.MapDisplayable.display.displayType == ItemDisplayProperties.DisplayType.SpriteFromAtlas)
		{
			MapDisplayable map_displayable = gridObject.GetComponent<MapDisplayable>();
			if (map_displayable != null)
			{
				GameObject artInstance = map_displayable.ArtInstance;
			
				if (artInstance != null)
				{
					UISprite sprite = artInstance.GetComponent<UISprite>();
					if (sprite != null)
					{
						sprite.depth = GetDepth(gridObject);
					}
				}
			}
		}
		
		for(int i = col; i < col + gridObject.gridWidth; i++)
		{
			for(int j = row; j < row + gridObject.gridLength; j++)
			{
				// GetGridTile creates and stores a tile on first access, so placing fills the
				// sparse dictionary. Tiles off the grid are skipped silently.
				GridTile tile = GetGridTile(i, j);
				if(tile == null)
				{
					continue;
				}
				
				int key = GetLinearIndex(i, j);
				if(gridObject != null)
				{
					if(Util.HasTag(gridObject.me.Properties.itemTags, ItemTags.BaseExpansion))
					{
						tile.isPlaceable = 1;
					}
					else
					{
						tile.obj = gridObject;
					}
				}
				// Expansions mark tiles owned but never set obj, so they neither block nor show up
				// in GetGridObject.
				obstacleGrid[key] = tile;
			}
		}
		
		// manage Placeable lists
		if(Util.HasTag(gridObject.me.Properties.itemTags, ItemTags.BaseExpansion))
		{
			this.expansionList.Add(gridObject);
			// Terrain colouring depends on ownership, so it is rebuilt after each expansion.
			TileTerrain.Instance.RegenColors();
		}
		else
		{
			this.obstacleList.Add(gridObject);
		}
		
		return true;
	}
	
	public int GetLinearIndex(GridIndex gridIndex)
	{
		return this.GetLinearIndex((int)gridIndex.col, (int)gridIndex.row);
	}
	
	public int GetLinearIndex(int col, int row)
	{
		// Column-major key: col * NumRows + row. Every valid tile gets a distinct key; with 100
		// rows, (2, 5) maps to 205.
		return col * this.NumRows + row;
	}
	
	public bool ObjectIsOnGrid( Placeable gridObject )
	{
		return this.obstacleList.Contains( gridObject );
	}
	
	public void RemoveFromGrid(Placeable gridObject)
	{
		if(gridObject == null)
		{
			return;
		}
		
		bool isExpandable = Util.HasTag(gridObject.me.Properties.itemTags, ItemTags.BaseExpansion);
		// Expansions are not in obstacleList and are cleared by footprint regardless; other
		// objects must be registered or nothing happens.
		if(isExpandable == false && GridObjects.Contains(gridObject) == false)
		{
			return;
		}

		int gridXStart = (int)gridObject.gridIndex.col;
		int gridYStart = (int)gridObject.gridIndex.row;
		
		for(int col = gridXStart; col < gridXStart + gridObject.gridWidth; col++)
		{
			for(int row = gridYStart; row < gridYStart + gridObject.gridLength; row++)
			{
				GridTile tile;
				if(TryGetGridTile(col, row, out tile))
				{
					if(isExpandable)
					{
						// Resets to 0 even over tiles a different expansion or a temp marking also
						// covers.
						tile.isPlaceable = 0;
					}
					else
					{
						tile.obj = null;
					}
				}
			}
		}
		
		if(isExpandable)
		{
			if(this.expansionList.Contains(gridObject))
			{
				this.expansionList.Remove(gridObject);
			}
		}
		else if(this.obstacleList.Contains(gridObject))
		{
			this.obstacleList.Remove(gridObject);
		}
	}
	
	public void RemoveFromGrid(GridIndex gridIndex)
	{
		RemoveFromGrid((int)gridIndex.col, (int)gridIndex.row);
	}
	
	public void RemoveFromGrid(int col, int row)
	{
		Placeable gridObject = GetGridObject(col, row);
		if(gridObject != null)
		{
			RemoveFromGrid(gridObject);
		}
	}
	
	public void ShowPlaceableArea(bool show)
	{
		this.showPlaceableArea = show;
	}
	
	public void ShowObjects(bool showBuildings, bool showWalls)
	{
		foreach(var obj in this.obstacleList)
		{
			bool isWall = Util.HasTag(obj.me.Properties.itemTags, ItemTags.Wall);
			UISprite[] sprites = obj.gameObject.GetComponentsInChildren<UISprite>();
			foreach(UISprite sprite in sprites)
			{
				Color spriteColor = sprite.color;
				if(isWall)
				{
					spriteColor.a = showWalls ? 1.0f : 0.3f;
				}
				else
				{
					spriteColor.a = showBuildings ? 1.0f : 0.3f;
				}
				sprite.color = spriteColor;
			}
			
			ShaderSwitch[] switches = obj.gameObject.GetComponentsInChildren<ShaderSwitch>();
			foreach(ShaderSwitch swingSwitch in switches)
			{
				swingSwitch.UseShader(!showBuildings);
			}
		}
	}
	
	public void ShowFootprints(bool showBuildings, bool showWalls)
	{
		foreach(var obj in this.obstacleList)
		{
			bool isWall = Util.HasTag(obj.me.Properties.itemTags, ItemTags.Wall);
			bool show = isWall ? showWalls : showBuildings;
			obj.ShowFootprint(show);
		}
	}
	
	public void SetFootprintColor(Color buildingColor, Color wallColor)
	{
		foreach(var obj in this.obstacleList)
		{
			bool isWall = Util.HasTag(obj.me.Properties.itemTags, ItemTags.Wall);
			Color color = isWall ? wallColor : buildingColor;
			obj.SetFootprintColor(color);
		}
	}
	#endregion
	
	/* ---------------
	   implementation 
	   --------------- */
	private void ConfigureGrid()
	{
		// Column and row counts are floored, so a partial tile at the collider edge is dropped.
		// Origin is re-centred so the grid stays symmetric around the collider centre. A 101-wide
		// collider with tile size 1 gives 101 columns starting at center.x - 50.5.
		bounds = collider.bounds;
		center = bounds.center;
		Vector3 size = bounds.size;
		
		// determine num columns and rows
		colCount = Mathf.FloorToInt(size.x / this.tileSize);
		rowCount = Mathf.FloorToInt(size.z / this.tileSize);
		
		// Calculate the origin
		origin = new Vector3(center.x - colCount * this.tileSize * 0.5f, center.y, center.z - rowCount * this.tileSize * 0.5f);
	}
	
	private GridTile CreateGridTile(int col, int row)
	{
		GridTile tile = new GridTile();
		
		tile.gridIndex = new GridIndex(col, row);
		tile.pos = GetGridPos(col, row);
		tile.center = tile.pos + new Vector3(this.TileSize * 0.5f, 0.0f, this.TileSize * 0.5f);
		tile.depth = this.GetDepthAt(col, row);
		// Called only from GetGridTile on a key miss, so this lookup finds no tile and obj starts
		// null.
		tile.obj = this.GetGridObject(col,row);
		
		return tile;
	}
	
	public bool TryGetGridTile(Vector3 pos, out GridTile gridTile)
	{
		gridTile = null;
		
		GridIndex gridIndex;
		if(TryGetGridIndex(pos, out gridIndex))
		{
			return TryGetGridTile((int)gridIndex.col, (int)gridIndex.row, out gridTile);
		}
		return false;
	}
	
	public bool TryGetGridTile(GridIndex gridIndex, out GridTile gridTile)
	{
		return this.TryGetGridTile((int)gridIndex.col, (int)gridIndex.row, out gridTile);
	}
	
	public bool TryGetGridTile(int col, int row, out GridTile gridTile)
	{
		gridTile = null;
		if(IsValidGridIndex(col, row))
		{
			int key = GetLinearIndex(col, row);
			if(obstacleGrid.TryGetValue(key, out gridTile))
			{
				return true;
			}
		}
		return false;
	}
	
	public GridTile GetGridTile(Vector3 pos)
	{
		GridIndex gridIndex;
		if(this.TryGetGridIndex(pos, out gridIndex))
		{
			return GetGridTile((int)gridIndex.col, (int)gridIndex.row);
		}
		return null;
	}
	
	public GridTile GetGridTile(GridIndex gridIndex)
	{
		return GetGridTile((int)gridIndex.col, (int)gridIndex.row);
	}
	
	public GridTile GetGridTile(int col, int row)
	{
		if(IsValidGridIndex(col, row))
		{
			int key = GetLinearIndex(col, row);
			GridTile gridTile;
			if(obstacleGrid.TryGetValue(key, out gridTile))
			{
				return gridTile;
			}
		
			GridTile newTile = CreateGridTile(col,row);
			obstacleGrid[key] = newTile;
			return newTile;
		}
		return null;
	}
	
	public bool IsTileOnBufferCol(GridTile tile, int buffer=0)
	{
		// Only footprints wider than 2 have buffer columns. The far test uses start + width - i,
		// so i = 0 names the column just past the footprint. tile.obj must be non-null.
		if (tile.obj.gridWidth>2) {
			for (int i=0; i<=buffer; i++)
			{
				if (tile.gridIndex.col == tile.obj.gridIndex.col + i || tile.gridIndex.col == tile.obj.gridIndex.col + tile.obj.gridWidth - i)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public bool IsTileOnBufferRow(GridTile tile, int buffer=0)
	{
		if (tile.obj.gridLength>2) {
			for (int i=0; i<=buffer; i++)
			{
				if (tile.gridIndex.row == tile.obj.gridIndex.row + i || tile.gridIndex.row == tile.obj.gridIndex.row + tile.obj.gridLength - i)
				{
					return true;
				}
			}
		}
		return false;
	}
	public bool IsTileOnBuffer(GridTile tile, int buffer=0)
	{
		if (IsTileOnBufferCol(tile, buffer) || IsTileOnBufferRow(tile, buffer))
		{
			return true;
		}
		return false;
	}
	
	public float GetDepth(Placeable placeable)
	{
		return GetDepth(placeable.transform.position, placeable.me.Properties);
	}
	
	public float GetDepth(Vector3 worldPos, ItemStaticProperties props)
	{
		GridIndex gridIndex;
		if(TryGetGridIndex(worldPos, out gridIndex))
		{
			GridTile tile;
			if(this.TryGetGridTile((int)gridIndex.col, (int)gridIndex.row, out tile))
			{
				return tile.depth;
			}
			else
			{
				return this.GetDepthAt((int)gridIndex.col, (int)gridIndex.row);
			}
		}
		return 0.0f;
	}
	
	private float GetDepthAt(int col, int row)
	{
		// Depth grows with column and shrinks with row so later columns and nearer rows draw over
		// earlier ones. With 80 rows, tile (3, 10) gets 3 * 1.0001 + 70 = 73.0003.
		return (float)(col) * (0.0001f + 1.0f) + (float)(this.NumRows - row + 0);
	}
	
	public void CancelPath(Mobile agent)
	{
		// Only leaves the queue; the stored request stays in requestedPaths until the agent is
		// requested again or the queue reaches it.
		pathQueue.Remove(agent);
	}
	
	public bool RequestPath(Mobile agent, Vector3 startPos, Vector3 endPos, int pathWidth)
	{
		// A repeat request for the same agent overwrites the stored endpoints and keeps its
		// current place in the queue instead of adding a second entry.
		requestedPaths[agent] = new AgentPath(startPos, endPos, pathWidth);
		if(pathQueue.Contains(agent) == false)
		{
			pathQueue.Add(agent);
		}
		return true;
	}
	
	private void ProcessPathfindingQueue()
	{
		if(pathQueue.Count > 0)
		{
			Mobile agent = pathQueue[0];
			pathQueue.RemoveAt(0);
			
			AgentPath agentPath;
			if(agent != null && requestedPaths.TryGetValue(agent, out agentPath))
			{
				// process this agent and remove it from the pending queue
				requestedPaths.Remove(agent);
				
				Attacker attacker = agent.gameObject.GetComponent<Attacker>();
				if(attacker != null && attacker.IsAttacking == true)
				{
					// process the next request that's queued
					this.ProcessPathfindingQueue();
					
					return;
				}
				
				GridIndex startIndex = GetGridIndex(agent.transform.position);
				GridIndex endIndex = GetGridIndex(agentPath.endPos);
				List<Vector3> path = gridNav.GeneratePath(agent, startIndex, endIndex, agentPath.width);	
				if(path != null)
				{
					agent.SetPath(path, gridNav.pathWasTooLong, 1, gridNav.wallInMyWay, false);
				}
				else
				{
					// When no path is found, the request is queued again with its end pulled 3
					// units back toward the agent, so repeated failures walk the target in by 3
					// each retry.
					Vector3 startPos = agent.transform.position;
					this.RequestPath(agent, startPos, agentPath.endPos - (agentPath.endPos - startPos).normalized * 3.0f, agentPath.width);
				}
				
				// we don't need to cache the nodes for use as long as we detach the path
				gridNav.FlushPath();
			}
		}
	}
	
	public void RandomizeSpawnPoint(bool visible)
	{
		// select a random point 3-50 units outside Warbaugh's fog of war
		for(int i = 3; i <= 50; ++i)
		{
			float radius = FogRadius + i;
			// Range(int, int) excludes the upper bound, so this yields whole numbers 0 to 358,
			// which are then passed to Cos and Sin as radians.
			float deg = UnityEngine.Random.Range(0, 359);
			Vector3 dir = new Vector3(Mathf.Cos(deg) * radius, 0.0f, Mathf.Sin(deg) * radius);
			this.SetSpawnPoint(dir);
			
			if(IsSpawnValid)
			{
				break;
			}
		}
	}
	
	public void SetSpawnPoint(Vector3 pos)
	{
		spawnZone.transform.position = pos;
		CheckSpawnPointValidity();
	}
	
	public void ShowSpawnPoint(bool show)
	{
		this.spawnZone.SetVisibility(show);
	}
	
	public void ShowFogRadius(bool show)
	{
		FogCamera fogCamera = this.fogOfWar.GetComponentInChildren<FogCamera>();
		if (null != fogCamera)
		{
			if (show)
			{
				fogCamera.ShowRadius();
			}
			else
			{
				fogCamera.HideRadius();
			}
		}
	}
	
	public SpawnZone.SpawnState CheckSpawnPointValidity()
	{
		return CheckSpawnPointValidity(SpawnPos);
	}
	
	public SpawnZone.SpawnState CheckSpawnPointValidity(Vector3 pos)
	{
		FogCamera fogCamera = this.fogOfWar.GetComponentInChildren<FogCamera>();
		
		// check for overlaps with the warbaughs fog of war
		float fogRadius = this.FogRadius;
		float fogRadiusSqr = fogRadius * fogRadius;
		// Distance is measured from the world origin, so the fog is assumed centred there.
		float mag = pos.sqrMagnitude;
		
		if(mag <= fogRadiusSqr)
		{
			if(fogCamera != null)
			{
				fogCamera.ShowRadius();
			}
			spawnZone.SetState(SpawnZone.SpawnState.TooCloseToFog);
			return SpawnZone.SpawnState.TooCloseToFog;
		}
		
		// check the grid objects and see if any is in the way
		foreach(Placeable placeable in GridObjects)
		{
			float colliderRadius = this.spawnZone.bufferRadius;
			
			if(placeable.isDecoration)
			{
				float decorationSize = ((float)placeable.me.Properties.Placeable.gridWidth + (float)placeable.me.Properties.Placeable.gridLength) * 0.5f;
				// small decorations don't block spawning
				if (decorationSize <= 2.0f) {
					continue;
				}
				
				// Larger decorations block within half their average side plus one. A 4 by 4
				// decoration blocks within 3 units.
				colliderRadius = decorationSize * 0.5f + 1.0f;
			}
			else if(Util.HasTag(placeable.me.Properties.itemTags, ItemTags.Wall))
			{
				continue;
			}
		
			Vector3 center = placeable.me.GetCenterPosition();
			Vector3 offset = pos - center;
			
			float buildingMag = offset.sqrMagnitude;
			if(buildingMag <= colliderRadius * colliderRadius)
			{
				if(fogCamera != null)
				{
					fogCamera.ShowRadius(center, colliderRadius, colliderRadius <= 5.0f ? 0.8f : 2.0f);
				}
				
				if(placeable.isDecoration)
				{
					spawnZone.SetState(SpawnZone.SpawnState.TooCloseToDecoration);
					return SpawnZone.SpawnState.TooCloseToDecoration;
				}
				else
				{
					spawnZone.SetState(SpawnZone.SpawnState.TooCloseToBuilding);
					return SpawnZone.SpawnState.TooCloseToBuilding;
				}
			}
		}
		
		if(fogCamera != null)
		{
			fogCamera.HideRadius();
		}
		
		spawnZone.SetState(SpawnZone.SpawnState.Valid);
		return SpawnZone.SpawnState.Valid;
	}
	
	public ItemStaticProperties GetWallProperties(int level)
	{
		// Levels are 1-based. Any level below 1 maps to the first entry and anything past the end
		// maps to the last.
		level = Mathf.Clamp(level - 1, 0, this.wallProperties.Length - 1);
		return this.wallProperties[level];
	}
	
	public void HideClickTarget()
	{
		if(groundClickTarget != null)
		{
			groundClickTarget.HideAll();
		}
	}
	
	public void SetGroundTarget(Vector3 pos)
	{
		groundClickTarget.transform.position = pos;	
		groundClickTarget.ShowMove();
	}
	
	public void SetAttackTarget(ItemInstance target, bool attacking = true)
	{
		Mortal mortal = null;
		// Unhooks the reveal callback from the previous target before switching so it stops moving
		// the marker.
		if(curAttackTarget != null)
		{
			mortal = curAttackTarget.GetComponent<Mortal>();
		}
		if(mortal != null)
		{
			mortal.onReveal = null;
		}
		
		curAttackTarget = target;
		if(curAttackTarget == null)
		{
			HideClickTarget();
			return;
		}
		
		mortal = curAttackTarget.GetComponent<Mortal>();
		if(mortal != null)
		{
			mortal.onReveal = groundClickTarget.RevealTarget;
		}
		
		Placeable target_placeable = curAttackTarget.GetComponent<Placeable>();
		
		// The marker is shifted half a tile back and then to the footprint centre. A 3 by 3
		// building gives offset (1, -0.5, 2) and scale max(1.2, 1) = 1.2.
		Vector3 offsetPos = new Vector3(-0.5f, -0.5f, 0.5f);
		float attackScale = 1.0f;
		if (null != target_placeable) {
			float xSize = (float)target_placeable.gridWidth;
			float ySize = (float)target_placeable.gridLength;
			float tempScale = 0.2f * (xSize + ySize);
			attackScale = Mathf.Max(tempScale, 1.0f);
			
			offsetPos += new Vector3(xSize * 0.5f, 0.0f, ySize * 0.5f);
		} else {
			attackScale = curAttackTarget.GetBoundingRadius();
		}
		
		groundClickTarget.transform.position = target.transform.position + offsetPos;
		groundClickTarget.SetAttackScale(attackScale);
		groundClickTarget.ShowAttack(attacking);
		// Only mobile targets are followed; buildings keep a fixed marker.
		Transform followTransform = attacking && curAttackTarget.Properties.isMobile ? curAttackTarget.transform : null;
		groundClickTarget.FollowTarget(followTransform, offsetPos);
	}
	
	void Awake()
	{
		// In the editor (ExecuteInEditMode) no singleton is registered, but the grid is still
		// configured so gizmos and queries work.
		if (Application.isPlaying)
		{
			if(instance != null)
			{
				Error.Log("Tried to instantiate a second instance of singleton GridSpace, duplicates will be destroyed");
				// Removes only this component, leaving its GameObject in place.
				Destroy(this);
				return;
			}
			instance = this;
		}
		
		ResetGridSpace();
		
		// Subscribed once per live instance, so the marker clears when the targeted defender dies.
		Combat.Defenders.ItemKilled += this.OnDefenderDestroyed;
		
		this.gridNav = new GridNav();
		this.gridNav.heuristic = heuristic;
		if(flyingNavMesh != null)
		{
			this.flyingHeight = flyingNavMesh.position.y;
		}
		if(hiddenNavMesh != null)
		{
			this.hiddenHeight = hiddenNavMesh.position.y;
		}
		if(groundTroopNavmesh != null)
		{
			this.groundtroopHeight = groundTroopNavmesh.position.y;
		}
		
		if(Application.isPlaying)
		{
			GameObject clickTargetObj = Instantiate(this.clickTargetPrefab) as GameObject;
			clickTargetObj.transform.parent = this.gameObject.transform;
			clickTargetObj.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			this.clickTargetItemInstance = clickTargetObj.GetComponent<ItemInstance>();
			this.clickTargetItemInstance.FakeDeath();
			
			this.groundClickTarget = clickTargetObj.GetComponent<GroundClickTarget>();
			this.groundClickTarget.HideAll();
			
			this.spawnZone = Instantiate(spawnZonePrefab) as SpawnZone;
			this.spawnZone.SetVisibility(false);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		
		// Caps pathfinding to at most one dequeued request per frame so long searches are spread
		// across frames.
		int num_paths = Mathf.Min(this.pathQueue.Count, 1);
		if(num_paths > 0)
		{
			for(int i = 0; i < num_paths; ++i)
			{
				this.ProcessPathfindingQueue();
			}
		}
	}

	public void ResetFogOfWar()
	{
		if (this.fogOfWar != null)
		{
			float width = 10.0f; // war baugh fog width
			this.fogOfWar.transform.localScale = new Vector3(width, 1.0f, width);
		}
	}
		
	public void ShowFogOfWar(bool show)
	{
		if (this.fogOfWar != null)
		{	
			// In the editor, a development setting can block any fog change.
			if (!(Application.isEditor && DevelopmentSettings.getConfigurationBooleanSetting("DISABLE_FOG_OF_WAR")))
			{
				this.fogOfWar.SetActive(show);
			}
		}
	}
}
