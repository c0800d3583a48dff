using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// A class that holds a list of stream line directions for use in the property grid.
    /// </summary>
    public class StreamlineDirectionItemsSource : IItemsSource
    {
        /// <summary>
        /// Pairs each direction with its grid label. A direction missing from this list cannot be
        /// chosen in the grid.
        /// </summary>
        public ItemCollection GetValues()
        {
            return new ItemCollection { 
                { StreamlineDirection.Forward, "Forward Only"}, 
                { StreamlineDirection.Back, "Backward Only"}, 
                { StreamlineDirection.ForwardAndBack, "Forward and Back"}
            };
        }
    }
}
