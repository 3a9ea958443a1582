// A* path finding through a grid.
using UnityEngine;
using System.Collections.Generic;

public enum GridDirection
{
    Right       = 0,
    DownRight   = 1,
    Down        = 2,
    DownLeft    = 3,
    Left        = 4,
    UpLeft      = 5,
    Up          = 6,
    UpRight     = 7
}

public class GridNav
{
    Dictionary<int, AStarNode>  nodeGrid = new Dictionary<int, AStarNode>();
    List<AStarNode>             closedList = new List<AStarNode>();
    private const int           MAX_PATH_ITERATION = 400;

    AStarNode[]                 openList;
    int                         numOpenNodes;
    bool                        foundPath;
    bool                        pathTooLong;
    Placeable                   wallObstruction;
    static GridDirection[]      gridDirections = System.Enum.GetValues(typeof(GridDirection)) as GridDirection[];
    static int                  pathCount = 0;
    public Heuristic            heuristic = Heuristic.Euclidean;
    public bool                 cutCorners = false;
    static Vector3              pathWidthAdjust = new Vector3(0.5f, 0f, 0.5f) ;
    public bool                 pathWasTooLong { get { return pathTooLong; } }
    public Placeable            wallInMyWay { get { return wallObstruction; } }

    // Call this to reset the variables used
    public void FlushPath()
    {
        pathTooLong = false;
        wallObstruction = null;
    }

    // Grid Validation Functions
    static bool TileHasObject(Vector3 pos, out Placeable theObject, Placeable excluding = null)
    {
        theObject = null;
        GridTile tile = GridSpace.Instance.GetGridTile(pos);
        if(tile != null && tile.obj != null && tile.obj != excluding && !GridSpace.Instance.IsTileOnBuffer(tile, 0))
        {
            theObject = tile.obj;
            return true;
        }
        return false;
    }
    bool TileHasThisObject(Vector3 pos, Placeable obj)
    {
        GridTile tile = GridSpace.Instance.GetGridTile(pos);
        if (tile != null && tile.obj != null && tile.obj == obj )
        {
            return true;
        }
        return false;
    }

    // Check a line between a given start and end position for a given obstruction type
    // If wallsOnly is true then only objects with the Wall tag will be checked for
    public static bool CheckForObstruction(Vector3 startPos, Vector3 endPos, bool wallsOnly, Placeable excluding, out Placeable obstruction)
    {
        obstruction = null;
        /*
        If we compare tiles rather than the current position we end up checking a lot of 
        squares that we don't need to. This is because position might be in the middle of a tile
        so we micro-iterate with a smaller step-distance.
        When it's going to check the tile we do so in a + schema rather than just the actual tile so we 
        can figure out a path width later
        */
        Vector3 step = endPos - startPos;
        // Samples every half unit along the line, so a 3.7 long line gives floor(3.7)*2 = 6 steps
        // at 0, 0.5 ... 3.0; the last part beyond that is not sampled.
        int numIterations = Mathf.FloorToInt(step.magnitude)*2;
        step.Normalize();
        GridTile lastCheckedTile = null;

        for (int i = 0; i <= numIterations; ++i)
        {
            Vector3 pos = startPos + step * i * 0.5f;

            GridTile tile = GridSpace.Instance.GetGridTile(pos);
            // The same tile is tested only once even though several half-unit samples fall inside
            // it.
            if (tile != lastCheckedTile)
            {
                lastCheckedTile = tile;
                Placeable anObject = null;
                // Checks the tile and its four straight neighbours so that an object one tile off
                // the line still counts, which leaves room for the path width.
                if (TileHasObject(pos, out anObject, excluding)
                    || TileHasObject(pos + new Vector3(1, 0, 0), out anObject, excluding)
                    || TileHasObject(pos + new Vector3(-1, 0, 0), out anObject, excluding)
                    || TileHasObject(pos + new Vector3(0, 0, 1), out anObject, excluding)
                    || TileHasObject(pos + new Vector3(0, 0, -1), out anObject, excluding))
                {
                    // Objects found in the first three samples (within about one unit of the
                    // start) are ignored, so something the agent stands against does not block the
                    // line.
                    if (i > 2)
                    {
                        if (anObject != null && !anObject.me.IsDead)
                        {
                            if (!wallsOnly || Util.HasTag(anObject.me.Properties.itemTags, ItemTags.Wall))
                            {
                                obstruction = anObject;
                                return true;
                            }
                        }
                    }
                }
            }

        }
        return false;
    }

    // Generate a path of waypoints to traverse - if destination is occupied it will instead 
    // end at an adjacent space within the path width.
    public List<Vector3> GeneratePath(Mobile mobileAgent, GridIndex startIndex, GridIndex endIndex, int pathWidth)
    {
        pathTooLong = false;
        wallObstruction = null;

        if (pathWidth > 1)
        {
            // Any width above one is treated as three; the retry loop below then lowers it to two
            // before giving up.
            pathWidth = 3;
        }
        bool lastTarget = false;
        bool hasObstruction = false;
        List<Vector3> pathSuffix = null;

        Vector3 startInWorld = GridSpace.Instance.GetGridPos(startIndex, true) + Vector3.up;
        Vector3 endOfPathInWorld = GridSpace.Instance.GetGridPos(endIndex, true) + Vector3.up;

        // First check at the start of the path, if there is an object and it is less than an arms length away we 
        // should extend the path out a little to avoid issues with path generation indicating that the NPC is 'stuck'.
        Placeable foundObject,rightHereObj;
        if (TileHasObject(startInWorld, out foundObject))
        {
            rightHereObj = GridSpace.Instance.GetGridObject(startIndex);
            // Pushes outward from the centre of the object under the start tile, one unit per
            // step, until a free tile is reached or 50 steps have passed.
            Vector3 expectedDirection = (startInWorld - rightHereObj.me.GetCenterPosition());
            Vector3 startDirection = expectedDirection.normalized; 
            int count = 0;
            Vector3 nudged;
            do
            {
                count++;
                nudged = startInWorld + startDirection * count;
            } while (TileHasObject(nudged, out foundObject) && count < 50);
            // The original start is kept so it can be added back as the first waypoint when the
            // path is converted.
            pathSuffix = new List<Vector3>() { startInWorld };
            startInWorld = nudged;
            // Alter for following path creation
            startIndex = GridSpace.Instance.GetGridIndex(nudged);
            hasObstruction = true;
        }

        // if end of path occupied then it won't be traversable itself
        Placeable excludingObj = GridSpace.Instance.GetGridObject(endIndex); 
        if (CheckForObstruction(startInWorld, endOfPathInWorld, false,excludingObj, out foundObject))
        {
            hasObstruction = true;
            if(Util.HasTag(foundObject.me.Properties.itemTags,ItemTags.Wall) ||
                Util.HasTag(foundObject.me.Properties.itemTags, ItemTags.Barricade) )
            {
                wallObstruction = foundObject;
            }
        }

        // If there are no obstructions we already know the path - just return the start and end position
        if (!hasObstruction)
        {
            // A clear straight line needs no search, so only the two end points are returned.
            return new List<Vector3>() { startInWorld, endOfPathInWorld };
        }
        
        // If end of path is occupied we will stop at a walking distance away from our current target
        // since our generation ability is now limited by larger gap there is a slight penalty to movement
        // time because of my decision to reduce walking range by one.
        // Older research on the topic was done with actually A* pathing - which did force NPCs to also path
        // through small gaps - even when there was a wall in the way.
        if(hasObstruction)
        {
            // use stopping distance as indication on where to stop
            float releaseDistance = Util.GetStopDistance(mobileAgent, mobileAgent.me.CurrentTarget);
            do
            {
                foundPath = false;
                pathTooLong = false;
                StartNewPath(startIndex, endIndex);
                FindNextPathNode(endIndex, pathWidth, releaseDistance);

                // Couldn't find a path - still possible that path was obstructed by breakale objects
                if(!foundPath)
                {
                    // Only on the first failure with a wall or barricade blocking the line is the
                    // target swapped for a point three units from it on the agent's side, and that
                    // straight segment is returned at once.
                    if (wallObstruction != null && !lastTarget)
                    {
                        Vector3 objInWorld = GridSpace.Instance.GetGridPos(wallObstruction.gridIndex, true);
                        // new target should be 3 squares from the obstruction
                        endOfPathInWorld = objInWorld + (startInWorld - objInWorld).normalized*3;
                        endIndex = GridSpace.Instance.GetGridIndex(endOfPathInWorld);
                        // Target is going to be within the hit distance because of the radius
                        releaseDistance = 2;
                        lastTarget = true;
                        foundPath = true;
                        return new List<Vector3>() { startInWorld, endOfPathInWorld };
                    }
                    else
                        pathWidth--;
                }
            }
            while (!foundPath && pathWidth >= 2);

            // A search cut off by the iteration limit still yields a partial path to the last
            // closed node.
            if (foundPath || pathTooLong)
            {
                // if icloser node is still in the beginning or middle of list use it
                if (closedList.Count > 1 )
                {
                    // No need to keep this because we have a full path to walk
                    // if that path gets blocked we'll just need to make another
                    if (foundPath && !lastTarget)
                    {
                        // The remembered wall is cleared only when a full path was found around
                        // it; a partial path keeps it so the caller can attack it.
                        wallObstruction = null;
                    }
                    return ConvertPathToWaypoints(pathWidth, pathSuffix);
                }
            }
        }
        return null;
    }


    // Start a new path - flushing existing node states with new path id
    void StartNewPath(GridIndex startIndex, GridIndex endIndex)
    {
        // Raising the path id marks every node from earlier searches as unvisited without clearing
        // the node dictionary.
        pathCount++;
        closedList.Clear();

        AStarNode startNode = GetGridNode(startIndex.col, startIndex.row);
        startNode.parent = null;
        startNode.g = 0;
        startNode.h = GetEstimatedCost(startNode, GetGridNode(endIndex.col, endIndex.row));
        startNode.f = startNode.g + startNode.h;
        startNode.closed = false;
        startNode.pathID = pathCount;

        if(openList == null)
        {
            // start at 1 and use as max since it's the length in data
            openList = new AStarNode[GridSpace.Instance.NumCols * GridSpace.Instance.NumRows + 1];
        }
        openList[1] = startNode;
        numOpenNodes = 1;
    }

    // step through grid spaces (as nodes) until a path is resolved
    void FindNextPathNode(GridIndex endIndex, int pathWidth, float stopDistance)
    {
        AStarNode endNode = GetGridNode(endIndex.col, endIndex.row);
        int numCycles = MAX_PATH_ITERATION;
        foundPath = false;
        pathTooLong = false;

        do
        {
            numCycles--;

            // Hitting the limit of 400 pops ends the search and flags the path as too long rather
            // than failed.
            if (numCycles <= 0)
            {
                pathTooLong = true;
                break;
            }
            
            if (numOpenNodes <= 0)
            {
                break;
            }

            // Get cheapest node from the open list
            AStarNode cheapestOpenNode = PopCheapestOpenNode();
            if (cheapestOpenNode == null)
                break;

            cheapestOpenNode.closed = true;
            closedList.Add(cheapestOpenNode);

            if (IsAtDestination(cheapestOpenNode, endNode, endIndex, pathWidth, stopDistance))
            {
                //If we found our destination, then we're done!
                foundPath = true;
                break;
            }

            // Update the adjacent nodes
            for (int i = 0; i < gridDirections.Length; ++i)
            {
                GridDirection dir = gridDirections[i];

                // if skipping cutcorners still check if adjacent corners are empty
                if (!cutCorners && IsNodeAroundCorner(cheapestOpenNode, dir))
                    continue;

                
                AStarNode adjNode = GetAdjacentNode(cheapestOpenNode, dir);

                // if tile is empty - detect if we will create an entranceway too small with path width
                if (!IsTileEmpty(adjNode))
                {                
                    // if not (walkable or an intended target - doesn't matter 
                    if( endNode.tile == null || adjNode.tile.obj != endNode.tile.obj )
                        continue;
                }
                else
                {
                    // With a wide path, a free tile next to anything occupied is skipped unless it
                    // is next to the end node, which keeps gaps narrower than the width closed.
                    if(pathWidth > 1 && IsNodeAdjacentToAnything(adjNode, pathWidth))
                    {
                        if(!IsNodeAdjacentTo(adjNode, endNode, pathWidth))
                        {
                            continue;
                        }
                    }
                }

                // Each node is adopted only once per search; a cheaper route found later does not
                // update its parent or cost.
                if (adjNode.pathID != pathCount)
                {
                    // not visited yet in this cycle
                    // adopt this node (parent, cost, etc then visit)
                    adjNode.parent = cheapestOpenNode;
                    adjNode.g = cheapestOpenNode.g + GetMovementCost(cheapestOpenNode, dir);
                    adjNode.h = GetEstimatedCost(adjNode, endNode);
                    adjNode.f = adjNode.g + adjNode.h;
                    adjNode.closed = false;
                    adjNode.pathID = pathCount;
                    AddToOpenList(adjNode);
                }
            }
        }
        while (!foundPath);
    }
    
    bool IsAtDestination(AStarNode curNode, AStarNode endNode, GridIndex endIndex, int pathWidth, float stopDistance)
    {
        // check if completely the same node
        if (curNode.gridIndex == endIndex)
        {
            return true;
        }

        // stop distance check - getting close enough to target
        if (endNode.tile != null && endNode.tile.obj != null)
        {
            // if the same object / tile
            if (curNode.tile != null && curNode.tile.obj == endNode.tile.obj)
            {
                return true;
            }
            // The Euclidean estimate is a squared distance times 100, so multiplying by 0.01 gives
            // a squared distance in world units that is compared with 0.7 of the stop distance.
            float distance = GetEstimatedCost(curNode, endNode) * 0.01f;

            if (distance < stopDistance * 0.7f)
            {
                return true;
            }
        }
           
        if (IsNodeAdjacentTo(curNode, endNode, pathWidth))
        {
            return true;
        }
        return false;
    }

    // Convert closed listed into a list of scene positions - so it can be followed by the target
    List<Vector3> ConvertPathToWaypoints(int pathWidth, List<Vector3> patch)
    {
        List<Vector3> path = new List<Vector3>();

        // The last closed node is where the search ended, either the destination or the furthest
        // node reached before the limit.
        AStarNode curNode = closedList[closedList.Count - 1];

        // Go through the closed list backwards - following each node's parent back to the end
        // we will then reverse the order of our waypoints.
        do
        {
            Vector3 inWorld = GridSpace.Instance.GetGridPos(curNode.gridIndex, false) + pathWidthAdjust;
            // if path width is 2 nudge it for better visual result
            if (pathWidth == 2)
                inWorld += pathWidthAdjust;
            path.Add(inWorld);
            curNode = curNode.parent;
        }
        while (curNode != null);

        if(patch != null)
        {
            if (patch.Count == 1)
                path.Add(patch[0]);
            else if(patch.Count > 1)
            {
                patch.Reverse();
                path.AddRange(patch);
            }
        }

        // Nodes were collected from the end back to the start, so reversing puts the start first
        // and the nudged-out origin ahead of it.
        path.Reverse();

        return path;
    }
	
    // Use magnitude of estimate to determine distance
    int GetMovementCost(AStarNode parent, GridDirection dir)
    {
        if (dir == GridDirection.DownLeft ||
            dir == GridDirection.DownRight ||
            dir == GridDirection.UpLeft ||
            dir == GridDirection.UpRight)
        {
            // Diagonal steps cost 141 and straight steps 100, about the square root of two in
            // integer hundredths.
            return 141; //141=Ceil(100*1.4141);
        }
        return 100;
    }
	
    public int GetEstimatedCost(AStarNode startNode, AStarNode endNode)
    {
        int cost = 0;

        switch (heuristic)
        {
            case Heuristic.Manhattan:
                //manhattan distance=|dx|+|dy|
                int dxM = Mathf.Abs(endNode.gridIndex.col - startNode.gridIndex.col);
                int dyM = Mathf.Abs(endNode.gridIndex.row - startNode.gridIndex.row);

                cost = (dyM + dxM) * 100;
                break;

            case Heuristic.Diagonal:
                //diagonal distance=1.0*max(|dx|,|dy|)+ (1.4141-2*1.0)* min(|dx|,|dy|) 
                int dxD = Mathf.Abs(endNode.gridIndex.col - startNode.gridIndex.col);
                int dyD = Mathf.Abs(endNode.gridIndex.row - startNode.gridIndex.row);
                int smallerD = Mathf.Min(dyD, dxD);
                int bothD = dyD + dxD;
                // For dx=3, dy=1 this gives 1*141 + (4-2)*100 = 341.
                cost = smallerD * 141 + (bothD - 2 * smallerD) * 100;
                break;

            case Heuristic.Euclidean:
                //euclidean distance=sqrt(dx^2+dy^2)
                Vector3 startPos = GridSpace.Instance.GetGridPos(startNode.gridIndex, true);
                Vector3 endPos = GridSpace.Instance.GetGridPos(endNode.gridIndex, true);
                Vector3 d = (endPos - startPos);
                // This is the squared distance, not the distance; for two tiles apart in world
                // units it gives 400, not 200.
                cost = (int)(d.sqrMagnitude * 100);
                break;
        }
        return cost;
    }
    
    void AddToOpenList(AStarNode node)
    {
        numOpenNodes++;
        int pos = numOpenNodes;

        openList[pos] = node;
        while (pos != 1)
        {
            // Sifts the new node up while its f is not above its parent's, so ties move toward the
            // root.
            int parentPos = Mathf.FloorToInt(pos / 2);
            if (openList[pos].f <= openList[parentPos].f)
            {
                AStarNode temp = openList[parentPos];
                openList[parentPos] = openList[pos];
                openList[pos] = temp;

                pos = parentPos;
            }
            else
            {
                break;
            }
        }
    }

    AStarNode PopCheapestOpenNode()
    {
        // Callers check numOpenNodes first; an empty heap here would return a stale slot.
        AStarNode toReturn = openList[1];
        // The last heap entry moves to the root and is sifted down, swapping with the smaller
        // child each time.
        openList[1] = openList[numOpenNodes];
        numOpenNodes--;

        int pos = 1;
        int size = numOpenNodes;
        do
        {
            int curPos = pos;
            int leftPos = 2 * pos;
            if (leftPos <= size && openList[pos].f >= openList[leftPos].f)
            {
                pos = leftPos;
            }

            int rightPos = leftPos + 1;
            if (rightPos <= size && openList[pos].f >= openList[rightPos].f)
            {
                pos = rightPos;
            }

            if (pos != curPos)
            {
                AStarNode temp = openList[pos];
                openList[pos] = openList[curPos];
                openList[curPos] = temp;
            }
            else
            {
                break;
            }
        }
        while (pos <= size);

        return toReturn;
    }

    // check if a node tile is empty
    bool IsTileEmpty(AStarNode node)
    {
        // vacuosity in world always empty
        if(node.tile == null || node.tile.obj == null)
        {
            return true;
        }

        // not empty if a barricade and it's not too small for a mobile agent to path around
        if (Util.HasTag(node.tile.obj.me.Properties.itemTags, ItemTags.Barricade))
        {
            // we check our path because we need to know that wasn't explicitly going to this node
            return false;
        }

        // check each wall/buffer
        if (GridSpace.Instance.IsTileOnBufferCol(node.tile, 0)
            || GridSpace.Instance.IsTileOnBufferRow(node.tile, 0) )
        {           
            return true;
        }

        // default not empty
        return false;
    }

    // Check if a node is directly adjacent to another node - will include paths width adjustment - but will ignore corners
    bool IsNodeAdjacentTo(AStarNode node, AStarNode adjacentNode, int pathWidth)
    {
        bool isAdjacent = false;
        // A width of two checks only Down, DownLeft and Left; any other width checks all eight
        // directions.
        int start = pathWidth == 2 ? 2 : 0;
        int end = pathWidth == 2 ? 4 : gridDirections.Length - 1;

        for (int dir = start; dir <= end; ++dir)
        {
            AStarNode potentialNode = GetAdjacentNode(node, (GridDirection)dir);
            // straight up reference comparison OR tile-reference in case of barricade etc
            if (potentialNode == adjacentNode || (potentialNode.tile != null && potentialNode.tile.obj != null
                && adjacentNode.tile != null && potentialNode.tile.obj == adjacentNode.tile.obj) )
            {
                isAdjacent = true;
                break;
            }
        }
        return isAdjacent;
    }

    bool IsNodeAdjacentToAnything(AStarNode node, int pathWidth)
    {
        bool isAdjacent = false; // assume no
        int start = pathWidth == 2 ? 2 : 0;
        int end = pathWidth == 2 ? 4 : gridDirections.Length - 1;

        for (int dir = start; dir <= end; ++dir)
        {
            AStarNode potentialNode = GetAdjacentNode(node, (GridDirection)dir);
            if (!IsTileEmpty(potentialNode))
            {
                isAdjacent = true;
                break;
            }
        }
        return isAdjacent;
    }

    bool IsNodeAroundCorner(AStarNode node, GridDirection dir)
    {
        bool aroundCorner = false;
        // Only diagonal moves are tested; a diagonal is refused when either straight neighbour it
        // passes between is blocked.
        switch(dir)
        {
            case GridDirection.DownRight:
                if (!IsTileEmpty(GetAdjacentNode(node, GridDirection.Down)))
                {
                    aroundCorner = true;
                }
                else if(!IsTileEmpty(GetAdjacentNode(node, GridDirection.Right)))
                {
                    aroundCorner = true;
                }
                break;
            case GridDirection.DownLeft:
                if (!IsTileEmpty(GetAdjacentNode(node, GridDirection.Down)))
                {
                    aroundCorner = true;
                }
                else if (!IsTileEmpty(GetAdjacentNode(node, GridDirection.Left)))
                {
                    aroundCorner = true;
                }
                break;
            case GridDirection.UpRight:
                if (!IsTileEmpty(GetAdjacentNode(node, GridDirection.Up)))
                {
                    aroundCorner = true;
                }
                else if (!IsTileEmpty(GetAdjacentNode(node, GridDirection.Right)))
                {
                    aroundCorner = true;
                }
                break;
            case GridDirection.UpLeft:
                if (!IsTileEmpty(GetAdjacentNode(node, GridDirection.Up)))
                {
                    aroundCorner = true;
                }
                else if (!IsTileEmpty(GetAdjacentNode(node, GridDirection.Left)))
                {
                    aroundCorner = true;
                }
                break;
        }
        return aroundCorner;
    }

    AStarNode GetAdjacentNode(AStarNode node, GridDirection dir)
    {
        GridIndex gridIndex = node.gridIndex;
        switch (dir)
        {
            case GridDirection.Right:
                gridIndex = new GridIndex(node.gridIndex.col + 1, node.gridIndex.row);
                break;
            case GridDirection.DownRight:
                gridIndex = new GridIndex(node.gridIndex.col + 1, node.gridIndex.row + 1);
                break;
            case GridDirection.Down:
                gridIndex = new GridIndex(node.gridIndex.col, node.gridIndex.row + 1);
                break;
            case GridDirection.DownLeft:
                gridIndex = new GridIndex(node.gridIndex.col - 1, node.gridIndex.row + 1);
                break;
            case GridDirection.Left:
                gridIndex = new GridIndex(node.gridIndex.col - 1, node.gridIndex.row);
                break;
            case GridDirection.UpLeft:
                gridIndex = new GridIndex(node.gridIndex.col - 1, node.gridIndex.row - 1);
                break;
            case GridDirection.Up:
                gridIndex = new GridIndex(node.gridIndex.col, node.gridIndex.row - 1);
                break;
            case GridDirection.UpRight:
                gridIndex = new GridIndex(node.gridIndex.col + 1, node.gridIndex.row - 1);
                break;
        }

        return GetGridNode(gridIndex.col, gridIndex.row);
    }

    public AStarNode GetGridNode(int col, int row)
    {
        int index = GridSpace.Instance.GetLinearIndex(col, row);
        AStarNode node;
        // Nodes are created on first use and kept across searches; their state is reset by the
        // path id, not removed. Their tile is looked up each time, as each map makes new tiles.
        if (!nodeGrid.TryGetValue(index, out node))
        {
            node = new AStarNode(col, row);
            nodeGrid[index] = node;
        }
        GridSpace.Instance.TryGetGridTile(col, row, out node.tile);
        return node;
    }
}
