/*
 * Four-gray-gas weighted-sum model, with two coefficient sets chosen by the H2O/CO2 pressure
 * ratio. Gas 0 absorbs only through the hydrocarbon pressure, and gases 1–3 absorb through the
 * summed CO2 and H2O pressures. Each weight is linear in temperature.
 */
namespace Insight.CFD
{
	internal class Hottel : WSGGM
	{
		#region Private Properties
		/// <summary>
		/// Row 0 is the constant term and row 1 the temperature slope, scaled by 1e-5 in
		/// GrayWeighting. For gas 0 at T=1000, the weight is 0.4092 + 0.0753 = 0.4845.
		/// </summary>
		private static readonly double[,] b1 = new double[2, 4] // [b][g]
		{
			{ 0.4092, 0.284, 0.211, 0.0958 },
			{ 7.53, 2.58, -6.54, -3.57 }
		};
		private static readonly double[] k1 = new double[] { 0, 0.91, 9.4, 130.0 };
		private static readonly double[] hc1 = new double[] { 3.41, 0, 0, 0 };
		// For ratio of water to carbon dioxide higher than 1.5
		private static readonly double[,] b2 = new double[2, 4] // [b][g]
		{
			{ 0.364, 0.266, 0.252, 0.118 },
			{ 4.74, 7.19, -7.41, -4.52 }
		};
		private static readonly double[] k2 = new double[] { 0, 0.69, 7.4, 80.0 };
		private static readonly double[] hc2 = new double[] { 3.85, 0, 0, 0 };
		#endregion

		#region Internal Properties
		internal override float KSootLimiter { get { return 0.1f; } }
		internal override int NGrayGases { get { return 4; } }
		#endregion

		#region Constructors
		internal Hottel(CFDSimulation simulation) : base(simulation) { }
		#endregion

		#region Overridden Methods
		internal override float GrayAbsorptionCoefficient(int g, float pCO2, float pH2O, float pHC)
		{
			if (g == 0)
			{
				// Only hc[0] is non-zero, so the hydrocarbon term reaches gas 0 alone.
				return (float)(pH2O / pCO2 > 1.5f ? hc2[g] : hc1[g]) * pHC;
			}
			// With no CO2, gases 1-3 use the second coefficient set.
			return (float)(pCO2 == 0f || pH2O / pCO2 > 1.5f ? k2[g] : k1[g]) * (pCO2 + pH2O);
		}
		internal override double GrayWeighting(int g, float pCO2, float pH2O, float T)
		{
			if (pCO2 == 0f || pH2O / pCO2 > 1.5f) // Avoid division by 0
			{
				return (b2[0, g] + 0.00001 * b2[1, g] * T);
			}
			return (b1[0, g] + 0.00001 * b1[1, g] * T);
		}
		#endregion
	}
}
