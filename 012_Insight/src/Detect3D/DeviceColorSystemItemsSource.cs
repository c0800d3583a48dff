/*
 * Supplies the property grid's choices for DeviceColorSystem, pairing each enum value with the
 * label shown to the user.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Insight;

namespace Detect3D
{
    public class DeviceColorSystemItemsSource : IItemsSource
    {
        public ItemCollection GetValues() {

            return new ItemCollection {

                { DeviceColorSystem.Default, "Default"},
                { DeviceColorSystem.Group, "By Group"}
            };
        }
    }
}
