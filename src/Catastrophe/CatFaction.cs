namespace Catastrophe
{
	/// <summary>The faction of a cat; each value but None is the matching ActorTrait.</summary>
	public enum CatFaction
	{
		None = ActorTrait.None,
		Military = ActorTrait.Faction_Military,
		Norse = ActorTrait.Faction_Norse,
		Holiday = ActorTrait.Faction_Holiday,
		Halloween = ActorTrait.Faction_Halloween,
		Prestige = ActorTrait.Faction_Prestige,
		Media = ActorTrait.Faction_Media,
		Thanksgiving = ActorTrait.Faction_Thanksgiving,
		Greek = ActorTrait.Faction_Greek,
		Medieval = ActorTrait.Faction_Medieval,
		Meme = ActorTrait.Faction_Meme,
		Scifi = ActorTrait.Faction_Scifi,
	}
}
