using System;

/// <summary>
/// Marks a field as a balance-data column. The IsUnique column keys the rows; ArrayLength is the
/// length of an array column.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class BalancedAttribute : Attribute
{
	public string ColumnKey { get; private set; }
	public bool IsUnique { get; set; }
	public int ArrayLength { get; set; }

	public BalancedAttribute(string columnKey)
	{
		ColumnKey = columnKey;
	}
}
