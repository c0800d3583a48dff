/*
 * Serializable volume units from mm3 to ft3, in the same order as AreaUnit.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum VolumeUnit { mm3, cm3, m3, in3, ft3 }
}
