namespace Catastrophe
{
	/// <summary>Group ids of the tweens that belong together, so that a whole group can be cleared at once.</summary>
	public enum HashedGOTweakerGroupIDs : uint
	{
		SpacebotScaleAndMove = 0x5B0C5A1E,
		QuickSpacebotScaleAndMove = 0x9A1C5B0C,
	}
}
