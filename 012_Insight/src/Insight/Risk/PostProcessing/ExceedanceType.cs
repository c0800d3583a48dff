/*
 * Direction of an exceedance test, listed via ExceedanceTypeItemsSource; GreaterThan is value 0.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Risk.PostProcessing
{
    [ItemsSource(typeof(ExceedanceTypeItemsSource))]
    public enum ExceedanceType
    {
        GreaterThan,
        LessThan
    }
}
