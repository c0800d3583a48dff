/*
 * Supplies the property grid with the two colour map range choices, pairing each AutoLimitMethod
 * value with its display label.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD.UserInterface
{
    public class AutoLimitMethodItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            return new ItemCollection() {
                { AutoLimitMethod.Variable, "Variable Min-Max" },
                { AutoLimitMethod.User, "User Defined" }
            };
        }
    }
}
