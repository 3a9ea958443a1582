// Maintains information about a portion of the grid.
using UnityEngine;
using System;

[System.Serializable]
public class GridIndex
{
    public SerializableInt col;
    public SerializableInt row;

    /// <summary>
    /// Fresh values rather than nulls, so Equals and GetHashCode can read col and row without a
    /// null check.
    /// </summary>
    public GridIndex()
    {
        col = new SerializableInt();
        row = new SerializableInt();
    }

    public GridIndex(int c, int r)
    {
        col = (SerializableInt)c;
        row = (SerializableInt)r;
    }

    public override bool Equals(object obj)
    {
        GridIndex i = obj as GridIndex;
        if (!ReferenceEquals(i, null))
            return Equals(i);
        return false;
    }
    /// <summary>
    /// Compares the Current values of col and row, not the SerializableInt references, so two
    /// separately built indices for the same cell are equal.
    /// </summary>
    public bool Equals(GridIndex right)
    {
        if (ReferenceEquals(right, null))
            return false;
        return col.Current== right.col.Current 
            && row.Current == right.row.Current;
    }

    public override int GetHashCode()
    {
        // The hash comes from the GridSpace singleton, so it must exist before an index is hashed,
        // such as when used as a dictionary key.
        return GridSpace.Instance.GetLinearIndex(col, row);
    }

    public override string ToString()
    {
        return "[" + col + "," + row + "]";
    }

    public static bool operator ==(GridIndex left, GridIndex right)
    {
        // ReferenceEquals avoids calling this operator recursively: two nulls are equal, and a
        // null left with a non-null right is not.
        if (ReferenceEquals(left, null))
            return ReferenceEquals(right, null);
        return left.Equals(right);
    }

    public static bool operator !=(GridIndex left, GridIndex right)
    { return !(left == right); }
}
