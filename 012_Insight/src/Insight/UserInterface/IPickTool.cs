/*
 * Contract for point-picking tools: a read-only IsSnappable beside settable grid and axis
 * snapping, a PointLimit paired with an IsLimited flag, and suspend and loop flags.
 */
namespace Insight.UserInterface
{
    interface IPickTool
    {
        string Instructions { get; set; }
        bool IsSnappable { get; }
        bool SnapToGrid { get; set; }
        bool SnapToAxis { get; set; }
        bool ShowDelta { get; set; }
        bool PickSuspended { get; set; }
        bool IsLimited { get; set; }
        int PointLimit { get; set; }
        bool CanLoop { get; set; }
        /// <summary>
        /// Because unCheck defaults to true, a call that omits it passes true.
        /// </summary>
        void Deactivate(bool unCheck = true);
    }
}
