using System;

/// <summary>
/// Leaves a column out of the INSERT statements DatabaseHelper builds; the column is still mapped.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class SkipBuildAttribute : Attribute
{
}
