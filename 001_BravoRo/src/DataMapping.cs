using System;

/// <summary>
/// A key and the data it maps to, as set in the inspector (lists of mappings are searched by key).
/// </summary>
[Serializable]
public class DataMapping<TKey, TData>
{
	public TKey key;
	public TData data;
}
