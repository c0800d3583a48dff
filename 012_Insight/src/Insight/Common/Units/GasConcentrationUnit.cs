/*
 * Serializable gas concentration unit: percentLEL (value 0, the default) or ppm.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum GasConcentrationUnit { percentLEL, ppm }
}
