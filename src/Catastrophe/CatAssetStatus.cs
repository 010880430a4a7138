namespace Catastrophe
{
	/// <summary>The state of an actor's art assets, as the static data records it.</summary>
	public enum CatAssetStatus
	{
		AllGood,
		Broken,
		EnemyNoAttackOrCritAnim,
		EnemyNoCritAnim,
		Null,
	}
}
