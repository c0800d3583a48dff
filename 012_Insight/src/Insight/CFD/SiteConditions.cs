/*
 * Holds the site-wide inputs (north angle, ambient pressure and temperature, solar radiation
 * intensity, ground level) as serializable, bindable properties. Each setter raises
 * PropertyChanged and then pushes side effects outward: the north angle redraws the viewport, a
 * solar radiation change marks results that depend on scalar G as stale, and the ground settings
 * rebuild the ground quad through ShowGroundLevel. GetReferenceDensity turns the ambient pressure
 * and temperature into an air density for the CFD solver. The events and the graphics entity are
 * marked non-serialized, so they are not stored with the settings.
 */
using Insight.CFD.PostProcessing;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.Risk.PostProcessing;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;
using Ookii.Dialogs.Wpf;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Insight.CFD
{
    /// <summary>
    /// Stores the characteristics of the site.
    /// </summary>
    [Serializable]
    public class SiteConditions : INotifyPropertyChanged
    {
        /// <summary>
        /// The angle of the north direction, anti-clockwise from the global x-axis.
        /// </summary>
        [Category("Site"), DisplayName("North Direction"),  Description("The angle of the north direction, anti-clockwise from the global x-axis.")]
        public double NorthAngle
        {
            get { return northAngle; }
            set
            {
                northAngle = value;
                PropertyChanged.Raise(this, "NorthAngle");
                // The viewport is invalidated so that the new north direction is redrawn.
                AppViewModel.InvalidateViewport(false);
            }
        }
        double northAngle = 90;

        /// <summary>
        /// The ambient pressure on the site.
        /// </summary>
        [Category("Site"), DisplayName("Ambient Pressure"),  Description("The ambient pressure of the site.")]
        public Common.Units.Pressure AmbientPressure
        {
            get { return ambientPressure; }
            set
            {
                ambientPressure = value;
                PropertyChanged.Raise(this, "AmbientPressure");
            }
        }
        Common.Units.Pressure ambientPressure = new Common.Units.Pressure(101325, PressureUnit.atm);

        /// <summary>
        /// The ambient temperature of the site.
        /// </summary>
        [Category("Site"), DisplayName("Ambient Temperature"),  Description("The ambient temperature of the site.")]
        public Temperature AmbientTemperature
        {
            get { return ambientTemperature; }
            set
            {
                ambientTemperature = value;
                PropertyChanged.Raise(this, "AmbientTemperature");
            }
        }
        Temperature ambientTemperature = new Temperature(283.15, TemperatureUnit.centigrade);

        /// <summary>
        /// The ambient solar radiation intensity of the site.
        /// </summary>
        [Category("Site"), DisplayName("Solar Radiation Intensity, W/m²"),  Description("The ambient solar radiation intensity of the site.")]
        public double SolarRadiationIntensity
        {
            get { return solarRadiationIntensity; }
            set
            {
                // The change test uses the raw value before clamping. For example, if the current
                // value is 0 and the new value is -5, the stored value stays 0 but changed is
                // still true.
                var changed = value != solarRadiationIntensity;
                // Negative intensities are clamped to zero.
                solarRadiationIntensity = Math.Max(value,0);
                PropertyChanged.Raise(this, "SolarRadiationIntensity");
                // PropertyChanged is always raised, but results are only invalidated when the
                // value differs and a project is loaded.
                if (changed && CFDProject.CurrentCFDProject != null)
                {
                    // ToList is needed because ForEach is a List method. Any contour, isosurface
                    // or risk contour based on G is flagged for recomputation.
                    CFDProject.CurrentCFDProject.Contours.Where(c => c.Variable.BaseScalar == Scalar.G).ToList().ForEach(c => c.IsUpToDate = false);
                    CFDProject.CurrentCFDProject.Isosurfaces.Where(c => c.Variable.BaseScalar == Scalar.G).ToList().ForEach(c => c.IsUpToDate = false);
                    CFDProject.CurrentCFDProject.RiskContours.Where(c => c.Analysis.Variable.BaseScalar == Scalar.G).ToList().ForEach(c => c.IsUpToDate = false);
                    // Monitors are only re-evaluated when a custom gas cloud depends on G.
                    if (CFDProject.CurrentCFDProject.CustomGasClouds.Any(c => c.Variable.BaseScalar == Scalar.G))
                    {
                        //We need to reevaluate monitor stats
                        Monitor.SetDataOutOfDate(CFDProject.CurrentCFDProject.MonitorRegions.ToList<Monitor>(), CFDProject.CurrentCFDProject.FireSimulations.ToList<CFDSimulationWrapper>()); //This forces monitors to check if null
                        Monitor.EvaluateAllStatus(CFDProject.CurrentCFDProject.MonitorRegions.ToList<Monitor>());
                    }

                    // The event is raised with null arguments, and only inside the
                    // changed-and-project block.
                    if (SolarRadiationChanged != null) SolarRadiationChanged(this, null);
                }
            }
        }
        /// <summary>
        /// Defaults to false until something sets GroundLevelConfirmed.
        /// </summary>
        bool groundLevelConfirmed;
        double solarRadiationIntensity;

        /// <summary>
        /// The grade height relative to the global origin.
        /// </summary>
        [Category("Site"), DisplayName("Ground level"),  Description("The grade height relative to the global origin."), Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint GroundLevel
        {
            get { return groundLevel; }
            set
            {
                groundLevel = value;
                PropertyChanged.Raise(this, "GroundLevel");
                // The ground entity is rebuilt at the new height, and it is re-added only if
                // ShowGround is on.
                RefreshGroundEntity();
            }
        }
        LengthPoint groundLevel = new LengthPoint(0, LengthUnit.meters);


        /// <summary>
        /// Hidden from the property grid, while still serialized and still raising change
        /// notifications.
        /// </summary>
        [Browsable(false)]
        public bool GroundLevelConfirmed
        {
            get => groundLevelConfirmed;
            set
            {
                groundLevelConfirmed = value;
                PropertyChanged.Raise(this, "GroundLevelConfirmed");
            }
        }
        
        /// <summary>
        /// Shows the ground level in the main 3D window.
        /// </summary>
        [Category("Site"), DisplayName("Show Ground Level"),  Description("Shows the ground level in the main 3D window.")]
        public bool ShowGround
        {
            get { return showGround; }
            set
            {
                showGround = value;
                PropertyChanged.Raise(this, "ShowGround");
                // Setting the property adds or removes the ground quad in the viewport
                // immediately.
                ShowGroundLevel(value);
            }
        }
        bool showGround;

        /// <summary>
        /// Property representing a change in the value of this object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Event fired when the solar radiation intensity is changed.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler SolarRadiationChanged;


        ///<summary>Phony grade level entity for graphics.</summary>
        [NonSerialized]
        private devDept.Eyeshot.Entities.Entity groundEntity;


        /// <summary>
        /// Generates the grade level entity used to represence the ground.
        /// </summary>
        /// <returns></returns>
        internal devDept.Eyeshot.Entities.Entity GenerateGroundLevelEntity( LengthPoint groud = null)
        {
            // A null argument falls back to the current GroundLevel.
            if (groud == null) groud = this.GroundLevel; //This cannot be default in method signature (compiler shenanigans).

            //Default size
            devDept.Geometry.Point3D p1 = new devDept.Geometry.Point3D(-10000, -10000, groud.Value), p2 = new devDept.Geometry.Point3D(10000, 10000, groud.Value);
            //Size relative to project.
            if (CFDProject.CurrentCFDProject.Geometry.Count > 0) 
            {
                // When there is any geometry, its bounding box replaces the default 20000 by 20000
                // square.
                Geometry.Geometry.AllGeometryBoundingBox(out p1, out p2);
                // These Z values are not read later, because the corners below take their height
                // from groud.Value.
                p1.Z = GroundLevel.Value;
                p2.Z = GroundLevel.Value;
                double dimensionX = p2.X - p1.X, dimensionY = p2.Y - p1.Y;
                double centreX = 0.5 * (p2.X + p1.X), centreY = 0.5 * (p2.Y + p1.Y);
                // Each side has a minimum of 10 before the 20% enlargement. For example, a 4 by 50
                // footprint becomes 10 by 50, then 12 by 60, centred on the original centre.
                if (dimensionX < 10) dimensionX = 10;
                if (dimensionY < 10) dimensionY = 10;

                dimensionX = 1.2 * dimensionX;
                dimensionY = 1.2 * dimensionY;
                p1.X = centreX - 0.5 * dimensionX;
                p2.X = centreX + 0.5 * dimensionX;
                p1.Y = centreY - 0.5 * dimensionY;
                p2.Y = centreY + 0.5 * dimensionY;
            }

            // The corners run around the rectangle in order (min/min, min/max, max/max, max/min)
            // so that the quad is not self-intersecting.
            devDept.Geometry.Point3D pointOne = new devDept.Geometry.Point3D(p1.X, p1.Y, groud.Value), pointTwo = new devDept.Geometry.Point3D(p1.X, p2.Y, groud.Value), pointThree = new devDept.Geometry.Point3D(p2.X, p2.Y, groud.Value), pointFour = new devDept.Geometry.Point3D(p2.X, p1.Y, groud.Value);
            // The quad is drawn semi-transparent orange (alpha 200), using the entity's own colour
            // rather than its layer's colour.
            var baseEntity = new devDept.Eyeshot.Entities.Quad(pointOne, pointTwo, pointThree, pointFour)
            {
                Color = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Orange),
                ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity
            };

            return baseEntity;
        }

        private void RefreshGroundEntity()
        {
            // Any existing entity is removed first, so that a refresh never leaves a stale quad in
            // the viewport.
            ShowGroundLevel(false);
            if (ShowGround) ShowGroundLevel(true);
        }


        /// <summary>
        /// Shows or removes the ground level in the main window.
        /// </summary>
        /// <param name="on"></param>
        internal void ShowGroundLevel(bool on)
        {
            // The old entity is removed only if it is actually in the viewport, because the entity
            // may exist without being shown.
            if (groundEntity != null && AppViewModel.Viewport.Entities.Contains(groundEntity)) AppViewModel.Viewport.AddRemoveEntities(groundEntity, false, !on);

            //Refresh entity
            groundEntity = GenerateGroundLevelEntity();

            // The fresh entity goes on the utility layer and is added only when the ground is
            // switched on.
            if (on) AppViewModel.Viewport.AddRemoveEntities(groundEntity, AppViewModel.Viewport.UtilityLayer, true, true);
        }

        /// <summary>
        /// Generates a reference density for CFD.
        /// </summary>
        /// <returns></returns>
        internal float GetReferenceDensity()
        {
            // Both unit values are cast to float before they are passed to the air density
            // calculation.
            return (float)Fluid.Air.CalcDensity((float) this.AmbientPressure.Value,(float) this.AmbientTemperature.Value);
        }
    }
}
