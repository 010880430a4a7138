namespace Catastrophe
{
	/// <summary>The scene's table of actor positions: the transform and the sorting layer of each ActorPosition.</summary>
	public class CatPosLookup : POILayerLookup
	{
	}
}
