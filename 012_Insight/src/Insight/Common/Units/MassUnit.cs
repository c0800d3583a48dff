/*
 * Serializable mass unit, kg (value 0, the default) or lb.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum MassUnit { kg, lb }
}
