using System;

namespace Catastrophe
{
	/// <summary>A number that is computed on first use and again after SetDirty.</summary>
	public class CachedDouble
	{
		private Func<double> mCompute;
		private double mValue;
		private bool mDirty = true;

		public CachedDouble(Func<double> compute)
		{
			mCompute = compute;
		}

		public double GetValue()
		{
			if (mDirty)
			{
				mValue = mCompute();
				mDirty = false;
			}
			return mValue;
		}

		public void SetDirty()
		{
			mDirty = true;
		}
	}
}
