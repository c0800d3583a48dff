/*
 * Serializable mass flux unit, kgm2s (value 0, the default) or kgm2hr.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum MassFluxUnit { kgm2s, kgm2hr }
}
