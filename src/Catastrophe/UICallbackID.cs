namespace Catastrophe
{
	/// <summary>Tween ids used by UI callbacks.</summary>
	public static class UICallbackID
	{
		public const uint GenericSpineAnim = 0x51A9E000;
	}
}
