using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Converts a <see cref="CFDSimulationWrapper" /> into a value collapsing its visibility if it does not pass the filter.
    /// </summary>
    public class WrapperFilterConverter : IMultiValueConverter
    {
        /// <summary>
        /// If true, any wrapper that is not accessible to the project is automatically hidden.
        /// </summary>
        public bool AccountForAccess { get; set; } = true;

        /// <summary>
        /// Performs the conversion of a <see cref="CFDSimulationWrapper" /> into a collapsed visibility object if it fails
        /// a filter.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the wrapper and values[1] the filter text; any other count leaves the
            // item visible.
            if (values?.Length == 2)
            {
                CFDSimulationWrapper wrapper = values[0] as CFDSimulationWrapper;

                if (wrapper != null)
                {
                    // With AccountForAccess set, inaccessible wrappers are hidden before any name
                    // filtering.
                    if (AccountForAccess && wrapper.AccessibleToProject == false)
                    {
                        return Visibility.Collapsed;
                    }

                    // Parsed terms are cached and re-split only when the filter value's hash
                    // changes; a null values[1] yields no terms.
                    int filterHash = values[1]?.GetHashCode() ?? 0;
                    if (filters == null || filterHash != this.filterHash)
                    {
                        // Project filter has changed.

                        filters = SplitFilterText(values[1]?.ToString());
                        this.filterHash = filterHash;
                    }

                    // An empty or blank filter yields no terms, so the item stays visible.
                    if (filters?.Length > 0)
                    {
                        // The name filter. If this is null or empty then no filtering is done based on name.

                        string name = wrapper.SimulationName;

                        // While a filter is active, inaccessible wrappers are hidden even with
                        // AccountForAccess off. Matching is case-sensitive: "fire east" matches
                        // "fire case east" but not "Fire east".
                        if (wrapper.AccessibleToProject == true && ContainsFilters(name, filters))
                        {
                            return Visibility.Visible;
                        }
                        else
                        {
                            return Visibility.Collapsed;
                        }
                    }
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Throws a <see cref="NotSupportedException" />.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        string[] filters;
        int filterHash;

        string[] SplitFilterText(string filter)
        {
            if (string.IsNullOrEmpty(filter) == false)
            {
                // Splits on single spaces and drops empty pieces, so runs of spaces yield no empty
                // terms.
                return filter.Split(' ').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            }
            else
            {
                return null;
            }
        }

        bool ContainsFilters(string str, string[] filters)
        {
            // Every term must appear, in any order.
            return filters.All(f => str.Contains(f));
        }
    }
}
