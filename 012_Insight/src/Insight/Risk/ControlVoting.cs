/*
 * Five control voting choices, listed in the property grid via ControlVotingItemsSource and
 * numbered 0 to 4.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Risk
{
    [ItemsSource(typeof(ControlVotingItemsSource))]
    public enum ControlVoting
    {
        LoLo,           //default value
        HiLo,
        HiHi,
        Hi,
        HiLoLo
    }
}
