/*
 * Measure tool states, with OnStartPoint at value 0, then OnEndPoint and Holding.
 */
namespace Insight.UserInterface
{
    internal enum MeasurePickToolMode
    {
        OnStartPoint,
        OnEndPoint,
        Holding
    }
}
