using Insight.Common;
using Insight.Maths;
using Insight.ViewModels;
using Insight.Geometry;
using Insight.PostProcessing;
using devDept.Eyeshot.Entities;
using Insight.Octrees;
using Insight.UserInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD.PostProcessing
{
    [Serializable()]
    [DisplayName("Isosurface")]
    public class CFDIsosurface : CFDVisual, INotifyPropertyChanged, IDeserializationCallback
    {
        private double isoValue;
        [NonSerialized]
        private GeometryOctree octree;

        internal override bool InProject => (CFDProject.CurrentCFDProject.Isosurfaces != null && CFDProject.CurrentCFDProject.Isosurfaces.Contains(this));

        internal override devDept.Eyeshot.Layer Layer => AppViewModel.Viewport.IsosurfacesLayer;

        #region Properties

        [Category("CFD Parameters")]
        [DisplayName("Value")]
        [Description("The value of the isosurface.")]
        public double IsoValue
        {
            get { return isoValue; }
            set
            {
                isoValue = value;
                IsUpToDate = false;
                PropertyChanged.Raise(this, "IsoValue");
                if (AutoName) { SetAutoName(); }
            }
        }

        [Browsable(false)]
        public Color ActiveColor
        {
            get
            {
                // Any ColorStyle other than these three throws. GenerateEntities and
                // ColorByColorMap both read this property.
                if (this.ColorMethod == ColorStyle.Constant)
                {
                    return this.Color;
                }
                else if (this.ColorMethod == ColorStyle.ColorMap)
                {
                    return Map.GetColorForValue(IsoValue);
                }
                else if (this.ColorMethod == ColorStyle.DefaultColorMap)
                {
                    return CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap.GetColorForValue(IsoValue);
                }
                else
                {
                    throw new Exception("Color Method not implemented");
                }
            }
        }

        [Browsable(false)]
        internal GeometryOctree Octree { get => octree; set => octree = value; }

        [Browsable(false)]
        public ICommand ExportToCADCommand
        {
            // Each read creates a new command object.
            get { return new DelegateCommand(ExportToCAD); }
        }

        #endregion // Properties

        #region Fields
        private int smoothingPasses = 1;
        private SmoothingMethod smoothingMethod = SmoothingMethod.Laplacian;
        #endregion // Fields

        #region Constructors

        /// <summary>
        /// A constructor for making prototypes.
        /// </summary>
        internal CFDIsosurface()
        {
            InstantiatePreviewLabel("Preview: Isosurface");
        }

        /// <summary>
        /// Smoothing settings are not passed, so the copy starts with one Laplacian pass. IsoValue
        /// passes through float and may lose precision.
        /// </summary>
        internal CFDIsosurface(CFDIsosurface another) : this(another.SimulationWrapper, another.Variable, (float)another.IsoValue)
        {
        }

        internal CFDIsosurface(CFDSimulationWrapper wrapper, PostVariable variable, float value) : this()
        {
            SimulationWrapper = wrapper;
            Variable = variable;
            // IsoValue is assigned through the property, so the name and change event are set
            // before generation.
            IsoValue = value;
            Entities = GenerateEntities();
            IsUpToDate = true;
            AutoRegen = true;
        }
        #region Smoothing
        [Category("Smoothing")]
        [DisplayName("Passes")]
        [Description("The number of smoothing passes.")]
        [Browsable(false)]
        public int SmoothingPasses
        {
            get { return smoothingPasses; }
            set
            {
                // Compared before clamping. A negative value is stored as 0.
                bool updateMesh = smoothingPasses != value && SmoothingMethod != SmoothingMethod.None;
                smoothingPasses = Math.Max(value, 0);
                if (updateMesh) { IsUpToDate = false; }
                PropertyChanged.Raise(this, "SmoothingPasses");
            }
        }
        [Category("Smoothing")]
        [DisplayName("Method")]
        [Description("The smoothing method.")]
        [Browsable(false)]
        public SmoothingMethod SmoothingMethod
        {
            get { return smoothingMethod; }
            set
            {
                // A change of method alters the mesh only when at least one pass is set.
                bool updateMesh = smoothingMethod != value && SmoothingPasses > 0;
                smoothingMethod = value;
                if (updateMesh) { IsUpToDate = false; }
                PropertyChanged.Raise(this, "SmoothingMethod");
            }
        }
        #endregion // Smothing
        #endregion // Constructors

        internal override List<InsightMesh> GenerateEntities()
        {
            // Initialize the entity list. It will have a single entity.
            List<InsightMesh> entities = new List<InsightMesh>(1);

            if (Variable != null && DataOctree != null)
            {
                // Calculate the mesh
                IsosurfaceOctree isoOctree = new IsosurfaceOctree(DataOctree, Variable.GetValue, (float)IsoValue);
                InsightMesh mesh = isoOctree.MarchingCubes((n) => n.Value, (float)IsoValue);
                // The helper octree is cleared once the mesh exists.
                isoOctree.Clear();

                // Get the color
                Color activeColor = this.ActiveColor;

                if (mesh != null)
                {
                    // The mesh is made watertight before smoothing.
                    mesh.MakeWatertight();
                    mesh.Smooth(SmoothingMethod, SmoothingPasses);

                    mesh.Color = activeColor;
                    mesh.ColorMethod = colorMethodType.byEntity;
                    entities.Add(mesh);

                    SimulationWrapper.TransformEntitiesToGlobalSystem(entities);
                }
            }

            return entities;
        }

        private void ExportToCAD(object obj)
        {
            // Only the first entity is exported; GenerateEntities adds at most one.
            if (Entities != null && Entities.Count > 0 && Entities[0] != null)
            {
                Entities[0].ExportToCAD("mesh");
            }
        }

        #region Regeneration

        /// <summary>
        /// Performs the isosurface calculation (potentially in a background thread).
        /// </summary>
        protected override void DoWork()
        {
            base.DoWork();

            RegenerateOctree();
        }

        private void RegenerateOctree()
        {
            if (Entities == null || Entities.Count == 0 || Entities.All(e => e == null))
            {
                Octree = null;
                return;
            }

            List<Entity> entities = Entities.Where(e => e != null).ToList<Entity>();
            Geometry.Geometry geom = new Insight.Geometry.Geometry(entities, AppViewModel.Viewport.UtilityLayer, false, false);
            // The octree comes from a Geometry built on the utility layer with progress reporting
            // off.
            geom.ConstructGeometry(entities, AppViewModel.Viewport.UtilityLayer, false, false);
            geom.isReportingProgress = false;
            geom.ColorMethod = GeometryColorMethod.Entity;
            geom.Regen();

            Octree = geom.Octree;
        }

        #endregion // Regeneration

        #region Geometry Methods

        private bool UseEdgeForInterpolation(CFDEdge edge)
        {
            float startnodevalue = Variable.GetValue(edge.StartNode);
            float endnodevalue = Variable.GetValue(edge.EndNode);

            // Comparisons are strict, so an edge with a node exactly at IsoValue is not counted as
            // crossing.
            if ((startnodevalue > IsoValue && endnodevalue < IsoValue) ||
                (startnodevalue < IsoValue && endnodevalue > IsoValue))
            {   //if isosurface goes between interval, use it
                return true;
            }

            // If it does not lie within interval
            return false;
        }

        /// <summary>
        /// Interpolates the positions of the nodes given the value of the variable along the edge.
        /// </summary>
        /// <param name="startNode"></param>
        /// <param name="endNode"></param>
        /// <param name="direction"></param>
        /// <param name="vertices"></param>
        /// <returns></returns>
        internal int Interpolate(CFDNode startNode, CFDNode endNode, int direction, List<Point3F> vertices)
        {
            // Determine which edge to use, problem occurs of the edge connects a node to a dive
            // This checks if that edge intersects isosurface
            // return false if not and find next edge along dimension direction
            CFDEdge edge = startNode.GetPlusEdge(direction);
            // The walk follows plus edges toward endNode and stops at the first edge that crosses
            // the iso-value.
            while (edge.EndNode != endNode)
            {
                if ( UseEdgeForInterpolation(edge) )
                { // There is a p_higher chance this occurs on the first iteration
                    break;
                }

                // If this doesn't yield a useable edge, traverse the stencil, return the endNode of a found plus-configured edge
                edge = edge.EndNode.GetPlusEdge(direction);
            }

            // If none are found on the first pass, return the original edge
            if (!UseEdgeForInterpolation(edge))
            {
                // If we step through and end-up back at the original edge, then the isosurface does not fall within this range and marching cubes methods are misling
                edge = startNode.GetPlusEdge(direction);
            }

            // Check for preexisting interpolations on this edge
            if (edge.Flag)
            {
                return edge.IsoIndex;
            }

            float val1 = Variable.GetValue(edge.StartNode);
            float val2 = Variable.GetValue(edge.EndNode);

            // Add triangles
            // Interpolate the iso-value between the start and end
            if (val1 == val2 || IsoValue > Math.Max(val1, val2) || IsoValue < Math.Min(val1, val2))
            {   //No interpolation necessary (should not occur?)
                // With no crossing, the start node position stands in for the vertex.
                vertices.Add(edge.StartNode.Position);
            }
            else
            { // Interpolation required
                // For example, val1 = 2, val2 = 6 and IsoValue = 3 give t = 0.25, a quarter of the
                // way from the start node. The equal-value case is excluded above, so the divisor
                // is never zero.
                float t = ((float)IsoValue - val1) / (val2 - val1);
                vertices.Add(((1 - t) * edge.StartNode.Position) + (t * edge.EndNode.Position));
            }
            // Flag edge as interpolated
            edge.Flag = true;
            edge.IsoIndex = vertices.Count - 1;

            return edge.IsoIndex;
        }

        #endregion // Geometry Methods

        /// <summary>
        /// Adds this visual to the list of isosurfaces on the CFDProject.
        /// </summary>
        internal override void AddToContainer()
        {
            CFDProject.CurrentCFDProject.Isosurfaces.Add(this);
        }

        /// <summary>
        /// Removes this isosurface from the CFDProject.
        /// </summary>
        internal override void RemoveFromContainer()
        {
            CFDProject.CurrentCFDProject.Isosurfaces.Remove(this);
            Octree = null;
        }

        internal override void NotifyChanged(string propertyName)
        {
            // Not all properties have to be entirely refreshed.
            PropertyChanged.Raise(this, propertyName);

            // ActiveColor is derived from these properties, so it is raised again for bindings.
            if (propertyName == "Color" || propertyName == "Map" || propertyName == "ColorMethod") PropertyChanged.Raise(this, "ActiveColor");
        }

        internal override void ColorByColorMap()
        {
            // Colours and the viewport are changed on the UI thread. Every non-null entity gets
            // the same colour.
            InsightApp.InUIThread(() =>
            {
                // Get the color
                Color activeColor = this.ActiveColor;
                PropertyChanged.Raise(this, "ActiveColor");

                if (Entities != null)
                {
                    for (int i = 0; i < Entities.Count; i++)
                    {
                        if (Entities[i] != null)
                        {
                            Entities[i].Color = activeColor;
                        }
                    }
                }

                AppViewModel.InvalidateViewport();
            });
        }

        /// <summary>
        /// Sets the name of the CFD Isosurface based on the parameters of the wrapper and the isosurface.
        /// </summary>
        protected override void SetAutoName()
        {
            if (SimulationWrapper != null && Variable != null) { Name = Variable.Name + " at " + IsoValue.ToString() + " " + Variable.UnitString; }
            else Name = "Isosurface";
        }

        protected override void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsRegenActive)
            {
                // Any map change can alter the colour for IsoValue, so ActiveColor is raised and
                // entities are recoloured without regeneration.
                PropertyChanged.Raise(this, "ActiveColor");

                RecolorEntities();
            }
        }

        /// <summary>
        /// Manually regenerates the octree when deserialized, as writing/reading a GeomtryOctree to/from file is slow
        /// and occupies a large amount of space. Also restores the default smoothing when none was stored.
        /// </summary>
        /// <param name="sender"></param>
        public void OnDeserialization(object sender)
        {
            RegenerateOctree();
            // A stored pass count of 0 is treated as unset and restored to one Laplacian pass,
            // which also replaces an explicit choice of 0. The fields are set directly, so no
            // regeneration flag or change event is raised.
            if (SmoothingPasses == 0)
            {
                smoothingPasses = 1;
                smoothingMethod = SmoothingMethod.Laplacian;
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
