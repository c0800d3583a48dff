namespace Insight.CFD
{
    /// <summary>
    /// Available Types of HVAC Unit
    /// </summary>
    [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(typeof(HVACTypeItemsSource))]
    public enum HVACType { ActiveInlet, ActiveOutlet, PassiveOpening, PassiveOutlet, Throughflow };
}
