using System;

/// <summary>
/// Marks the bool that switches a block of balanced fields on; a block whose flag is false is not balanced.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class BalancedConditionAttribute : Attribute
{
}
