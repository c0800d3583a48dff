/*
 * Serializable mass flow rate unit, kgs (value 0, the default) or kghr.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum MassFlowRateUnit { kgs, kghr }
}
