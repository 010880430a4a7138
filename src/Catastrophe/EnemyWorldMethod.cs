namespace Catastrophe
{
	/// <summary>How EnemyData.worldRequirements is read: the worlds the enemy may not appear in, or the only ones it may.</summary>
	public enum EnemyWorldMethod
	{
		Blacklist = 0,
		Whitelist,
	}
}
