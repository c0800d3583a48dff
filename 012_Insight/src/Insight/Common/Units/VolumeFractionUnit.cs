/*
 * Serializable volume fraction unit, percentVolume (value 0, the default) or ppm.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum VolumeFractionUnit { percentVolume, ppm}
}
