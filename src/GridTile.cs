using UnityEngine;

/// <summary>
/// One cell of the GridSpace: where it is, its draw depth and the placeable on it.
/// isPlaceable is 0 when not owned, 1 for a saved expansion, 2 for a temporary one.
/// </summary>
public class GridTile
{
    public GridIndex gridIndex;
    public Vector3 pos;
    public Vector3 center;
    public float depth;
    public Placeable obj;
    public int isPlaceable;
}
