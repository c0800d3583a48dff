/*
 * Risk data kinds, listed in the property grid through RiskDataTypeItemsSource and numbered 0 to
 * 3.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Risk
{
    [ItemsSource(typeof(RiskDataTypeItemsSource))]
    public enum RiskDataType
    {
        Scenario,   //default value
        Frequency,
        Risk,
        Probability
    }
}
