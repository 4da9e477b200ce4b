/// <summary>
/// The colour slots of a sprite kit palette.
/// </summary>
public enum ESpriteKitColorType
{
	None,
	Skin,
	Hair,
	Shirt,
	ShirtAdditions,
	Shorts,
	Boots,
	GKShirt,
	GKShirtAdditions,
	GKShorts,
	Ball
}
