/*
 * Serializable temperature unit: kelvin (value 0, the default), centigrade or fahrenheit.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum TemperatureUnit { kelvin, centigrade, fahrenheit }
}
