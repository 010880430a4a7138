namespace Catastrophe
{
	/// <summary>
	/// The traits of an actor. A cat's type and faction are traits too: CatType and CatFaction share their values,
	/// so that a CatType or a CatFaction cast to ActorTrait is the matching trait.
	/// </summary>
	public enum ActorTrait
	{
		None = 0,
		All = 1,

		Type_Assault = 10,
		Type_Support = 11,
		Type_Economy = 12,

		Flying = 20,
		Trample = 21,

		Rarity_Common = 30,
		Rarity_Uncommon = 31,
		Rarity_Rare = 32,
		Rarity_Epic = 33,
		Rarity_Legendary = 34,
		Rarity_UncommonOrMore = 41,
		Rarity_RareOrMore = 42,
		Rarity_EpicOrMore = 43,

		Stars_One = 50,
		Stars_Two = 51,
		Stars_Three = 52,
		Stars_Four = 53,
		Stars_Five = 54,
		Stars_2orMore = 61,
		Stars_3orMore = 62,
		Stars_4orMore = 63,
		Stars_5orMore = 64,

		Faction_Military = 100,
		Faction_Norse = 101,
		Faction_Holiday = 102,
		Faction_Halloween = 103,
		Faction_Prestige = 104,
		Faction_Media = 105,
		Faction_Thanksgiving = 106,
		Faction_Greek = 107,
		Faction_Medieval = 108,
		Faction_Meme = 109,
		Faction_Scifi = 110,
	}
}
