/*
 * Flags enum of cell adaption kinds. The single bits are 1, 2 and 4, so the combinations add up:
 * DivideAndMerge is 3 and All is 7.
 */
using System;

namespace Insight.CFD
{
    /// <summary>
    /// The types of cell adapation to apply
    /// </summary>
    [Flags]
    public enum AdaptionType { 
        /// <summary>
        /// None is 0, so Enum.HasFlag(None) returns true for every value.
        /// </summary>
        None = 0,
        Divide = 1, 
        Merge = 2,
        Expand = 4,
        DivideAndMerge = AdaptionType.Divide | AdaptionType.Merge,
        DivideAndExpand = AdaptionType.Divide | AdaptionType.Expand,
        MergeAndExpand = AdaptionType.Merge | AdaptionType.Expand,
        All = AdaptionType.Divide | AdaptionType.Merge | AdaptionType.Expand
    };
}
