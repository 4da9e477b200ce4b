/// <summary>
/// A named colour, given as an HSB offset from the palette's base colour.
/// </summary>
public class ColorDefinition
{
	public string name;
	public HSBOffset colorOffset;

	public ColorDefinition(string name, HSBOffset colorOffset)
	{
		this.name = name;
		this.colorOffset = colorOffset;
	}
}
