/*
 * Serializable density unit with one member, kgm3, which is therefore the default.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum DensityUnit { kgm3 }
}
