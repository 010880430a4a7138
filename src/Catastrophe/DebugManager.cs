namespace Catastrophe
{
	/// <summary>Debug settings of the game.</summary>
	public static class DebugManager
	{
		/// <summary>When zero or more, every cat deals this damage (checked on the cat card); below zero it is off.</summary>
		public static double DamageValueOnCard = -1;
	}
}
