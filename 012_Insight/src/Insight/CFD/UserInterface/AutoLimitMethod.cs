/*
 * Limit choice, Variable or User; grid options come from AutoLimitMethodItemsSource.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;


namespace Insight.CFD.UserInterface
{
    [ItemsSource(typeof(AutoLimitMethodItemsSource))]
    public enum AutoLimitMethod { Variable, User};
}
