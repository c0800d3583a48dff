/*
 * Streamline direction choice; property-grid options come from StreamlineDirectionItemsSource.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD.PostProcessing
{
    [ItemsSource(typeof(StreamlineDirectionItemsSource))]
    public enum StreamlineDirection { Forward, Back, ForwardAndBack }
}
