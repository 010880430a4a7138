using System;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
	/// <summary>Number formatting for the screen, weighted picks and the step curves of the game's tuning.</summary>
	public static class MathTools
	{
		static readonly string[] SHORT_SCALES = { "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc" };
		static readonly string[] LONG_SCALES = { "", "Thousand", "Million", "Billion", "Trillion", "Quadrillion", "Quintillion", "Sextillion", "Septillion", "Octillion", "Nonillion", "Decillion" };

		/// <summary>Splits a number into its value in thousands, millions... (two decimals) and the name of that scale.</summary>
		static void Split(double value, bool floor, string[] scales, out string amount, out string scale)
		{
			double shown = Math.Abs(value);
			int tier = 0;
			while (shown >= 1000 && tier < scales.Length - 1)
			{
				shown /= 1000;
				tier++;
			}
			shown = floor ? Math.Floor(shown * 100) / 100 : Math.Round(shown, 2);
			if (tier == 0)
			{
				amount = (Math.Sign(value) * (floor ? Math.Floor(shown) : Math.Round(shown))).ToString("N0");
			}
			else
			{
				amount = (Math.Sign(value) * shown).ToString("0.##");
			}
			scale = scales[tier];
		}

		public static void CreateFriendlyNumString(double value, out string amount, out string scale)
		{
			Split(value, false, SHORT_SCALES, out amount, out scale);
		}

		public static string CreateFriendlyNumString(double value)
		{
			string amount;
			string scale;
			CreateFriendlyNumString(value, out amount, out scale);
			return amount + scale;
		}

		public static void CreateFriendlyNumFloorString(double value, out string amount, out string scale)
		{
			Split(value, true, SHORT_SCALES, out amount, out scale);
		}

		public static void CreateFriendlyLongNumString(double value, out string amount, out string scale)
		{
			Split(value, false, LONG_SCALES, out amount, out scale);
		}

		/// <summary>Picks one of the options, each as likely as its weight; the default when there is nothing to pick.</summary>
		public static T GetRandom<T>(List<T> options, List<int> weights)
		{
			int total = 0;
			for (int i = 0; i < options.Count && i < weights.Count; i++)
			{
				total += Math.Max(weights[i], 0);
			}
			if (total <= 0)
			{
				return default(T);
			}
			int pick = UnityEngine.Random.Range(0, total);
			for (int i = 0; i < options.Count && i < weights.Count; i++)
			{
				pick -= Math.Max(weights[i], 0);
				if (pick < 0)
				{
					return options[i];
				}
			}
			return options[options.Count - 1];
		}

		/// <summary>
		/// A value that steps up every N levels from level 1: each step multiplies it by the compound scale in force at
		/// that level (the scale whose start level is the highest not above it).
		/// </summary>
		public static double CalcStepValue(int level, int stepsUpEveryNLevels, double baseValue, List<double> compoundScales, List<int> compoundScalesStartLevels)
		{
			int step = Math.Max(stepsUpEveryNLevels, 1);
			double value = baseValue;
			for (int stepLevel = 1 + step; stepLevel <= level; stepLevel += step)
			{
				double scale = 1;
				for (int i = 0; i < compoundScales.Count && i < compoundScalesStartLevels.Count; i++)
				{
					if (compoundScalesStartLevels[i] <= stepLevel)
					{
						scale = compoundScales[i];
					}
				}
				value *= scale;
			}
			return value;
		}
	}
}
