using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the sprite kits and the kit material, and gives a team its kit colours (from the team
/// data's colour names), finding out when two kit colours are too much alike.
/// </summary>
public class SpriteKitManager : MonoBehaviour
{
	public List<SpriteKit> m_spriteKits = new List<SpriteKit>();
	public Material m_kitMaterial;

	/// <summary>
	/// Two colours match when their hue, saturation and brightness offsets are all this close.
	/// </summary>
	public int m_hueMatchRange = 30;
	public int m_saturationMatchRange = 40;
	public int m_brightnessMatchRange = 40;

	public Material KitMaterial
	{
		get { return m_kitMaterial; }
	}

	public SpriteKit GetSpriteKit(string key)
	{
		SpriteKit kit = m_spriteKits.Find(k => string.Equals(k.name, key, StringComparison.OrdinalIgnoreCase));
		if (kit == null)
		{
			Debug.LogError("Sprite kit not found: " + key);
		}
		return kit;
	}

	/// <summary>
	/// Fills the dictionary with the team's home or away kit colours, outfield and goalkeeper.
	/// </summary>
	public void GetTeamColors(FullTeamData teamData, bool isHomeTeam, Dictionary<ESpriteKitColorType, ColorDefinition> colors)
	{
		ColorSettings settings = ColorSettings.Current;

		colors[ESpriteKitColorType.Shirt] = settings.GetShirtColor(isHomeTeam ? teamData.homeKitShirt : teamData.awayKitShirt);
		colors[ESpriteKitColorType.ShirtAdditions] = settings.GetShirtAdditionsColor(isHomeTeam ? teamData.homeKitShirtAddition : teamData.awayKitShirtAddition);
		colors[ESpriteKitColorType.Shorts] = settings.GetShortsColor(isHomeTeam ? teamData.homeKitShorts : teamData.awayKitShorts);
		colors[ESpriteKitColorType.GKShirt] = settings.GetShirtColor(isHomeTeam ? teamData.goalkeeperHomeKitShirt : teamData.goalkeeperAwayKitShirt);
		colors[ESpriteKitColorType.GKShirtAdditions] = settings.GetShirtAdditionsColor(isHomeTeam ? teamData.goalkeeperHomeKitShirtAddition : teamData.goalkeeperAwayKitShirtAddition);
		colors[ESpriteKitColorType.GKShorts] = settings.GetShortsColor(isHomeTeam ? teamData.goalkeeperHomeKitShorts : teamData.goalkeeperAwayKitShorts);
	}

	public bool DoesColorMatch(ColorDefinition color1, ColorDefinition color2)
	{
		if (color1 == null || color2 == null)
		{
			return false;
		}

		if (string.Equals(color1.name, color2.name, StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		HSBOffset offset1 = color1.colorOffset;
		HSBOffset offset2 = color2.colorOffset;
		if (offset1 == null || offset2 == null)
		{
			return false;
		}

		// Hue is circular: 350 and 10 are 20 apart.
		int hueDifference = Mathf.Abs(offset1.HueOffset - offset2.HueOffset) % 360;
		hueDifference = Mathf.Min(hueDifference, 360 - hueDifference);

		return hueDifference <= m_hueMatchRange
			&& Mathf.Abs(offset1.SaturationOffset - offset2.SaturationOffset) <= m_saturationMatchRange
			&& Mathf.Abs(offset1.BrightnessOffset - offset2.BrightnessOffset) <= m_brightnessMatchRange;
	}

	/// <summary>
	/// Replaces the colour of the given type with a colour of that type that does not match the
	/// colour to avoid (nor the other colours of the kit).
	/// </summary>
	/// <returns>False when no such colour exists.</returns>
	public bool ReplaceColor(ESpriteKitColorType type, ColorDefinition colorToAvoid, ref Dictionary<ESpriteKitColorType, ColorDefinition> colors)
	{
		foreach (ColorDefinition candidate in ColorSettings.Current.GetColors(type))
		{
			if (DoesColorMatch(candidate, colorToAvoid))
			{
				continue;
			}

			bool matchesKit = false;
			foreach (KeyValuePair<ESpriteKitColorType, ColorDefinition> kitColor in colors)
			{
				if (kitColor.Key != type && kitColor.Key != ESpriteKitColorType.Shorts && DoesColorMatch(candidate, kitColor.Value))
				{
					matchesKit = true;
					break;
				}
			}

			if (!matchesKit)
			{
				colors[type] = candidate;
				return true;
			}
		}

		return false;
	}
}
