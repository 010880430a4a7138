namespace Catastrophe
{
	/// <summary>
	/// The kind of damage a cat deals. Each kind but None has the number of the ActorTrait that gives it
	/// (CatController.DeduceDamageType casts it to ActorTrait and looks for that trait on the cat).
	/// </summary>
	public enum DamageType
	{
		None = 0,
		Electricity = 22,
	}
}
