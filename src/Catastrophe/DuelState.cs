namespace Catastrophe
{
	/// <summary>The steps of a duel, in order: the states from _1v1_Preparing on are inside a 1v1.</summary>
	public enum DuelState
	{
		NotInDuel = 0,
		Preparing,
		_1v1_Preparing,
		AnimatingIn,
		SetupComplete,
		InDuel,
		AnimatingOut,
	}
}
