using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper class for coloring textures based on palettes.
/// </summary>
public static class PaletteColorizer
{
    /// <summary>
    /// Create a new palette based on an original palette and replacing colors.
    /// </summary>
    /// <param name="originalPalette">Original palette texture to use as base.</param>
    /// <param name="colors">Colors to replace in the palette.</param>
    /// <returns>A new (extracted) palette with replaced colors.</returns>
    public static Texture2D CreatePalette(Texture2D originalPalette, Dictionary<ESpriteKitColorType, ColorDefinition> colors)
    {
        // Passing true as the last argument makes the texture linear, so colours are not
        // gamma-converted on top of the HSB maths. Passing false skips mipmaps, so every palette
        // pixel stays exact. Copying the filter mode keeps point filtering from blending
        // neighbouring palette entries.
        Texture2D colorizedTexture = new Texture2D(originalPalette.width, originalPalette.height, originalPalette.format, false, true);
        colorizedTexture.filterMode = originalPalette.filterMode;

        Color[] originalPixels = originalPalette.GetPixels();
        Color[] newPixels = new Color[originalPixels.Length];

        // Each pixel is classified by its hue alone. Its saturation and brightness ride along into
        // the offset, so shading in the source palette survives recolouring.
        for (int p = 0; p < originalPixels.Length; ++p)
        {
            HSBColor hsbColor = new HSBColor(originalPixels[p]);

            ESpriteKitColorType colorType = GetColorType(hsbColor);

            newPixels[p] = GetPaletteColor(colors, colorType, hsbColor);
        }

        colorizedTexture.SetPixels(newPixels);
        // Apply uploads the pixels to the GPU. Without it, SetPixels changes only the CPU copy and
        // the material would show an empty texture.
        colorizedTexture.Apply();

        return colorizedTexture;
    }

    /// <summary>
    /// Create a new palette based on an original palette and replacing colors overall.
    /// </summary>
    /// <param name="originalPalette">Original palette texture to use as base.</param>
    /// <param name="newColor">Color whose offset is applied to every color in the palette.</param>
    /// <returns>A new (extracted) palette with replaced colors.</returns>
    public static Texture2D CreatePalette(Texture2D originalPalette, ColorDefinition newColor)
    {
        // This overload ignores colour types and shifts every pixel by the same offset, including
        // pixels that would be classified as None.
        Texture2D colorizedTexture = new Texture2D(originalPalette.width, originalPalette.height, originalPalette.format, false, true);
        colorizedTexture.filterMode = originalPalette.filterMode;

        Color[] originalPixels = originalPalette.GetPixels();
        Color[] newPixels = new Color[originalPixels.Length];

        for (int p = 0; p < originalPixels.Length; ++p)
        {
            HSBColor offsetColor = new HSBColor(originalPixels[p]);
            newColor.colorOffset.OffsetHSBColor(ref offsetColor);

            newPixels[p] = offsetColor.ToColor();
        }

        colorizedTexture.SetPixels(newPixels);
        colorizedTexture.Apply();

        return colorizedTexture;
    }

    /// <summary>
    /// Get the HSB color of an sprite kit color type.
    /// </summary>
    /// <param name="type">The type to get the color of.</param>
    /// <returns>The HSB color of the type.</returns>
    public static HSBColor GetColorFromType(ESpriteKitColorType type)
    {
        if (type == ESpriteKitColorType.Shirt)
        {
            // These reference hues must fall inside the matching windows in GetColorType, or a
            // colour type would not round-trip. For example, Shirt 40 lies in [35,45) and Shorts
            // 210 lies in [205,215].
            return new HSBColor(40, 100, 100);
        }
        else if (type == ESpriteKitColorType.GKShirt)
        {
            return new HSBColor(10, 100, 100);
        }
        else if (type == ESpriteKitColorType.ShirtAdditions)
        {
            return new HSBColor(300, 100, 100);
        }
        else if (type == ESpriteKitColorType.GKShirtAdditions)
        {
            return new HSBColor(190, 100, 100);
        }
        else if (type == ESpriteKitColorType.Shorts)
        {
            return new HSBColor(210, 89, 33);
        }
        else if (type == ESpriteKitColorType.GKShorts)
        {
            return new HSBColor(70, 100, 100);
        }
        else if (type == ESpriteKitColorType.Boots)
        {
            return new HSBColor(280, 100, 100);
        }
        else if (type == ESpriteKitColorType.Skin)
        {
            return new HSBColor(240, 30, 90);
        }
        else if (type == ESpriteKitColorType.Ball)
        {
            return new HSBColor(200, 100, 100);
        }
        else if (type == ESpriteKitColorType.Hair)
        {
            return new HSBColor(150, 100, 100);
        }
        else
        {
            throw new UnityException("Unknown sprite kit color type: " + type.ToString());
        }
    }

    /// <summary>
    /// Convert a HSB color to an equalient sprite kit color type.
    /// </summary>
    /// <param name="color">The color to convert.</param>
    /// <returns>Sprite kit color type.</returns>
    public static ESpriteKitColorType GetColorType(HSBColor color)
    {
        // The branches are tested in order, and the Ball and GKShirtAdditions windows overlap at
        // 195, so 195 becomes GKShirtAdditions. Likewise Ball and Shorts overlap at 205, so 205
        // becomes Shorts. Reordering these branches changes which type wins on those shared
        // degrees. Shirt is the only half-open window, so 45 maps to None.
        int degree = color.HueDegree;

        if (degree >= 35 && degree < 45)
        {
            return ESpriteKitColorType.Shirt;
        }
        else if (degree >= 5 && degree <= 15)
        {
            return ESpriteKitColorType.GKShirt;
        }
        else if (degree >= 185 && degree <= 195)
        {
            return ESpriteKitColorType.GKShirtAdditions;
        }
        else if (degree >= 65 && degree <= 75)
        {
            return ESpriteKitColorType.GKShorts;
        }
        else if (degree >= 295 && degree <= 305)
        {
            return ESpriteKitColorType.ShirtAdditions;
        }
        else if (degree >= 205 && degree <= 215)
        {
            return ESpriteKitColorType.Shorts;
        }
        else if (degree >= 275 && degree <= 285)
        {
            return ESpriteKitColorType.Boots;
        }
        else if (degree >= 235 && degree <= 245)
        {
            return ESpriteKitColorType.Skin;
        }
        else if (degree >= 195 && degree <= 205)
        {
            return ESpriteKitColorType.Ball;
        }
        else if (degree >= 145 && degree <= 155)
        {
            return ESpriteKitColorType.Hair;
        }
        else
        {
            // Hues outside every window, for example 100, are left unchanged by GetPaletteColor.
            return ESpriteKitColorType.None;
        }
    }

    /// <summary>
    /// Internal method for transforming a color to a new color.
    /// </summary>
    /// <param name="colors">All colors list that contains the available replacement colors.</param>
    /// <param name="type">The color type to transform.</param>
    /// <param name="currentColor">The color that should transformed.</param>
    /// <returns>The transformed color made into a color.</returns>
    private static Color GetPaletteColor(Dictionary<ESpriteKitColorType, ColorDefinition> colors, ESpriteKitColorType type, HSBColor currentColor)
    {
        // A type missing from the dictionary, including None, keeps its original colour, so the
        // caller supplies only the parts it wants recoloured.
        if (colors.ContainsKey(type))
        {
            ColorDefinition newColor = colors[type];

            switch (type)
            {
                case ESpriteKitColorType.Shirt:
                    {
                        // GK variants share the outfield helper; only their hue window differs.
                        return SetShirtColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.GKShirt:
                    {
                        return SetShirtColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.ShirtAdditions:
                    {
                        return SetShirtAdditionColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.GKShirtAdditions:
                    {
                        return SetShirtAdditionColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.Shorts:
                    {
                        return SetShortsColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.GKShorts:
                    {
                        return SetShortsColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.Boots:
                    {
                        return SetBootsColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.Skin:
                    {
                        return SetSkinColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.Ball:
                    {
                        return SetBallColor(ref currentColor, ref newColor.colorOffset);
                    }
                case ESpriteKitColorType.Hair:
                    {
                        // Hair has no helper and applies the offset inline, with the same effect
                        // as the shirt helpers.
                        newColor.colorOffset.OffsetHSBColor(ref currentColor);
                        return currentColor.ToColor();
                    }
            }
        }

        return currentColor.ToColor();
    }

    /// <summary>
    /// Internal method to set the shirt color.
    /// </summary>
    /// <param name="currentColor">The current color of the shirt color.</param>
    /// <param name="newColor">The new color to use.</param>
    /// <returns>The new color of the shirt.</returns>
    private static Color SetShirtColor(ref HSBColor currentColor, ref HSBOffset newColor)
    {
        newColor.OffsetHSBColor(ref currentColor);

        return currentColor.ToColor();
    }

    /// <summary>
    /// Internal method to set the shirt additions color.
    /// </summary>
    /// <param name="currentColor">The current color of the shirt addition color.</param>
    /// <param name="newColor">The new color to use.</param>
    /// <returns>The new color of the shirt additions.</returns>
    private static Color SetShirtAdditionColor(ref HSBColor currentColor, ref HSBOffset newColor)
    {
        newColor.OffsetHSBColor(ref currentColor);

        return currentColor.ToColor();
    }

    /// <summary>
    /// Internal method to set the shorts color.
    /// </summary>
    /// <param name="currentColor">The current color of the shorts color.</param>
    /// <param name="newColor">The new color to use.</param>
    /// <returns>The new color of the shorts.</returns>
    private static Color SetShortsColor(ref HSBColor currentColor, ref HSBOffset newColor)
    {
        newColor.OffsetHSBColor(ref currentColor);

        return currentColor.ToColor();
    }

    /// <summary>
    /// Internal method to set the boots color.
    /// </summary>
    /// <param name="currentColor">The current color of the boots color.</param>
    /// <param name="newColor">The new color to use.</param>
    /// <returns>The new color of the boots.</returns>
    private static Color SetBootsColor(ref HSBColor currentColor, ref HSBOffset newColor)
    {
        // The boots ignore the requested offset. Saturation alone picks pure white or pure black,
        // so a boot palette is effectively two-tone whatever colour is passed in. The hue is kept
        // but has no visible effect at zero saturation.
        if (currentColor.SaturationPercent < 50f)
        {
            currentColor.SaturationPercent = 0f; // Always white
            currentColor.BrightnessPercent = 100f;
        }
        else
        {
            currentColor.SaturationPercent = 0f; // Always black
            currentColor.BrightnessPercent = 0f;
        }


        return currentColor.ToColor();
    }

    /// <summary>
    /// Internal method to set the ball color.
    /// </summary>
    /// <param name="currentColor">The current color of the ball color.</param>
    /// <param name="newColor">The new color to use.</param>
    /// <returns>The new color of the ball.</returns>
    private static Color SetBallColor(ref HSBColor currentColor, ref HSBOffset newColor)
    {
        newColor.OffsetHSBColor(ref currentColor);

        return currentColor.ToColor();
    }

    /// <summary>
    /// Internal method to set the skin color.
    /// </summary>
    /// <param name="currentColor">The current color of the skin color.</param>
    /// <param name="newColor">The new color to use.</param>
    /// <returns>The new color of the skin.</returns>
    private static Color SetSkinColor(ref HSBColor currentColor, ref HSBOffset newColor)
    {
        newColor.OffsetHSBColor(ref currentColor);

        return currentColor.ToColor();
    }
}
