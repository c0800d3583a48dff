/*
 * Serializable pressure units; pascal is 0, the default, and megaPascal is 6.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum PressureUnit { pascal, bara, barg, atm, psi, kiloPascal, megaPascal}
}
