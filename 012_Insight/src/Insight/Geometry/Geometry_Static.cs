#pragma warning disable 1591
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;
using devDept.Geometry;
using Insight.ViewModels;
using Insight.UserInterface;

namespace Insight.Geometry
{
    public partial class Geometry
    {
        /// <summary>
        /// This method auto-corrects the name to something unambiguous
        /// compared to the rest of the geometry in the project
        /// </summary>
        /// <param name="Name">name (file name) of the geometry</param>
        /// <returns>Unambiguous name of the geometry compared to the rest of the geometry in the list</returns>
        internal static string UniqueGeometryName(string Name)
        {
            // Example: "Part" becomes "Part (1)", "Part (2)" becomes "Part (3)", and "Part (x)"
            // becomes "Part (x) (1)". The loop repeats until no geometry has the name.
            if (Project.Current.Geometry.Count == 0)
            {
                return Name;
            }
            else
            {
                bool ambiguous = true;
                while (ambiguous)
                {
                    ambiguous = Project.Current.Geometry.Any((g) => g.Name.Equals(Name));
                    if (ambiguous)
                    {
                        int indexOfParanethesesStart = Name.LastIndexOf('(');
                        int indexOfParanethesesEnd = Name.LastIndexOf(')');
                        int valueInParaneheses;
                        int lengthBetweenParantheses = indexOfParanethesesEnd - indexOfParanethesesStart - 1;

                        // The counter is incremented only when the name ends with "(digits)" and
                        // "(" is not the first character.
                        if (indexOfParanethesesStart > 0 && indexOfParanethesesEnd == (Name.Length - 1) && lengthBetweenParantheses > 0)
                        {
                            if (Int32.TryParse(Name.Substring(indexOfParanethesesStart + 1, lengthBetweenParantheses), out valueInParaneheses))
                            {
                                Name = Name.Substring(0, indexOfParanethesesStart + 1) + (valueInParaneheses + 1).ToString() + ")";
                            }
                            else
                            {
                                Name = Name + " (1)";
                            }
                        }
                        else
                        {
                            Name = Name + " (1)";
                        }
                    }
                }
            }

            return Name;
        }


        /// <summary>
        /// Background process for cropping
        /// </summary>
        internal static void CropGeometries(List<Geometry> geometries, Point3D p, Vector3D d, bool removeOutside = true, bool removeIfNoneRemains = true)
		{
			if (geometries.Count > 0)
			{
                // Normalised so Origin is the min corner and Extents is non-negative. Example: p =
                // (5,0,0) and d = (-2,1,1) give Origin (3,0,0) and Extents (2,1,1).
                Point3D p2 = p + d;

                CropParameters.Origin = Utilities.GetMinPoint(p, p2);
                CropParameters.Extents = Vector3D.Subtract(Utilities.GetMaxPoint(p, p2), CropParameters.Origin);
				CropParameters.GeometryToCrop = geometries;
				CropParameters.RemoveOutside = removeOutside;
				CropParameters.RemoveIfNoneRemains = removeIfNoneRemains;
				// MultipleCrop stops each Crop from notifying the project. IsRunningInBackground
				// makes Crop leave the viewport alone.
				CropParameters.MultipleCrop = true;
				CropParameters.IsRunningInBackground = true;

				InsightApp.Current.NewNotificationWindow("Cropping Geometry", "Cropping Geometry", null, false, true);

				foreach (var g in CropParameters.GeometryToCrop)
				{
					// All entities leave the viewport before the work starts; CropWorkComplete
					// re-adds the ones that remain.
					foreach (var e in g.Entities)
						AppViewModel.Viewport.AddRemoveEntities(e, AppViewModel.Viewport.Layers[e.LayerIndex], false, true);
				}

				// Invalidation stays held until CropWorkComplete releases it.
				AppViewModel.HoldViewportInvalidate = true;

				InsightApp.Current.AddWorkUnit(new Action(CropGeometriesDoWork), new Action(CropWorkComplete), "Cropping Geometry");
			}
		}


        /// <summary>
        /// Does some cropping work inside the background task
        /// </summary>
        internal static void CropGeometriesDoWork()
        {
            int currentGeoCount = 0;
            int totalGeoCount = CropParameters.GeometryToCrop.Count;
            foreach (var geo in CropParameters.GeometryToCrop)
            {
                currentGeoCount++;
                InsightApp.Current.NotificationWindow.UpdateTitle("Cropping Geometry (" + currentGeoCount.ToString() + "/" + totalGeoCount.ToString() + ")");
                InsightApp.Current.NotificationWindow.UpdateText("Cropping " + geo.Name);
                geo.Crop();
            }
        }


        /// <summary>
        /// CropGeometries Complete: Final cleanup
        /// </summary>
        internal static void CropWorkComplete()
        {
            InsightApp.Current.ResetProgress();
            foreach (var geo in CropParameters.GeometryToCrop)
            {
                // Geometries removed by the crop are skipped; their Entities is null after Remove.
                if (!geo.InRemoval)
                {
                    geo.RemoveUnusedLayers();
                    AppViewModel.Viewport.AddRemoveEntities(geo.Entities, null, true, false);
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport(true);
            InsightApp.Current.NotificationWindow.HideWindow("Geometry Cropping Complete.", true, 1);

            Project.Current.NotifyGeometryChanged(null, false);
        }

        /// <summary>
        ///	Ray tracer triangle intersection function that performs trace through all enabled geometries of the project
        /// </summary>
        /// <param name="p1">origin of the ray in WCS</param>
        /// <param name="D">direction of the ray in WCS</param>
        /// <param name="firstIntersectionOnly">true if the method should just be checking the intersection, but doesn't return the object that was intersected</param>
        /// <returns>intersecion in the lengthUnit used in the project</returns>
        internal static double RayIntersection(Point3D p1, Vector3D D, bool firstIntersectionOnly = false)
        {
            return RayIntersection(p1, D, Project.Current.Geometry.Where((g) => g.Enabled).ToList(), firstIntersectionOnly);
        }

        /// <summary>
        ///	Ray tracer triangle intersection function that performs trace through the given geometries
        ///	Uses Geometry Octree
        /// </summary>
        /// <param name="p1">origin of the ray in WCS</param>
        /// <param name="D">direction of the ray in WCS</param>
        /// <param name="geometries">geometries that still define the scenario</param>
        /// <param name="firstIntersectionOnly">true if the method should just be checking the intersection, but doesn't return 
        /// the object that was intersected or the intersection distance.</param>
        /// <returns>returns the intersecion in the lengthUnit used in the project</returns>
        internal static double RayIntersection(Point3D p1, Vector3D D, List<Geometry> geometries, bool firstIntersectionOnly = false)
        {
            // The search runs from p1 to p1 + retVal * D, starting with retVal = 1. The result is
            // a multiple of D, and 1 when nothing is hit. Each later geometry searches only up to
            // the nearest hit found so far.
            double retVal = 1; //Metre
            double intersection;

            Point3D p2 = new Point3D();

            foreach (Geometry geom in geometries.Where((g) => g.Octree != null))
            {
                p2.X = p1.X + retVal * D.X;
                p2.Y = p1.Y + retVal * D.Y;
                p2.Z = p1.Z + retVal * D.Z;

                foreach (GeometryVoxel geoVoxel in geom.Octree.GetTraversedVoxels(p1, p2).Where((v) => v.ContainedObjects.Count > 0).ToList())
                {
                    intersection = (InsightTriangle.RayTriangleIntersection(p1.X, p1.Y, p1.Z, retVal * D.X, retVal * D.Y, retVal * D.Z,
                            geoVoxel.ContainedObjects, false, false) * retVal);
                    if (intersection < retVal)
                    {
                        retVal = intersection;
                        // The search in this geometry stops at the first voxel that gives a closer
                        // hit.
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// This method determines if a ray intersects any enabled geometry
        /// </summary>
        /// <param name="P0">Ray origin</param>
        /// <param name="D">Ray Direction</param>
        /// <returns>true if there was an intersection</returns>
        internal static bool DoesRayIntersectAnyGeometry(Point3D P0, Vector3D D)
        {
            // Geometries without an octree are skipped.
            foreach (Geometry geom in Project.Current.Geometry.Where((g) => g.Enabled && g.Octree != null))
            {
                if (InsightTriangle.RayIntersectsTriangles(P0, D, geom.Octree.GetTraversedObjects(P0, D, false)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Simplifies the selected geometries by adjusting their chord error value. Sets up the infrastructure for
        /// simplification of geometries during analysis. Not meant to be used as a scripting function.
        /// </summary>
        /// <param name="geometries">geometries to simplify</param>
        /// <param name="chordError">chord error to simplify the geometries by</param>
        internal static void SimplifyGeometries(List<Geometry> geometries, double chordError)
        {
            if (geometries.Count > 0)
            {
                SimplificationParameters.ChordError = chordError;
                // Only geometries with a smaller chord error are simplified, because
                // simplification only raises the error.
                SimplificationParameters.GeometryToSimplify = geometries.Where((g) => g.ChordError < chordError).ToList();

                if (SimplificationParameters.GeometryToSimplify.Count == 0)
                {
                    InsightApp.IssueInfo("All geometries have chord errors which are already greater than the specified chord error. " +
                                         "\n\nTo simplify the geometry, specify a chord error greater than current geometry error."
                        , "Geometry Simplification");
                    return;
                }

                InsightApp.Current.NewNotificationWindow("Simplifying Geometry", "Simplifying Geometry", null, false, true);

                foreach (var geo in SimplificationParameters.GeometryToSimplify)
                {
                    // Entities leave the viewport during the work and are re-added in
                    // SimplifyWorkComplete.
                    AppViewModel.Viewport.AddRemoveEntities(geo.Entities, null, false, false);
                    geo.reportSimplification = true;
                }

                InsightApp.Current.AddWorkUnit(new Action(SimplifyDoWork), new Action(SimplifyWorkComplete), "Simplifying Geometry");
            }
        }

        /// <summary>
        /// Does simplification Work in Background Thread
        /// </summary>
        internal static void SimplifyDoWork()
        {
            int geoCount = 0;
            foreach (var geo in SimplificationParameters.GeometryToSimplify)
            {
                geoCount++;
                InsightApp.Current.NotificationWindow.UpdateTitle("Simplifying Geometry (" + geoCount.ToString() + "/" + SimplificationParameters.GeometryToSimplify.Count.ToString() + ")");
                InsightApp.Current.NotificationWindow.UpdateText("Simplifying " + geo.Name);

                // Checked again here in case the chord error changed after queuing.
                if (geo.ChordError < SimplificationParameters.ChordError)
                {
                    geo.ChordError = SimplificationParameters.ChordError;
                    geo.Simplify();
                }
            }
        }

        /// <summary>
        /// Re-adds the simplified geometry and updates the user interface
        /// </summary>
        internal static void SimplifyWorkComplete()
        {
            //the final part of the background task
            InsightApp.Current.ResetProgress();
            foreach (var geo in SimplificationParameters.GeometryToSimplify)
            {
                AppViewModel.Viewport.AddRemoveEntities(geo.Entities, null, true, false);
            }

            //ensure that everything is recreated
            AppViewModel.InvalidateViewport(false);
            InsightApp.Current.NotificationWindow.HideWindow("Geometry Simplification Complete.", true, 1);

            Project.Current.NotifyGeometryChanged(null, false);
        }

        /// <summary>
        /// Removes all geometry
        /// </summary>
        internal static void RemoveAll()
        {
            AppViewModel.HoldViewportInvalidate = true;
            // Iterates backwards because each Remove takes the geometry out of
            // Project.Current.Geometry. Invalidation is held until all removals are done.
            for (int i = Project.Current.Geometry.Count - 1; i >= 0; i--)
            {
                Project.Current.Geometry[i].Remove(i == 0);
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport(true);
        }

        /// <summary>
        /// Regenerates all geometry that is not up to date
        /// </summary>
        internal static void UpdateAllAction()
        {
            if (Project.Current.Geometry == null)
                return;

            AppViewModel.HoldViewportInvalidate = true;

            InsightApp.Current.MakeProgressIndeterminate("Updating Geometry");
            // Bounding boxes are computed in parallel. Mesh regeneration and octree builds then
            // run one geometry at a time.
            Parallel.For(0, Project.Current.Geometry.Count, ProjectOptions.parallelOptions, (i) =>
            {
                Geometry g = Project.Current.Geometry[i];

                g.isReportingProgress = false;

                if (!g.isUpToDate)
                {
                    g.CalcBoundingBox();
                }
            });

            // Different from the stand-alone RegenInBackground function because it doesn't call InsightApp Work function but does the full work
            foreach (var geom in Project.Current.Geometry)
            {
                if (!geom.isUpToDate)
                    foreach (var e in geom.Entities.Where((e) => e is InsightMesh))
                        ((InsightMesh)e).RegenMesh();
            }
            foreach (var geom in Project.Current.Geometry)
            {
                if (!geom.isUpToDate)
                {
                    geom.GenerateOctree();
                    geom.PositionLabel();
                    geom.IsUpToDate = true;
                }
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport(true);
            InsightApp.Current.ResetProgress();
        }

        /// <summary>
        /// Fades the viewport
        /// </summary>
        internal static void FadeAll()
        {
            Project.Current.Geometry.ToList().ForEach((g) => { g.Faded = true; });
        }


        /// <summary>
        /// Unfades the viewport
        /// </summary>
        internal static void UnFadeAll()
        {
            Project.Current.Geometry.Where((g) => g.Faded).ToList().ForEach((g) => { g.Faded = false; });
        }

        /// <summary>
        /// Merges all geometries together into a single geometry object
        /// </summary>
        internal static void MergeAll()
        {
            // ConstructGeometryCommon sets the colour method, visibility, bounding box and label,
            // and queues a background regen.
            Merge(Project.Current.Geometry.ToList()).ConstructGeometryCommon();
        }

        /// <summary>
        /// Merges a list of geometries into a single Geometry exactly
        /// as you'd expect.  Any geometry already inside of the Geometry list
        /// will not be affected.
        /// </summary>
        /// <param name="geometries">geometry to merge</param>
        /// <returns>merged Geometry to set in the project.</returns>
        internal static Geometry Merge(List<Geometry> geometries)
        {
            // The new geometry starts with a default layer and no entities, so RemoveUnusedLayers
            // removes that layer.
            Geometry merged = new Geometry();

            merged.RemoveUnusedLayers();

            // Flush out my entites, layers
            foreach (Geometry g in geometries)
            {
                if (g.Octree != null)
                    g.Octree.Clear();
                g.Octree = null;
                g.IsUpToDate = false;
                AppViewModel.Viewport.RemoveLabel(g.GeometryLabel, false);
            }

            // Each source geometry gets one new layer index, starting at the current viewport
            // count. For example, 12 layers and three sources give 12, 13 and 14.
            int layerIndex = AppViewModel.Viewport.Layers.Count;
            merged.Entities = new List<Entity>();
            // Mean of the sources; for example, 0 and 0.02 give 0.01.
            merged.ChordError = geometries.Average((g) => g.ChordError);

            foreach (Geometry g in geometries)
            {
                merged.Entities.AddRange(g.Entities);
                LayerViewModel lvm = new LayerViewModel(g.Name, merged.FaceColor);
                merged.LayerViewModels.Add(lvm);

                // We need to adjust the layer indices as we move the entities around
                g.Entities.ForEach((e) =>
                {
                    e.LayerIndex = layerIndex;
                });

                // We need to flush out the layers
                g.Entities = new List<Entity>();
                g.RemoveUnusedLayers();

                ++layerIndex;
            }

            // The project list is rebuilt with the merged geometry appended and the sources
            // excluded.
            Project.Current.Geometry = new ObservableCollection<Geometry>(Project.Current.Geometry.ToList().Concat(new List<Geometry>(1) { merged }).Except(geometries));
            Project.Current.NotifyGeometryChanged(merged, false);

            return merged;
        }
    }
}
