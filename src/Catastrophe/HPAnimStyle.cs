namespace Catastrophe
{
	/// <summary>How a health bar moves to its new value.</summary>
	public enum HPAnimStyle
	{
		Normal = 0,
		Slide,
		ChunkOff,
		ToCrit,
	}
}
