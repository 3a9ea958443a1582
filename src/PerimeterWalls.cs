using System.Collections.Generic;

public class PerimeterWalls
{
	public PerimeterWalls()
	{
	}
	
	/// <summary>
	/// Remove the current walls and place new ones based on the level of the Command Center
	/// Used when Command Center is leveled up and we need to draw higher level walls
	/// </summary>
	public static void SyncWallsToCommandCenterLevel()
	{
		int cmdCenterLevel = GetCommandCenterLevel();
		var wallProps = GridSpace.Instance.GetWallProperties(cmdCenterLevel);
		// Captured before the loop because each matching wall is removed and a new one placed, so
		// the live count changes while iterating.
		int wallCount = GridSpace.Instance.GridObjects.Count;
		// Walks backwards so that removing an object does not shift the indices still to be
		// visited.
		for (int i = wallCount- 1; i >= 0; i--)
		{
			var wall = GridSpace.Instance.GridObjects[i];
			if (Util.HasTag(wall.me.Properties.itemTags, ItemTags.Wall))
			{
				// The index must be read before RemoveFromGrid, because the replacement is placed
				// at this same spot.
				GridIndex wallIndex = wall.gridIndex;
				// remove wall
				GridSpace.Instance.RemoveFromGrid(wall);
				UnityEngine.Object.Destroy(wall.gameObject);
				
				// replace at same index with the new wall
				ItemInstance wallInstance = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(wallProps, EquipmentHelper.getActiveEquipment(), ArmyName.Defenders);
				// If the wall instance cannot be created, the old wall is already gone and the
				// tile is left empty.
				if (wallInstance != null && wallInstance.placeable != null)
				{
					GridSpace.Instance.PlaceOnGrid(wallInstance.placeable, wallIndex);
				}
			}
		}
	}
	
	/// <summary>
	/// Generate perimeter walls around base expansions
	/// </summary>
	/// <param name="mapDataToLoad"> List of SerializedItemInstances representing save file </param>
	/// <param name="activeEquipment"> equipment used when creating the wall instances </param>
	/// <param name="inReplay"> whether the walls are created for a replay </param>
	public static void GenerateWalls(List<SerializedItemInstance> mapDataToLoad, List<EquipmentStaticProperties> activeEquipment, bool inReplay)
	{
		ItemStaticProperties wallProps = null;
		// Expansions are grouped by their static properties so each group can read its grid width
		// and length from that shared key.
		var expansionStaticProps = new Dictionary<ItemStaticProperties, List<SerializedItemInstance>>();

		// populate our dictionaries of static props -> serialized instances
		foreach( var item in mapDataToLoad)
		{
			ItemStaticProperties staticProp;
			
			// Items with no type ID, or one missing from the static property dictionary, are
			// skipped rather than failing the whole load.
			if (string.IsNullOrEmpty(item.itemTypeIDString) ||
			    !Model.dictionaryOfStaticProperties.TryGetValue(item.itemTypeIDString, out staticProp))
			{
				continue;
			}

			if (Util.HasTag(staticProp.itemTags, ItemTags.BaseExpansion))
			{
				// if it doesn't exist, create a new list, add the serialized instance then update dictionary
				List<SerializedItemInstance> expansionList;
				if (!expansionStaticProps.TryGetValue(staticProp, out expansionList))
				{
					expansionList = new List<SerializedItemInstance>();
				}
				
				expansionList.Add(item);
				// Written back on every item; this is only needed the first time, when the list
				// was just created.
				expansionStaticProps[staticProp] = expansionList;
			}
			else if (Util.HasTag(staticProp.itemTags, ItemTags.CommandCenter))
			{
				int wallLevel = staticProp.upgradeVersionNumber;
				// if command center has been built use it's static property number for wall level
				if(! item.hasBeenBuilt)
				{
					// if it hasn't been built, use the previous levels wall property
					// this will account for the fact that by the time this is called,
					// the command center might be at the next level but hasn't completed its construction
					wallLevel--;
				}

				// When there are several command centers, the last one in the save data decides
				// the wall level.
				wallProps = GridSpace.Instance.GetWallProperties(wallLevel);
			}			
		}
		
		// If there were no command centers in the map file set wall level to 1
		if (wallProps == null)
		{
			// A map with no command center falls back to level 1 walls; if even those are missing,
			// no walls are placed at all.
			wallProps = GridSpace.Instance.GetWallProperties(1);
			
			if (wallProps == null)
			{
				Warning.Log("Failed to load perimeter walls!");
				return;
			}
		}
	
		// iterate over each static property and create permimeter walls around all instances of them
		foreach (KeyValuePair<ItemStaticProperties, List<SerializedItemInstance>> entry in expansionStaticProps)
		{
			foreach (SerializedItemInstance expansion in entry.Value)
			{
				PlaceWallsAroundExpansion(wallProps, (int)expansion.gridIndex.col, (int)expansion.gridIndex.row, entry.Key.Placeable.gridWidth, entry.Key.Placeable.gridLength, activeEquipment, inReplay);
			}
		}

		
		// this is our constant start grid index plus the constant gridsize of the expansion. If someone wants to
		// make the expansion size controlled by a variable they should pass it in as an argument here
		GridIndex startIndex = GridSpace.Instance.GetExpansionStartIndex();
		// The starting area is always walled as a 50 by 50 block from the expansion start index,
		// in addition to the saved expansions.
		PlaceWallsAroundExpansion(wallProps, (int)startIndex.col, (int)startIndex.row, 50, 50, activeEquipment, inReplay);
	}

	/// <summary>
	/// After we've placed a new base expansion, Add a perimeter wall around the expansion and update existing wall.
	/// Walls are never deleted; always build a wall on top of the old ones.
	/// </summary>
	public static void GenerateWallsAroundExpansion(int expansionCol, int expansionRow, int expansionWidth, int expansionLength, List<EquipmentStaticProperties> activeEquipment, bool inReplay)
	{
		// Reads the level from the live grid, not from save data, so a command center still under
		// construction gives one level lower.
		int cmdCenterLevel = GetCommandCenterLevel();
		var wallProps = GridSpace.Instance.GetWallProperties(cmdCenterLevel);

		// place walls around the expansion
		PlaceWallsAroundExpansion(wallProps, expansionCol, expansionRow, expansionWidth, expansionLength, activeEquipment, inReplay, true);

		// iterate over every object in the expansion and set it to hasBeenBuilt = true
		// so that it will render in its final state, without construction models
		// instantiated atomically, thus not calling onBuildComplete()
		for (int i = expansionCol; i <= expansionCol + expansionWidth; i++)
		{
			for (int j = expansionRow; j <= expansionRow + expansionLength; j++)
			{
				Placeable obj = GridSpace.Instance.GetGridObject(i,j);
				if (obj != null && Util.HasTag(obj.me.Properties.itemTags, ItemTags.Decoration))
				{
					// Only decorations are marked as built; other objects inside the expansion
					// keep their construction state.
					SerializedItemInstance seri = obj.me.getSerializedVersion();
					seri.hasBeenBuilt = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Check if the space where the wall will be place does not intersect an expansion or
	/// another wall.  If it is in bounds then place the wall.
	/// </summary>
	/// <param name="wallProps"> the properties of the wall to place </param>
	/// <param name="expansion"> expansion data </param>
	static void PlaceWallsAroundExpansion(ItemStaticProperties wallProps, SerializedItemInstance expansion, int expansionWidth, int expansionLength, List<EquipmentStaticProperties> activeEquipment, bool inReplay, bool replace = false)
	{
		PlaceWallsAroundExpansion(wallProps, (int)expansion.gridIndex.col, (int)expansion.gridIndex.row, expansionWidth, expansionLength, activeEquipment, inReplay, replace);
	}

	static void PlaceWallsAroundExpansion(ItemStaticProperties wallProps, int expansionCol, int expansionRow, int expansionWidth, int expansionLength, List<EquipmentStaticProperties> activeEquipment, bool inReplay, bool replace = false)
	{
		// if we are replacing walls, we have to remove the expansion walls first before iterating over the wall perimeter because the perimeter
		// checks for "place-ability" by checking grid objects against the expansion ones
		if(replace)
		{
			// Clears the first and last rows inside the expansion. For example, with row 10 and
			// length 5, rows 10 and 14 are cleared.
			for (int i = expansionCol; i <= expansionCol + expansionWidth; i++)
			{
				RemoveWallAtGridIndex(i, expansionRow);
				RemoveWallAtGridIndex(i, (expansionRow + expansionLength - 1));
			}
			
			// Clears the first and last columns inside the expansion. For example, with col 20 and
			// width 5, columns 20 and 24 are cleared.
			for (int i = expansionRow; i <= expansionRow + expansionLength; i++)
			{
				RemoveWallAtGridIndex(expansionCol, i);
				RemoveWallAtGridIndex((expansionCol + expansionWidth - 1), i);
			}
		}
		// top left corner 
		int startCol = expansionCol - 1;
		// top right corner 
		int endCol = expansionCol + expansionWidth;
		// top left row 
		int startRow = expansionRow - 1;
		// bottom right corner
		int	endRow = expansionRow + expansionLength;
		
		// iterate along the top and bottom walls
		for (int i = startCol; i <= endCol; i++)
		{
			PlaceWallAtGridIndex(wallProps, i, startRow, activeEquipment, inReplay);
			PlaceWallAtGridIndex(wallProps, i, endRow, activeEquipment, inReplay);
		}
		
		// iterate along the left and right walls
		for (int i = startRow; i <= endRow; i++)
		{
			PlaceWallAtGridIndex(wallProps, startCol, i, activeEquipment, inReplay);
			PlaceWallAtGridIndex(wallProps, endCol, i, activeEquipment, inReplay);
		}
	}

	
	/// <summary>
	/// Used for removing walls ie. created pre 3.24 when headquarters was near a wall
	/// </summary>
	static void RemoveWallAtGridIndex(int col, int row)
	{
		var tile = GridSpace.Instance.GetGridTile(col, row);
		if(tile != null)
		{
			// A wall is only removed where the index is no longer expandable.
			if(!GridSpace.Instance.IsExpandableGridIndex(col, row, true, null))
			{
				if(tile.obj != null)
				{
					if (Util.HasTag(tile.obj.me.Properties.itemTags, ItemTags.Wall))
					{
						var wall = tile.obj;
						GridSpace.Instance.RemoveFromGrid(wall);
						UnityEngine.Object.Destroy(wall.gameObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// PLaces a wall at the grid index if it is valid; otherwise skip
	/// </summary>
	static void PlaceWallAtGridIndex(ItemStaticProperties wallProps, int col, int row, List<EquipmentStaticProperties> activeEquipment, bool inReplay)
	{
		// check if we aren't in an expansion and are not on a road
		if (GridSpace.Instance.IsExpandableGridIndex(col, row, false, null) 
		    && !TileTerrain.Instance.IsRoadAt( GridSpace.Instance.GetGridPos( col, row, false )))
		{
			// if there is already a wall here then return
			Placeable obj = GridSpace.Instance.GetGridObject(col, row);
			// Any occupant blocks placement, not only a wall, so buildings on the ring are never
			// overwritten.
			if (obj != null)
			{
				return;
			}
			
			ItemInstance wallInstance = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(wallProps, activeEquipment, ArmyName.Defenders, inReplay);
			if (wallInstance != null && wallInstance.placeable != null)
			{
				GridSpace.Instance.PlaceOnGrid(wallInstance.placeable, col, row);
			}
		}		
	}

	/// <summary>
	/// Returns the level of the first Command Center on the grid (one less while it is under construction).
	/// </summary>
	private static int GetCommandCenterLevel()
	{
		// With no command center on the grid, the level stays 1.
		int commandCenterLevel = 1; //if they're new, default wall level to 1
		
		foreach (var thingOnGrid in GridSpace.Instance.GridObjects) 
		{
			if (Util.HasTag(thingOnGrid.me.Properties.itemTags, ItemTags.CommandCenter))
			{
				commandCenterLevel = thingOnGrid.me.Properties.upgradeVersionNumber;
				
				// if it has a buildable component and is being built the level is 1 less
				if (thingOnGrid.me.buildable != null && thingOnGrid.me.buildable.IsUnderConstruction())
				{
					// Clamped so that a level 1 command center under construction never yields
					// level 0.
					commandCenterLevel = UnityEngine.Mathf.Max(commandCenterLevel - 1, 1);
				}
				
				// Only the first command center found counts.
				break;
			}
		}
		
		return commandCenterLevel;
	}
}
