/*
 * Serializable length units; mm is fixed at 3, giving cm 4 and meters 5, and no member is 2.
 */
using System;

namespace Insight.Common.Units
{
    [Serializable]
    public enum LengthUnit {inches, feet, mm = 3, cm, meters }
}
