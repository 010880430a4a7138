using System.Collections.Generic;

namespace Catastrophe
{
	/// <summary>
	/// Deals an attack's damage at the moments the attack animation strikes: the UI tells it the strike times of
	/// each action and fires each strike as the animation reaches it.
	/// </summary>
	public interface ITriggerDamage
	{
		void Trigger(ActionID actionID, int triggerIndex, int numTriggers);
		void SetTriggerTimings(ActionID actionID, List<float> triggerTimings);
	}
}
