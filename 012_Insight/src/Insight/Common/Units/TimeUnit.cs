/*
 * Serializable time unit: seconds (value 0, the default), minutes or hours.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum TimeUnit { seconds, minutes, hours }
}
