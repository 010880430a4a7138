namespace Catastrophe
{
	/// <summary>The actor behind a DamageDealer: it receives each strike of its attacks.</summary>
	public interface IDamager
	{
		void DamageAction(ActionID actionID, double damage, int triggerIndex);
		void FirstStrikeOccurred();
		void SetLastActionTriggered(ActionID action);
	}
}
