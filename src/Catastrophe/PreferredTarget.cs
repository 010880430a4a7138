namespace Catastrophe
{
	/// <summary>Whom an attack goes to. Read from the cat and enemy data by name.</summary>
	public enum PreferredTarget
	{
		NoPreference = 0,
		AllAlive,
		ClosestFront,
		ClosestBack,
		ClosestFrontAndBack,
		FirstAliveEnemy,
		SecondAliveEnemy,
		ThirdAliveEnemy,
		FirstEnemyFixed,
		SecondEnemyFixed,
		ThirdEnemyFixed,
		HighestHealth,
		LowestHealth,
		Invalid,
	}
}
