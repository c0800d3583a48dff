/*
 * Produces a wind chill temperature output from air speed and temperature. Per node it uses the
 * velocity magnitude and temperature of external nodes. For the display range, GetMinValue pairs
 * the highest speed with the lowest temperature and GetMaxValue uses zero speed; wind and
 * ventilation runs use the ambient temperature in both. From stored base data it assembles the
 * result from the U, V, W and T grids and fills in ambient temperature where those runs lack
 * usable temperature. Temperatures arrive in kelvin and speeds in m/s, and results are in °C.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.CFD
{
    [Serializable]
    public class WindChillTemperaturePostVariable : PostVariable
    {
        internal WindChillTemperaturePostVariable() {
            Name = "Wind Chill Temperature";
            UnitString = "°C";
        }

        internal override float GetValue(Octrees.CFDNode node)
        {
            
            // Internal nodes return 0 rather than a wind chill value.
            return WindChillTemperaturePostVariable.GetWindChillTemperature(node);
            
        }

        internal override float GetMinValue(CFDSimulation simulation)
        {
            float maxVelocityMag = simulation.GetMaxValue(Scalar.UMag);
            float ambientTemp;
            if (simulation.AssociatedWrapper is WindSimulation || simulation.AssociatedWrapper is VentilationSimulation)
            {
                ambientTemp = (float)simulation.AssociatedWrapper.AmbientTemperature.Value;
            }
            else
            {
                ambientTemp = simulation.GetMinValue(Scalar.T);
            }

            // The highest speed gives the largest Upow term, which lowers the result whenever the
            // temperature is below about 28.7 °C, where the coefficient −11.37 + 0.396·T changes
            // sign.
            return WindChillTemperaturePostVariable.WindChillTemperature(maxVelocityMag, ambientTemp);
        }

        internal override float GetMaxValue(CFDSimulation simulation)
        {

            float ambientTemp;
            if (simulation.AssociatedWrapper is WindSimulation || simulation.AssociatedWrapper is VentilationSimulation)
            {
                ambientTemp = (float)simulation.AssociatedWrapper.AmbientTemperature.Value;
            }
            else
            {
                ambientTemp = simulation.GetMaxValue(Scalar.T);
            }

            // At zero speed Upow is 0, so the result is min(13.12 + 0.6215·T, T); at 273.15 K this
            // is min(13.12, 0) = 0 °C.
            return WindChillTemperaturePostVariable.WindChillTemperature(0, ambientTemp);
        }

        internal override List<PostVariable> GetMinimalBaseVariables(CFDSimulationWrapper wrapper)
        {
            return new List<PostVariable>() {
                    new PostVariable(Scalar.U,1,0,1),
                    new PostVariable(Scalar.V,1,0,1),
                    new PostVariable(Scalar.W,1,0,1),
                    new PostVariable(Scalar.T,1,0,1)
            };
        }

        internal static float GetWindChillTemperature(Octrees.CFDNode node)
        {
            if (node.IsExternal)
            {
                return WindChillTemperaturePostVariable.WindChillTemperature(CFDSimulation.GetScalarValue[Scalar.UMag](node), CFDSimulation.GetScalarValue[Scalar.T](node));
            }
            return 0;
        }

        internal override float?[,] GetValueFromBaseVariables(Dictionary<PostVariable, float?[,]> baseData, List<CFDSimulationWrapper> wrappers)
        {
            int count = baseData.First().Value.GetLength(0);
            int steps = baseData.First().Value.GetLength(1);

            float?[,] windChillTemps = new float?[count, steps];
            // Entries under a wind chill variable are excluded from the U lookup so that only a
            // real velocity grid is picked up.
            float?[,] u = baseData.First(kvp => kvp.Key.BaseScalar == Scalar.U && !(kvp.Key is WindChillTemperaturePostVariable)).Value;
            float?[,] v = baseData.First(kvp => kvp.Key.BaseScalar == Scalar.V).Value;
            float?[,] w = baseData.First(kvp => kvp.Key.BaseScalar == Scalar.W).Value;
            float?[,] t = baseData.First(kvp => kvp.Key.BaseScalar == Scalar.T).Value;

            for (int wrapperIndex = 0; wrapperIndex < wrappers.Count; wrapperIndex++)
            {
                if (wrappers[wrapperIndex] is WindSimulation || wrappers[wrapperIndex] is VentilationSimulation)
                {
                    // t is the array held in baseData, so writing ambient temperature here also
                    // changes baseData for the caller.
                    if (!HasGoodValues(t, wrapperIndex))
                    {
                        var tempAmbient = (float)wrappers[wrapperIndex].AmbientTemperature.Value;
                        for (int i = 0; i < steps; i++)
                        {
                            t[wrapperIndex, i] = tempAmbient;
                        }
                    }
                }
            }

            // Precomputed wind chill data, when present, takes precedence cell by cell over
            // recomputing from velocity and temperature.
            var baseWindChill = baseData.Keys.Any(k => k is WindChillTemperaturePostVariable) ?
                baseData.First(kvp => kvp.Key is WindChillTemperaturePostVariable).Value :
                null;

            for (int wrapperIndex = 0; wrapperIndex < count; wrapperIndex++)
            {
                for (int i = 0; i < steps; i++)
                {
                    //if all base variables are present then calculate
                    
                    if (baseWindChill != null && baseWindChill[wrapperIndex, i].HasValue)
                    {
                        windChillTemps[wrapperIndex, i] = baseWindChill[wrapperIndex, i];
                    }
                    else
                    {
                        // Lifted nullable arithmetic makes uMag null if any component is null,
                        // which leaves that cell null.
                        float? uMag = u[wrapperIndex, i] * u[wrapperIndex, i] +
                            v[wrapperIndex, i] * v[wrapperIndex, i] +
                            w[wrapperIndex, i] * w[wrapperIndex, i];
                        if (uMag.HasValue)
                        {
                            uMag = (float)Math.Sqrt(uMag.Value);
                        }

                        var T = t[wrapperIndex, i];

                        if (uMag.HasValue && T.HasValue)
                        {
                            windChillTemps[wrapperIndex, i] = WindChillTemperature(uMag.Value, T.Value);
                        }
                        
                    }
                }
            }


            
            return windChillTemps;
        }

        /// <summary>
        /// T is converted from kelvin to °C and U from m/s to km/h (×3.6); for example, 10 m/s
        /// becomes 36 km/h, 36^0.16 ≈ 1.774, and at −10 °C the result is 13.12 − 6.215 − 20.17 −
        /// 7.03 ≈ −20.3 °C.
        /// </summary>
        private static float WindChillTemperature(float U, float T)
        {

            //conver to degrees
            T = T - 273.15f;

            //convert to kmh
            U = U * 3600F / 1000F;

            float Upow = (float)Math.Pow(U, 0.16);

            float wct = 13.12f + 0.6215f * T - 11.37f * Upow
            + 0.396f * T * Upow;


            // The result is capped at the air temperature, so wind chill never reports warmer than
            // the air.
            if (wct > T)
                return T;
            else
                return wct;
        }
    }
}
