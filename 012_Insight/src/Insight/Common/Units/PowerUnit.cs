/*
 * Serializable power unit, W, kW or MW; W is the default.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum PowerUnit { W, kW, MW }
}
