using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.PostProcessing;
using Insight.UserInterface.Custom_Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// A planar slice through the simulation domain at an offset along one axis. When the slice
    /// lies inside the domain, the preview shows the generated entities; otherwise it shows a
    /// translucent red quad.
    /// </summary>
    [Serializable()]
    public abstract class CFDPlaneVisual : CFDVisual
    {

        #region Field Variables
        protected LengthPoint planeOffset = new LengthPoint(); // the offset of the plane
        protected SimplePlane plane = SimplePlane.XY; // the plane at which the data is to be visualised
        protected OffsetSystem offsetCoordinateSystem;
        #endregion

        #region Properties
        /// <summary>
        /// The plane of the entity.
        /// </summary>
        [Category("Information"), DisplayName("Plane"), Description("The plane of the entity.")]
        [Editor(typeof(SimplePlaneEditor), typeof(SimplePlaneEditor))]
        public SimplePlane Plane
        {
            get { return plane; }
            set
            {
                // The name is set after the notification, so SetAutoName sees the new plane.
                plane = value;
                IsUpToDate = false;

                // Notify UI of changes
                NotifyChanged("Plane");

                // Auto-Set the name, if desired
                if (AutoName) SetAutoName();
            }
        }

        /// <summary>
        /// Gets the plane with the wrapper offset.
        /// </summary>
        internal devDept.Geometry.Plane GetPlaneWithWrapperOffset
        {
            get
            {
                // The origin is zero except along the plane normal. It is in wrapper domain
                // coordinates, not global ones.
                Point3D origin = new Point3D();
                switch (Plane.NormalCoordinate)
                {
                    case 0:
                        origin.X = WrapperDomainPlaneOffset;
                        break;
                    case 1:
                        origin.Y = WrapperDomainPlaneOffset;
                        break;
                    case 2:
                        origin.Z = WrapperDomainPlaneOffset;
                        break;
                }

                return new devDept.Geometry.Plane(origin, Plane.AxisZ);
            }
        }

        /// <summary>
        /// The offset of the contour from the base plane.
        /// </summary>
        [Category("Information"), DisplayName("Plane Offset"), Description("The offset of the contour from the base plane.")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint PlaneOffset
        {
            get { return planeOffset; }
            set
            {
                planeOffset = value;
                IsUpToDate = false;

                // Notify UI of changes
                NotifyChanged("PlaneOffset");

                // Auto-Set the name, if desired
                if (AutoName) SetAutoName();
            }
        }

        /// <summary>
        /// Gets the plane offset in the wrapper's domain co-ordinates.
        /// </summary>
        internal double WrapperDomainPlaneOffset
        {
            get
            {
                // In Global mode the offset is used as it is. Otherwise Z and X are measured from
                // the domain minimum and Y from the domain's middle. For example, Y from 0 to 10
                // with offset 2 gives 7.
                if (offsetCoordinateSystem == OffsetSystem.Global)
                    return PlaneOffset.Value;
                else switch (Plane.NormalCoordinate)
                    {
                        case 2:
                            return PlaneOffset.Value + SimulationWrapper.Domain.MinPoint.Z;
                        case 1:
                            return PlaneOffset.Value + 0.5 * (SimulationWrapper.Domain.MinPoint.Y + SimulationWrapper.Domain.MaxPoint.Y);
                        // Normal coordinate 0, and any other value, is treated as the X axis.
                        default:
                            return PlaneOffset.Value + SimulationWrapper.Domain.MinPoint.X;
                    }
            }
        }

        /// <summary>
        /// The co-ordinate system used for the plane offset.
        /// </summary>
        [Category("Information"), DisplayName("Plane Offset System"), Description("The co-ordinate system used for the plane offset.")]
        public OffsetSystem OffsetCoordinateSystem
        {
            get { return offsetCoordinateSystem; }
            set
            {
                // An unchanged value returns early, which avoids needless invalidation and
                // notifications.
                if (value == offsetCoordinateSystem) return;
                offsetCoordinateSystem = value;
                IsUpToDate = false;

                // Notify UI of changes
                NotifyChanged("OffsetCoordinateSystem");
                // OffsetSystemDescription depends on this value, so it is notified as well.
                NotifyChanged("OffsetSystemDescription");
            }
        }

        /// <summary>
        /// True if the plane is within the simulation, false otherwise.
        /// </summary>
        [Browsable(false)]
        internal bool WithinLimits
        {
            get
            {
                // Sim limits
                Point3D m1 = SimulationWrapper.Domain.MinPoint;
                Point3D m2 = SimulationWrapper.Domain.MaxPoint;

                // Plane limits
                double pOffset = WrapperDomainPlaneOffset;
                int nC = Plane.NormalCoordinate;

                // Both bounds are inclusive, so a plane lying exactly on a domain face counts as
                // within limits.
                return pOffset >= m1[nC] && pOffset <= m2[nC];
            }
        }
        #endregion

        #region Constructors
        protected CFDPlaneVisual() { }
        #endregion

        #region Overriden Methods
        /// <summary>
        /// Previews the plane visual on the Eyeshot window.
        /// </summary>
        internal override void PreviewVisual()
        {
            // Ensure simulation exists
            if (SimulationWrapper == null || SimulationWrapper.Simulation == null) return;

            // Variables
            Point3D p1, p2, p3, p4;
            double pOffset = WrapperDomainPlaneOffset;
            bool withinLimits;
            Point3D m1 = SimulationWrapper.Domain.MinPoint;
            Point3D m2 = SimulationWrapper.Domain.MaxPoint;

            // XY-Plane
            if (Plane.IsXYPlane)
            {
                // The corners are in octree coordinates and go around the rectangle in order, so
                // the quad does not cross itself.
                p1 = new Point3D(m1.X, m1.Y, pOffset);
                p2 = new Point3D(m2.X, m1.Y, pOffset);
                p3 = new Point3D(m2.X, m2.Y, pOffset);
                p4 = new Point3D(m1.X, m2.Y, pOffset);

                // Check the plane is within the two sets of limits
                withinLimits = pOffset >= m1.Z && pOffset <= m2.Z;
            }

            // YZ-Plane
            else if (Plane.IsYZPlane)
            {
                p1 = new Point3D(pOffset, m1.Y, m1.Z);
                p2 = new Point3D(pOffset, m1.Y, m2.Z);
                p3 = new Point3D(pOffset, m2.Y, m2.Z);
                p4 = new Point3D(pOffset, m2.Y, m1.Z);

                // Check the plane is within the two sets of limits
                withinLimits = pOffset >= m1.X && pOffset <= m2.X;
            }

            // ZX-Plane
            else if (Plane.IsZXPlane)
            {
                p1 = new Point3D(m1.X, pOffset, m1.Z);
                p2 = new Point3D(m2.X, pOffset, m1.Z);
                p3 = new Point3D(m2.X, pOffset, m2.Z);
                p4 = new Point3D(m1.X, pOffset, m2.Z);

                // Check the plane is within the two sets of limits
                withinLimits = pOffset >= m1.Y && pOffset <= m2.Y;
            }

            // Nonsense
            else
            {
                // An unrecognised plane gives a degenerate quad at the origin and is treated as
                // out of limits, so the red quad path runs.
                p1 = new Point3D();
                p2 = new Point3D();
                p3 = new Point3D();
                p4 = new Point3D();
                withinLimits = false;
            }

            // Get preview layer
            devDept.Eyeshot.Layer previewLayer = Insight.ViewModels.AppViewModel.Viewport.PreviewLayer;

            // Plane is within limits
            if (withinLimits)
            {
                // Inside the limits, the entities are regenerated and added to the preview layer
                // without further transformation.
                Entities = GenerateEntities();
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, previewLayer, true, true);
            }

            // Plane is outside limits
            else
            {
                // Add entity (using octree co-ordinates)
                Quad q = new Quad(p1, p2, p3, p4)
                {
                    ColorMethod = colorMethodType.byEntity,
                    Color = Color.FromArgb(128, Color.Red)
                };

                // Transform entity (from octree to global co-ordinates)
                SimulationWrapper.TransformEntitiesToGlobalSystem(q);
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(q, previewLayer, true, true);
            }

            // Set up a label
            if (PreviewLabel != null)
            {
                // p1 is in octree coordinates. The anchor is assigned first and then transformed
                // by RotationToGlobal to match the quad.
                PreviewLabel.AnchorPoint = p1;
                PreviewLabel.Visible = true;
                PreviewLabel.AnchorPoint.TransformBy(SimulationWrapper.RotationToGlobal);
            }

            // The viewport is invalidated once, after all preview entities and the label are in
            // place.
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Adds the plane as a quad (for when the plane falls outside the limits)
        /// </summary>
        internal void AddQuadEntity()
        {
            // Plane offset
            double pOffset = WrapperDomainPlaneOffset;
            // These corners match PreviewVisual. The result is a 50% transparent gray mesh that
            // replaces all current entities.
            Point3D m1 = SimulationWrapper.Domain.MinPoint;
            Point3D m2 = SimulationWrapper.Domain.MaxPoint;

            Point3D p1;
            Point3D p2;
            Point3D p3;
            Point3D p4;

            // XY-Plane
            if (Plane.IsXYPlane)
            {
                p1 = new Point3D(m1.X, m1.Y, pOffset);
                p2 = new Point3D(m2.X, m1.Y, pOffset);
                p3 = new Point3D(m2.X, m2.Y, pOffset);
                p4 = new Point3D(m1.X, m2.Y, pOffset);
            }

            // YZ-Plane
            else if (Plane.IsYZPlane)
            {
                p1 = new Point3D(pOffset, m1.Y, m1.Z);
                p2 = new Point3D(pOffset, m1.Y, m2.Z);
                p3 = new Point3D(pOffset, m2.Y, m2.Z);
                p4 = new Point3D(pOffset, m2.Y, m1.Z);
            }

            // ZX-Plane
            else if (Plane.IsZXPlane)
            {
                p1 = new Point3D(m1.X, pOffset, m1.Z);
                p2 = new Point3D(m2.X, pOffset, m1.Z);
                p3 = new Point3D(m2.X, pOffset, m2.Z);
                p4 = new Point3D(m1.X, pOffset, m2.Z);
            }

            // Nonsense
            else
            {
                // An unrecognised plane gives a degenerate quad at the origin.
                p1 = new Point3D();
                p2 = new Point3D();
                p3 = new Point3D();
                p4 = new Point3D();
            }

            // Form mesh (using octree co-ordinates)
            InsightMesh q = new InsightMesh(new Quad(p1, p2, p3, p4))
            {
                ColorMethod = colorMethodType.byEntity,
                Color = Color.FromArgb(128, Color.Gray)
            };

            // Transform to global co-ordinates
            SimulationWrapper.TransformEntitiesToGlobalSystem(q);

            // Insert into entities list
            Entities = new List<InsightMesh>(1) { q };
        }

        /// <summary>
        /// Gets a list of all nodes at the '0' or '1' index.
        /// </summary>
        internal CFDNode[] GetAllNodes(int d, bool plus, CFDVoxel voxel)
        {
            // d selects a row of the chosen node table, and plus picks the plus or minus table. d
            // must be a valid row index.
            int[,] nodeIndices = plus ? NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.plusNodes :
                NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.minusNodes;
            // The four nodes are returned in the table's order.
            return new[] { voxel.Nodes[nodeIndices[d, 0]], voxel.Nodes[nodeIndices[d, 1]], voxel.Nodes[nodeIndices[d, 2]], voxel.Nodes[nodeIndices[d, 3]] };
        }

        /// <summary>
        /// Gets the plane's string.
        /// </summary>
        protected string GetPlaneString()
        {
            // Only a normal exactly equal to +Z or +Y matches. Any other normal, including -Z,
            // yields "x". For example, a plane with a +Z normal produces "z = " followed by the
            // offset text.
            string normString = "";

            // XY Plane - '0' index
            if (Vector3D.Dot(plane.AxisZ, Vector3D.AxisZ) == 1) normString = "z";

            // XZ Plane - '1' index
            else if (Vector3D.Dot(plane.AxisZ, Vector3D.AxisY) == 1) normString = "y";

            // YX Plane - '2' index
            else normString = "x";

            return String.Format("{0} = {1}", normString, PlaneOffset.ToNeatString());
        }
        #endregion

    }
}
