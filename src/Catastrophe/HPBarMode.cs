namespace Catastrophe
{
	/// <summary>Which enemy health bar shows: the normal one, the timed boss battle one, or the 1v1 duel one.</summary>
	public enum HPBarMode
	{
		Normal = 0,
		Battle,
		ManoAMano,
	}
}
