/*
 * Plot cancel states: Continue = 0, then two cancellation sources, 1 and 2.
 */
namespace Teigha.PlottingServices
{
    public enum PlotCancelStatus
    {
        Continue = 0,
        CanceledByCaller = 1,
        CanceledByCancelAllButton = 2
    }
}
