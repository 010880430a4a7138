using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>
	/// A world (a row of StaticData/Worlds, or a quest's world): the locations it overrides, by location number and
	/// round (round 0 stands for every round), the gold its enemies give and the slots a quest allows.
	/// </summary>
	public class WorldData
	{
		public string id;
		public double? goldPerEnemy;
		public int? slotLimit;
		public Dictionary<int, Dictionary<int, LocationData>> locationOverrides = new Dictionary<int, Dictionary<int, LocationData>>();

		/// <summary>Finds the location that overrides the given location in the given round, or else in every round.</summary>
		public bool GetLocationOverride(int location, int round, out LocationData data)
		{
			data = null;
			Dictionary<int, LocationData> rounds;
			if (locationOverrides != null && locationOverrides.TryGetValue(location, out rounds) && rounds != null)
			{
				if (!rounds.TryGetValue(round, out data))
				{
					rounds.TryGetValue(0, out data);
				}
			}
			return data != null;
		}
	}
}
