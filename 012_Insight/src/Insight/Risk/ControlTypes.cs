/*
 * Supplies fixed drop-down choices that a property grid shows for three enum-typed settings,
 * pairing each enum value with a display label. Each class implements the toolkit's IItemsSource;
 * the grid calls GetValues to fill the list, and entries appear in the order they are added.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Risk
{
    public class ControlVotingItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            // The label is only what the user sees; the setting stores the enum member paired with
            // it.
            return new ItemCollection() { { ControlVoting.LoLo, "Lo-Lo" }, { ControlVoting.HiLo, "Hi-Lo" }, { ControlVoting.HiHi, "Hi-Hi" }, { ControlVoting.Hi, "Hi" }, { ControlVoting.HiLoLo, "Hi or Lo-Lo" } };
        }
    }

    public class OptimizationAlgorithmItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            return new ItemCollection() { { OptimizationAlgorithm.Greedy, "Greedy Algorithm" }, { OptimizationAlgorithm.Optimal, "Optimal Layout" }, { OptimizationAlgorithm.None, "None - Evaluate Layout" } };
        }
    }

    public class InitialLayoutOptionsItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            return new ItemCollection() { { InitialLayoutOptions.Ignore, "Ignore" }, { InitialLayoutOptions.FreezeLocations, "Freeze Locations" } };
        }
    }
}
