namespace Catastrophe
{
	/// <summary>A wave of enemies at a location: the health and the gold shared among its enemies.</summary>
	public class WaveInstance
	{
		public double totalGold;
		public double totalHealth;

		/// <summary>The minions beside a boss come back after they die, until the boss dies.</summary>
		public bool doMinionsRespawn;
	}
}
