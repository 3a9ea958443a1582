/*
 * Holds one grid cell's search state: grid index, looked-up tile, parent link, g/h/f values,
 * closed flag and path id.
 */
using UnityEngine;

public class AStarNode
{
    public AStarNode parent = null;
	public GridIndex gridIndex;
	public GridTile tile;
    public int g, h, f = 0;
    public bool closed = false;
    public int pathID;

    public AStarNode(int col, int row)
    {
		this.gridIndex = new GridIndex(col, row);
		GridSpace.Instance.TryGetGridTile(col, row, out tile);
    }
}
