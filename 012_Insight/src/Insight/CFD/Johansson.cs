/*
 * Five-gas weighted-sum model. Index 0 is a clear gas driven only by hydrocarbon pressure, and
 * indices 1–4 are real gray gases. Their absorption coefficients are linear, and their weights are
 * quadratic, in the H2O/CO2 ratio limited to 0.125–2. Weights are also quadratic in T/Tref. The
 * clear-gas weight is whatever remains after the other four are summed.
 */
using Insight.Common;
using Insight.Octrees;
using System;

namespace Insight.CFD
{
	internal class Johansson : WSGGM
	{
		#region Static Fields
		/// <summary>
		/// Gray gas g uses K1[g-1] + K2[g-1]·ratio. For ratio 1, gas 1 gets 0.88 − 0.021 = 0.859.
		/// </summary>
		static double[] K1 = new double[] { 0.055, 0.88, 10, 135 };
		static double[] K2 = new double[] { 0.012, -0.021, -1.6, -35 };
		/// <summary>
		/// Row i gives the coefficient of (T/Tref)^i, and the three matrices give the constant,
		/// linear and squared ratio terms.
		/// </summary>
		static double[,] C1 = new double[,] {
			{0.358, 0.392, 0.142, 0.0798 },
			{0.0731, -0.212, -0.0831, -0.037 },
			{-0.0466, 0.0191, 0.0148, 0.0023 }
		};
		static double[,] C2 = new double[,] {
			{ -0.165, -0.291, 0.348, 0.0866 },
			{ -0.0554, 0.644, -0.294, -0.106 },
			{ 0.093, -0.209, 0.0662, 0.0305 }
		};
		static double[,] C3 = new double[,] {
			{ 0.0598, 0.0784, -0.122, -0.0127 },
			{ 0.0028, -0.197, 0.118, 0.0169 },
			{ -0.0256, 0.0662, -0.0295, -0.0051 }
		};
		static double Tref = 1200;
		#endregion

		#region Properties
		internal override float KSootLimiter { get { return 0.2f; } }
		internal override int NGrayGases { get { return 5; } }
		#endregion

		#region Constructors
		internal Johansson(CFDSimulation simulation) : base(simulation) { }
		#endregion

		#region Private Methods
		internal override float GrayAbsorptionCoefficient(int g, float pCO2, float pH2O, float pHC)
		{
			if (g == 0)// The clear gas (index 0)
			{
				return 3.85f * pHC;// Doesn't need to be multiplied by atmosphere
			}
			if (pCO2 > 0f || pH2O > 0f)
			{
				// If CO2 is absent but H2O is present, the ratio is infinite and gets limited to
				// the upper bound 2.
				float pRatio = Utilities.Limit((pH2O / pCO2), 0.125f, 2f);
				int rg = g - 1;
				var kabs = (float)(K1[rg] + K2[rg] * pRatio);
				float atm = 1.01325f;
				return kabs * (pCO2 + pH2O) * atm;
			}
			return 0f;
		}
		internal override double GrayWeighting(int g, float pCO2, float pH2O, float T)
		{
			if (g == 0)// The clear gas (index 0)
			{
				double sum = 0;
				// The clear gas weight makes all weights sum to 1. It is floored at 0 if the real
				// gases already exceed 1.
				for (int rg = 1; rg < this.NGrayGases; rg++)
				{
					sum += GrayWeighting(rg, pCO2, pH2O, T);
				}
				if (sum < 1) return 1 - sum;
				else return 0;// The sum of all gray gases is greater than 1!  Shouldn't happen.
			}
			// For actual gray gases
			if (pCO2 <= 0f && pH2O <= 0f) return 0;
			double aSum = 0;
			double pRatio = Utilities.Limit((pH2O / pCO2), 0.125, 2.0);
			int rgIndex = g - 1;
			// Worked case: T=1200, ratio 1, gas 1 gives 0.2528 + 0.0205 + 0.0208 = 0.2941.
			for (var i = 0; i < 3; i++)
			{
				double cSum = C1[i, rgIndex] + C2[i, rgIndex] * pRatio + C3[i, rgIndex] * Utilities.Squared(pRatio);
				aSum += cSum * Math.Pow((T / Tref), i);
			}

			return aSum;
		}
		#endregion
	}
}
