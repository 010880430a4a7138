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
		}

		/// <summary>The value of the curve at x.</summary>
		public static double Evaluate(VariableSet variables, double x)
		{
			if (variables == null)
			{
				return 0d;
			}
			return variables.a * Math.Pow(variables.b, x) + variables.c * x + variables.d;
		}
	}
}
