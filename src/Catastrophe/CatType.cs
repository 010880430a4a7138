namespace Catastrophe
{
	/// <summary>The role of a cat; each value is the matching ActorTrait.</summary>
	public enum CatType
	{
		Assault = ActorTrait.Type_Assault,
		Support = ActorTrait.Type_Support,
		Economy = ActorTrait.Type_Economy,
		Economic = Economy,
	}
}
