/*
 * Lets the measure pick tool also pick triangles from the CFD contours and isosurfaces that are
 * visible, each switched on by its own viewport setting. For each visible item, its octree is
 * queried with the pick ray's start point on the near plane and its viewing direction. The results
 * from both sources go into one list, which the base class then filters.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight;
using Insight.CFD.PostProcessing;
using Insight.Maths;
using Insight.UserInterface;
using InFlux.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    public class CFDMeasurePickTool : MeasurePickTool
    {
        /// <summary>
        /// The result starts empty, so if neither setting is on, or no item qualifies, an empty
        /// list goes to the filter.
        /// </summary>
        protected override List<InsightTriangle> SetAdditionalSurfaceTriangles()
        {
            List<InsightTriangle> triangles = new List<InsightTriangle>();

            if (AppViewModel.Viewport.PickToolSelectContours)
            {
                // Include the triangles in the surface contours.
                foreach (CFDContour contour in CFDProject.CurrentCFDProject.Contours.Where(c => c.Visible))
                {
                    // A contour with no octree is skipped. If either pick ray field is null, no
                    // contour adds triangles.
                    if (contour.Octree != null && pointOnNearPlane != null && forwardViewingVector != null)
                    {
                        triangles.AddRange(contour.Octree.GetTraversedObjects(pointOnNearPlane, forwardViewingVector));
                    }
                }
            }

            if (AppViewModel.Viewport.PickToolSelectIsosurfaces)
            {
                // Include the triangles from the isosurfaces.
                foreach (CFDIsosurface isosurface in CFDProject.CurrentCFDProject.Isosurfaces.Where(c => c.Visible))
                {
                    // The same guard as for contours: isosurfaces without an octree, or with no
                    // pick ray set, add nothing.
                    if (isosurface.Octree != null && pointOnNearPlane != null && forwardViewingVector != null)
                    {
                        triangles.AddRange(isosurface.Octree.GetTraversedObjects(pointOnNearPlane, forwardViewingVector));
                    }
                }
            }

            // Triangles from both sources are pooled, so the base class filter decides what is
            // finally selectable.
            return FilterSelectableTriangles(triangles);
        }
    }
}
