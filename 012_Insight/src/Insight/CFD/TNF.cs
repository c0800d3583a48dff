/*
 * Absorption coefficient as a sum of pressure-weighted polynomials. H2O and CO2 use polynomials in
 * 1000/T, and the hydrocarbon term uses a polynomial in T. Temperature is first limited to
 * 300–2500.
 */
using Insight.Common;
using Insight.Octrees;

namespace Insight.CFD
{
	internal class TNF : SpectralModel
	{
		internal float[] H20Coeffs = new float[] { -0.23093f, -1.1239f, 9.4153f, -2.9988f, 0.51382f, -1.8684E-5f };
		internal float[] CO2Coeffs = new float[] { 18.741f, -121.31f, 273.5f, -194.05f, 56.31f, -5.8169f };
		internal float[] HCCoeffs = new float[] { 6.6334f, -0.0035686f, 1.6682E-8f, 2.5611E-10f, -2.6558E-14f };

		internal TNF(CFDSimulation simulation) : base(simulation) { }

		internal override float GetAbsorptionCoefficient(float pCO2, float pH2O, float pHC, float T, float L)
		{
			T = Utilities.Limit(T, 300, 2500);
			float tempH2O = (Polynomial(H20Coeffs, 1000f / T) * pH2O);
			float tempCO2 = (Polynomial(CO2Coeffs, 1000f / T) * pCO2);
			float tempCH = (Polynomial(HCCoeffs, T) * pHC);
			return Utilities.Limit(tempH2O + tempCO2 + tempCH, float.MinValue, float.MaxValue);
		}
		/// <summary>
		/// Evaluates Σ coeffs[i]·fv^i in ascending powers. For coefficients {1,2,3} and fv=2, the
		/// result is 1+4+12 = 17.
		/// </summary>
		internal float Polynomial(float[] coeffs, float fv)
		{
			float pret = 0f;
			float inc = 1f;
			for (var i = 0; i < coeffs.Length; i++)
			{
				pret += coeffs[i] * inc;
				inc *= fv;
			}
			return pret;
		}
	}
}
