using System;
using System.Collections.Generic;

/// <summary>
/// The named colours of the game (table game_colors), per colour type: skin, hair, boots, shirts,
/// shirt additions and shorts. Loaded once; ColorSettings.Current answers the lookups by name.
/// </summary>
public class ColorSettings
{
	public static ColorSettings Current { get; private set; }

	private Dictionary<ESpriteKitColorType, List<ColorDefinition>> m_colors = new Dictionary<ESpriteKitColorType, List<ColorDefinition>>();

	public static void Load(List<ColorDataDB> rows)
	{
		ColorSettings settings = new ColorSettings();
		if (rows != null)
		{
			foreach (ColorDataDB row in rows)
			{
				ESpriteKitColorType type = (ESpriteKitColorType)row.colorType;
				if (!settings.m_colors.ContainsKey(type))
				{
					settings.m_colors.Add(type, new List<ColorDefinition>());
				}
				settings.m_colors[type].Add(new ColorDefinition(row.name, new HSBOffset(row.hueOffset, row.saturationOffset, row.brightnessOffset)));
			}
		}
		Current = settings;
	}

	public ColorDefinition GetSkinColor(string name)
	{
		return GetColor(ESpriteKitColorType.Skin, name);
	}

	public ColorDefinition GetHairColor(string name)
	{
		return GetColor(ESpriteKitColorType.Hair, name);
	}

	public ColorDefinition GetBootColor(string name)
	{
		return GetColor(ESpriteKitColorType.Boots, name);
	}

	public ColorDefinition GetShirtColor(string name)
	{
		return GetColor(ESpriteKitColorType.Shirt, name);
	}

	public ColorDefinition GetShirtAdditionsColor(string name)
	{
		return GetColor(ESpriteKitColorType.ShirtAdditions, name);
	}

	public ColorDefinition GetShortsColor(string name)
	{
		return GetColor(ESpriteKitColorType.Shorts, name);
	}

	/// <summary>
	/// All colours of a type (empty when there are none).
	/// </summary>
	public List<ColorDefinition> GetColors(ESpriteKitColorType type)
	{
		List<ColorDefinition> colors;
		return m_colors.TryGetValue(type, out colors) ? colors : new List<ColorDefinition>();
	}

	/// <summary>
	/// Finds a colour by name (case-insensitive) among its type, then among all types. An unknown
	/// name gives a colour without offset, i.e. the palette's own colour.
	/// </summary>
	private ColorDefinition GetColor(ESpriteKitColorType type, string name)
	{
		ColorDefinition color = GetColors(type).Find(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));
		if (color != null)
		{
			return color;
		}

		foreach (List<ColorDefinition> colors in m_colors.Values)
		{
			color = colors.Find(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));
			if (color != null)
			{
				return color;
			}
		}

		return new ColorDefinition(name, new HSBOffset());
	}
}
