/// <summary>
/// Holds five string constants naming audio events such as crit, attack and damage.
/// </summary>
public static class AudioEventConstants
{
	//          Generic Constants

	public const string CRIT="Crit";
	public const string AUTO__CRIT="Auto-Crit";
	public const string ATTACK="Attack";
	public const string DAMAGE="Damage";
	public const string BACKGROUND_DAMAGE="BackgroundDamage";


}
