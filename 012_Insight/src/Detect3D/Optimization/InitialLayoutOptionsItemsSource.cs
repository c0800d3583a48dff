/*
 * Supplies the three InitialLayoutOptions values, paired with display labels, as a choice list for
 * the Xceed property grid.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D.Optimization
{
    public class InitialLayoutOptionsItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            return new ItemCollection
            {
                {InitialLayoutOptions.Ignore, "Ignore" }, {InitialLayoutOptions.FreezeLocations, "Freeze Locations" },
                {InitialLayoutOptions.FreezeAnglesAndLocations, "Freeze Angles and Locations" }
            };
        }
    }
}
