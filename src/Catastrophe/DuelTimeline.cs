namespace Catastrophe
{
	/// <summary>
	/// The course of the 1v1 duels since the last one won: how long the current duel has run and how hard the enemy
	/// pushes back. Each duel fought after a lost one is easier.
	/// </summary>
	public class DuelTimeline
	{
		public float elapsedTime;
		public int duelsLost;
		public float difficulty = 1f;

		public void RecalculateDifficulty()
		{
			++duelsLost;
			difficulty = 1f / (1f + 0.25f * duelsLost);
		}
	}
}
