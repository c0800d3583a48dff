/*
 * Serializable area units from mm2 to ft2, with metric units first and then imperial.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum AreaUnit { mm2, cm2, m2, in2, ft2 }
}
