/*
 * Serializable volume flow rate unit, m3s (value 0, the default) or m3hr.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum VolumeFlowRateUnit { m3s, m3hr }
}
