namespace Catastrophe
{
	/// <summary>The landscape screen shapes the layout knows.</summary>
	public enum AspectRatio
	{
		Landscape_16_9 = 0,
		Landscape_16_10,
		Landscape_4_3,
		Landscape_3_2,
		Landscape_5_4,
		Landscape_2_1,
		Landscape_37_18,
	}
}
