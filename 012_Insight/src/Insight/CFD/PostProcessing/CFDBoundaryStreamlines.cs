using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using System.Drawing.Drawing2D;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// Represents the settings and values for a set of boundary condition streamlines in a CFD simulation.
    /// </summary>
    [Serializable]
    public class CFDBoundaryStreamlines : CFDStreamlines, INotifyPropertyChanged
    {
        private BoundaryCondition associatedBoundary;

        /// <summary>
        /// Gets or sets the boundary.
        /// </summary>
        [Category("Streamlines Parameters")]
        [DisplayName("Boundary")]
        [Description("The boundary for starting the streamlines")]
        public BoundaryCondition AssociatedBoundary
        {
            get { return associatedBoundary; }
            // A new boundary marks both the settings and the streamlines as stale.
            set { associatedBoundary = value; NotifyChanged("AssociatedBoundary"); IsUpToDate = false; StreamlinesUpToDate = false; }
        }

        #region Constructor

        [field: NonSerialized]
        /// <summary>
        /// Occurs when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of a CFDBoundaryStreamlines class.
        /// </summary>
        internal CFDBoundaryStreamlines()
        {
            InstantiatePreviewLabel("Preview: Streamlines");
            Variable = new PostVariable(Scalar.UMag, 1, 0, 1, "", "");
        }

        /// <summary>
        /// Initializes a new instance of a CFDBoundaryStreamlines class.
        /// </summary>
        /// <param name="wrapper">The associated CFDSimulationWrapper.</param>
        /// <param name="numStreamlines">The number of streamlines.</param>
        /// <param name="method">The method used to calculate the increment.</param>
        internal CFDBoundaryStreamlines(CFDSimulationWrapper wrapper, int numStreamlines, BoundaryCondition bc, StreamlineDirection direction = StreamlineDirection.Forward,
            float timeStep = .5f, int maxTimeSteps = 100, StreamlineIntegrationMethod method = StreamlineIntegrationMethod.SecondOrderMidPoint, string name = null)
            : this()
        {
            // Without a name, the number comes from the project's streamline count; with 4
            // existing this gives "Streamlines 05".
            Name = name == null ? "Streamlines " + (CFDProject.CurrentCFDProject.Streamlines.Count + 1).ToString("00") : name;
            SimulationWrapper = wrapper;
            NumStreamlines = numStreamlines;
            TimeStep = timeStep;
            NumTimeSteps = maxTimeSteps;
            IntegrationMethod = method;
            AssociatedBoundary = bc;
            // Entities must be generated before IsUpToDate is set true, because setting
            // AssociatedBoundary just cleared it.
            Entities = GenerateEntities();
            IsUpToDate = true;
            AutoRegen = true;
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// With no boundary, an empty list is returned.
        /// </summary>
        internal override List<Point3D> GetStartPoints()
        {
            List<Point3D> result = new List<Point3D>(NumStreamlines);
            if (AssociatedBoundary != null)
            {
                var xmin = AssociatedBoundary.BoundaryNodes.Select(bn => bn.Node.Position).ToList();
                // Seeds are drawn at random over a quad made from the bounding box of the boundary
                // node positions.
                var mesh = new InsightMesh(new BoundingBox(xmin).CrushIntoQuad());
                result = mesh.GetRandomPoints(NumStreamlines);
                var normal = BoundaryCondition.BoundaryNormals[AssociatedBoundary.NormalDirection];
                if (normal != null)
                {
                    // Seeds are shifted 1E-6 along the boundary normal so they start just off the
                    // surface. A unit normal (0, 0, 1) moves each point by 1E-6 in Z. With a null
                    // normal the points stay on the quad.
                    normal *= (float)1E-6;
                    result.ForEach(p =>
                    {
                        p.X += normal.X;
                        p.Y += normal.Y;
                        p.Z += normal.Z;
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Watches for property changes in this class.
        /// </summary>
        protected override void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Map_PropertyChanged(sender, e);
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        #endregion
    }
}
