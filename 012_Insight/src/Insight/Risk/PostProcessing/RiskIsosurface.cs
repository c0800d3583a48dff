/*
 * Builds and maintains a single isosurface mesh over a risk analysis's octree. Each node's scalar
 * is the exceedance-based value produced by the inherited GetNodeValue. The constructor that takes
 * an analysis sets the iso value and generates entities at once. After that, changing IsoValue
 * marks the visual stale and, when auto-naming is on, rebuilds the name from the data type,
 * exceedance settings and iso value. Colour is resolved through ActiveColor from the chosen colour
 * method, and colour-related changes raise notifications for it; the instance registers itself in
 * the current project's RiskIsosurfaces collection.
 */
using Insight.CFD;
using Insight.Maths;
using Insight.Octrees;
using Insight.PostProcessing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using System.IO.Compression;
using LiveCharts;
using Insight.ViewModels;
using Insight.UserInterface;
using Insight.Common;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace Insight.Risk.PostProcessing
{
    [Serializable]
    public class RiskIsosurface : RiskVisual, INotifyPropertyChanged, IDeserializationCallback
    {
        /// <summary>
        /// True only while the current project has a RiskIsosurfaces collection that contains this
        /// instance; RiskVisual.AutoRegen depends on it.
        /// </summary>
        internal override bool InProject => CFDProject.CurrentCFDProject.RiskIsosurfaces != null && CFDProject.CurrentCFDProject.RiskIsosurfaces.Contains(this);

        internal override Layer Layer => AppViewModel.Viewport.IsosurfacesLayer;

        private double isoValue = 0.0;
        
        [Category("Risk Parameters"), DisplayName("Value"), Description("The value of the isosurface.")]
        public double IsoValue
        {
            get { return isoValue; }
            set
            {
                isoValue = value;
                // Any new iso value invalidates the existing mesh, so the next regeneration
                // rebuilds it.
                IsUpToDate = false;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(IsoValue));
                if (AutoName) SetAutoName();
            }
        }

        [Browsable(false)]
        public Color ActiveColor
        {
            get
            {
                // Constant uses the visual's own Color. The two map modes look up IsoValue in
                // either the visual's map or the project default map, so the whole surface gets
                // one colour.
                if (ColorMethod == ColorStyle.Constant)
                {
                    return Color;
                }
                else if (ColorMethod == ColorStyle.ColorMap)
                {
                    return Map.GetColorForValue(IsoValue);
                }
                else if (ColorMethod == ColorStyle.DefaultColorMap)
                {
                    return CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap.GetColorForValue(IsoValue);
                }
                else
                {
                    // Any other ColorStyle value throws, so adding a style needs a branch here.
                    throw new Exception("Color Method not implemented");
                }
            }
        }

        [Browsable(false)]
        public ICommand ExportToCADCommand => new DelegateCommand(ExportToCAD);

        internal RiskIsosurface() : base()
        {
            InstantiatePreviewLabel("Preview: Risk Isosurface");
            HookUpEvents();
        }

        /// <summary>
        /// Analysis is set before IsoValue so that SetAutoName, which needs an analysis, can build
        /// a real name. IsoValue's setter marks the visual stale, so IsUpToDate is set true only
        /// after entities are generated.
        /// </summary>
        internal RiskIsosurface(RiskAnalysis analysis, float value) : this()
        {
            Analysis = analysis;
            Variable = Analysis.Variable;
            IsoValue = value;

            Entities = GenerateEntities();
            IsUpToDate = true;
            AutoRegen = true;
        }

        internal override List<InsightMesh> GenerateEntities()
        {
            // Capacity 1: the result holds either no mesh or exactly one.
            List<InsightMesh> entities = new List<InsightMesh>(1);
            // Without a variable or an octree (that is, without an analysis) the list stays empty.
            if (Variable != null && DataOctree != null)
            {
                // Runs marching cubes on the octree with GetNodeValue as the scalar field,
                // extracting the surface where that field equals IsoValue.
                InsightMesh mesh = DataOctree.MarchingCubes(GetNodeValue, (float)IsoValue);
                Color col = ActiveColor;
                if (mesh != null)
                {
                    // Closes the mesh and then smooths it with the Laplacian method before
                    // colouring.
                    mesh.MakeWatertight();
                    mesh.Smooth(SmoothingMethod.Laplacian, 1);
                    mesh.Color = col;
                    mesh.ColorMethod = colorMethodType.byLayer;
                    entities.Add(mesh);
                }
            }

            return entities;
        }

        public void OnDeserialization(object sender)
        {
            // Event subscriptions are not restored by deserialization, and PropertyChanged is
            // marked NonSerialized, so HookUpEvents runs again here as it does in the constructor.
            HookUpEvents();
        }

        void ExportToCAD(object obj)
        {
            // Exports only the first entity, which is the single mesh GenerateEntities produces;
            // an empty or null list does nothing.
            if (Entities != null && Entities.Count > 0 && Entities[0] != null)
            {
                Entities[0].ExportToCAD("mesh");
            }
        }

        internal override void AddToContainer()
        {
            // Registering here is what makes InProject true.
            CFDProject.CurrentCFDProject.RiskIsosurfaces.Add(this);
        }

        internal override void RemoveFromContainer()
        {
            CFDProject.CurrentCFDProject.RiskIsosurfaces.Remove(this);
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
            // ActiveColor is derived from Color, Map and ColorMethod, so a change to any of them
            // also refreshes its bindings.
            if (propertyName == nameof(Color) || propertyName == nameof(Map) || propertyName == nameof(ColorMethod))
            {
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ActiveColor));
            }
        }

        internal override void ColorByColorMap()
        {
            // Entity colours and the viewport are changed on the UI thread. The colour is read
            // once and applied to every non-null entity.
            InsightApp.InUIThread(() =>
            {
                Color activeCol = ActiveColor;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ActiveColor));
                if (Entities != null)
                {
                    for (int n = 0; n < Entities.Count; n++)
                    {
                        if (Entities[n] != null) Entities[n].Color = activeCol;
                    }
                }
                AppViewModel.InvalidateViewport(false);
            });
        }

        protected override void SetAutoName()
        {
            if (Analysis != null && Variable != null)
            {
                // Stays empty if DataType matches none of the four branches.
                string name = "";
                if (DataType == RiskDataType.Scenario)
                {
                    name = "Scenario Count";
                }
                else if (DataType == RiskDataType.Frequency)
                {
                    name = "Frequency";
                }
                else if (DataType == RiskDataType.Risk)
                {
                    name = "Risk";
                }
                else if (DataType == RiskDataType.Probability)
                {
                    name = "Probability";
                }

                string thresholdName = ExceedanceType == ExceedanceType.GreaterThan ? ">" : "<";

                // Example: Exceedance 5, GreaterThan, DataType Frequency and IsoValue 0.2 give
                // "Exceedance of >5 ", then the variable's unit string, then " at Frequency =
                // 0.2".
                Name = "Exceedance of " + thresholdName + Exceedance.ToString() + " " + Analysis.Variable.UnitString + " at " + name + " = " + IsoValue.ToString();
            }
            else
            {
                // Without an analysis or variable, a generic name is used.
                Name = "Isosurface";
            }
        }

        protected override void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Skipped while a regeneration is running; that regeneration builds its entities with
            // the current ActiveColor.
            if (!IsRegenActive)
            {
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ActiveColor));
                RecolorEntities();
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
