/*
 * Supplies the property grid with the two group color system choices, each paired with its display
 * label.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Common
{
    public class GroupColorSystemItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            return new ItemCollection()
            {
                { GroupColorSystem.Default, "Default" },
                { GroupColorSystem.Group, "By Group" }
            };
        }
    }
}
