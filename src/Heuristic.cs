/// <summary>
/// Names three distance measures: Manhattan, diagonal and Euclidean.
/// </summary>
public enum Heuristic
{
    Manhattan,
    Diagonal,
    Euclidean
}
