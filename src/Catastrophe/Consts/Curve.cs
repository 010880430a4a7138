using System;

namespace Catastrophe.Consts
{
	/// <summary>A tuning curve of StaticData/Curves: y = a * b^x + c * x + d.</summary>
	public class Curve
	{
		/// <summary>The constants of one curve, as a row of CurveData holds them.</summary>
		[Serializable]
		public class VariableSet
		{
			public double a;
			public double b = 1;
			public double c;
			public double d;

			public double Evaluate(double x)
			{
				return a * Math.Pow(b, x) + c * x + d;
			}
		}
	}
}
