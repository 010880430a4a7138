namespace Catastrophe
{
	/// <summary>Where a stat bonus comes from.</summary>
	public enum ModifierSource
	{
		Cats,
		Slots,
		Abilities,
		Shop,
		Other,
	}
}
