namespace Catastrophe
{
	/// <summary>Tween ids of the layers of the box reveal.</summary>
	public static class eLayer
	{
		public const uint PopupLayer5 = 105;
		public const uint PopupLayer6 = 106;
	}
}
