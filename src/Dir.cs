/// <summary>
/// Directions on TileTerrain's vertex grid; kept as ints because the terrain code loops over 1..4.
/// </summary>
public static class Dir
{
    public const int U = 1;
    public const int R = 2;
    public const int D = 3;
    public const int L = 4;
}
