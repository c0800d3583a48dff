/*
 * Algorithm choices, listed via OptimizationAlgorithmItemsSource; None comes last, so Greedy is
 * the zero default.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Risk
{
    [ItemsSource(typeof(OptimizationAlgorithmItemsSource))]
    public enum OptimizationAlgorithm
    {
        Greedy,
        Optimal,
        Genetic,
        None
    }
}
