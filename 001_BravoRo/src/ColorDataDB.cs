/// <summary>
/// One named colour of the game_colors table: a hue, saturation and brightness offset applied to
/// the sprites of one colour type (ESpriteKitColorType as int: skin, hair, shirt, ...).
/// </summary>
public class ColorDataDB
{
    public string name { get; set; }
    public int colorType { get; set; }
    public int hueOffset { get; set; }
    public int saturationOffset { get; set; }
    public int brightnessOffset { get; set; }
}
