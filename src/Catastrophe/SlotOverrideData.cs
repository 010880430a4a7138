using System;

namespace Catastrophe
{
	/// <summary>How a quest changes a slot: the location from which it is sold at the cheap price.</summary>
	[Serializable]
	public class SlotOverrideData
	{
		/// <summary>
		/// Serialized by field name, so renaming the field loses existing data.
		/// </summary>
		public int discountLocation;
	}
}
