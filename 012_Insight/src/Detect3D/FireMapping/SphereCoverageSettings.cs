/*
 * Holds the radius and acceptance percentage for a sphere-based coverage method, each exposed as a
 * property-grid field. Each setter stores the value and raises PropertyChanged. The radius
 * defaults to LengthPoint(0.1) and the acceptance to 50.
 */
using Insight;
using Insight.Common.Units;
using Insight.Maths;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Media3D;


using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D.FireMapping
{
    [Serializable]
    /// <summary>
    /// FireCoverageSettings for Sphere Coverage Methods
    /// </summary>
    public class SphereCoverageSettings : FireCoverageSettings, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public new event PropertyChangedEventHandler PropertyChanged;

        private LengthPoint sphereRadius = new LengthPoint(0.1);

        [DisplayName("Radius")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint SphereRadius
        {
            get { return sphereRadius; }
            set { sphereRadius = value; NotifyChanged("SphereRadius"); }
        }


        private double coverageAcceptance = 50;

        [DisplayName("Coverage Acceptance, %")]
        [Description("Required area coverage of the sphere to be assessed as visible to the flame detector.")]
        public double CoverageAcceptance
        {
            get { return coverageAcceptance; }
            set { coverageAcceptance = value; NotifyChanged("CoverageAcceptance"); }
        }


        public SphereCoverageSettings()
        {
        }

        /// <summary>
        /// Copies through the setters, so each assignment raises a change notice. The radius object
        /// is assigned as it is rather than rebuilt with new LengthPoint, as the box settings do.
        /// </summary>
        public SphereCoverageSettings(SphereCoverageSettings another)
        {
            SphereRadius = another.SphereRadius;
            CoverageAcceptance = another.CoverageAcceptance;
        }

        /// <summary>
        /// Raises only this class's hiding event. Unlike the box settings, it does not call
        /// base.NotifyChanged, so handlers on the base PropertyChanged are not told.
        /// </summary>
        protected override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        public override string ToString()
        {
            return "Sphere Coverage Settings";
        }
    }

}
