/*
 * Mouse modes for equipment selection: Surface, Entity or Dragging, with Surface the zero default.
 */
namespace Insight.UserInterface{
    using Insight.PostProcessing;
    using Insight.Risk;
    using Insight.Optimization;
    using Insight.Octrees;

    enum EquipmentSelectionMouseMode
    {
        Surface,
        Entity,
        Dragging
    }
}
