using System.Linq;
using devDept.Eyeshot.Entities;
using Insight.Maths;
using Insight.ViewModels;

namespace Insight
{
    public partial class InsightAppSetup
    {
        /// <summary>
        /// Shows or hides the edges of every mesh in the viewport as ShowEdges says.
        /// </summary>
        internal void SetEdges()
        {
            var edgeStyle = ShowEdges ? meshEdgeStyleType.AllEdges : meshEdgeStyleType.None;
            foreach (var mesh in AppViewModel.Viewport.Entities.OfType<InsightMesh>())
                mesh.EdgeStyle = edgeStyle;
        }
    }
}
