namespace Catastrophe
{
	/// <summary>How many levels one press of a cat's upgrade button buys.</summary>
	public enum PurchaseScaleMode
	{
		/// <summary>
		/// The order gives the stored values 0, 1, 2; reordering changes what stored values mean.
		/// </summary>
		x1,
		x10,
		xMax,
	}
}
