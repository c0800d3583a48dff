/*
 * Serializable angle unit; degrees is 0, the default value.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum AngleUnit { degrees, radians}
}
