using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.ViewModels;
using System.Collections.Generic;
using System.Drawing;


namespace Insight.Octrees
{
    /// <summary>
    /// Constructs a Radiation node with G and T properties
    /// </summary>
    public class RadiationNode : BaseVoxelNode<RadiationNode, RadiationEdge>
    {
        /// <summary>
        /// The incident radiation to the node
        /// </summary>
        internal float G { get; set; }
        /// <summary>
        /// The temperature of the node
        /// </summary>
        internal float T { get; set; }

        /// <summary>
        /// Did this node contact an External boundary?
        /// </summary>
        internal bool IsExternal { get; set; }

        /// <summary>
        /// Visualizes a radiation node by color in the viewport
        /// </summary>
        /// <param name="color"></param>
        /// <param name="octree"></param>
        /// <param name="lineWeight"></param>
        internal void Show(System.Windows.Media.Color color, RadiationOctree octree, float lineWeight = 5f)
        {
            // The WPF color is converted so that both overloads share one drawing path.
            Show(Utilities.ColorConversion(color), octree, lineWeight);
        }

        internal void Show(System.Drawing.Color color, RadiationOctree octree, float lineWeight = 5f)
        {
            Entity e = GetEntity(color, lineWeight);
            // The entity is moved into the global system before it is added to the preview layer.
            octree.Wrapper.TransformEntitiesToGlobalSystem(e);
            if (e != null)
                AppViewModel.Viewport.AddRemoveEntities(e, AppViewModel.Viewport.PreviewLayer, true, true);
        }

        internal static void ShowNodes(List<RadiationNode> nodes, System.Windows.Media.Color color, double angleFromX, int lineWeight = 5)
        {
            ShowNodes(nodes, Utilities.ColorConversion(color), angleFromX, lineWeight);

        }

        /// <summary>
        /// Shows a collection of  nodes in the viewport with a specified color and angle shift for visualization
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="color"></param>
        /// <param name="angleFromX"></param>
        /// <param name="lineWeight"></param>
        internal static void ShowNodes(List<RadiationNode> nodes, System.Drawing.Color color, double angleFromX, int lineWeight = 5)
        {
            // Unlike Show, these go to the debug layer and are rotated by angleFromX.
            PointCloud p = GetPointCloud(nodes, color, lineWeight);
            CFDOctree.TransformEntitiesToGlobalSystem(new List<PointCloud>() { p }, angleFromX);
            AppViewModel.Viewport.AddRemoveEntities(p, AppViewModel.Viewport.DebugLayer, true, true);
        }

        /// <summary>
        /// Provides the position, temperature (K), and black body incident power on each node
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // G is printed scaled by 0.001 as kW/m2, so it is held in W/m2. For example, G = 2500
            // prints as 2.50 kW/m2.
            return base.ToString() + ", " + (0.001f * G).ToString("N2") + " kW/m2";
        }
    }
}
