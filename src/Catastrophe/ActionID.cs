namespace Catastrophe
{
	/// <summary>What an actor does in a frame: the attacks, the crits, the heals and the shakes that the UI plays.</summary>
	public enum ActionID
	{
		None = 0,
		NormalAttack,
		Crit,
		SuperCrit,
		AutoCrit,
		AutoSuperCrit,
		FirstStrike,
		HoldReadyForCrit,
		MissTimedAttackInput,
		ZeroDamageAttack,
		ReceiveHealth,
		SmallDamageShake,
		LargeDamageShake,
	}
}
