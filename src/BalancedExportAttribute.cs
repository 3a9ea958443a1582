using System;

/// <summary>
/// Marks a definition class, or a list field of one, whose rows take part in the balance data.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
public class BalancedExportAttribute : Attribute
{
}
