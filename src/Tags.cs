/// <summary>
/// Commonly used tags. 
/// </summary>
public static class Tags
{
	/// <summary>
	/// Holds tag names as string constants so code compares GameObject tags through one shared
	/// spelling; each value must match a tag defined in the Unity project, and "Untagged" is
	/// Unity's built-in default tag.
	/// </summary>
	public const string DefaultTag = "Untagged";
	public const string ObjectTag = "Object";
	public const string ItemTag = "Item";
	public const string ProductTag = "Product";
	public const string CharacterTag = "Character";
	public const string CatTag = "Cat";
	public const string SitterTag = "Sitter";
	public const string PriceTag = "PriceTag";
	public const string PaperCupTag = "PaperCup";
	public const string SnowballTag = "Snowball";
	public const string PlayerTag = "Player";
	public const string MuralTag = "Mural";
	public const string ProductScannerTag = "ProductScanner";
	public const string BallMazeWallsTag = "BallMaze_Walls";
	/// <summary>
	/// The Surface_ values keep the underscore that the constant names drop, so look up tags by
	/// value, not by name.
	/// </summary>
	public const string SurfaceSnowTag = "Surface_Snow";
	public const string SurfaceMetalTag = "Surface_Metal";
	public const string SurfaceGroundTag = "Surface_Ground";
	public const string SurfaceNoneTag = "Surface_None";
	public const string SurfaceVentsTag = "Surface_Vents";

}
