/*
 * Holds the user-editable parameters for box-based flame detector coverage: a fixed box with an
 * area acceptance percentage, and a variable box whose required visibility depends on range. Both
 * box types derive from a base that only raises change notices. FireZone casts a zone's settings
 * object to the box type that matches the zone's coverage method, then reads the width, height and
 * percentage. Each property setter stores its value and then calls NotifyChanged. In the derived
 * classes, NotifyChanged raises the derived class's own PropertyChanged and then the base one, so
 * listeners attached through either type are told.
 */
using Insight;
using Insight.Common.Units;
using Insight.Maths;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Forms;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D.FireMapping
{
    [Serializable]
    /// <summary>
    /// Settings for Variable Box coverage
    /// </summary>
    public class VariableBoxCoverageSettings : FireCoverageSettings, INotifyPropertyChanged, IDeserializationCallback
    {
        /// <summary>
        /// Declared with new, so it hides the base event. Its backing field is non-serialized, so
        /// subscribers are not written out with the settings. NotifyChanged raises this event and
        /// then the base event.
        /// </summary>
        [field: NonSerialized]
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default of one foot is converted to standard units and tagged with feet.
        /// </summary>
        private LengthPoint boxWidth = new LengthPoint(Units.ConvertToStandard(1, LengthUnit.feet), LengthUnit.feet);

        /// <summary>
        /// Width of box
        /// </summary>
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        [DisplayName("Width")]
        [PropertyOrder(1)]
        public LengthPoint BoxWidth
        {
            get { return boxWidth; }
            set { boxWidth = value; NotifyChanged("BoxWidth"); }
        }

        private LengthPoint boxHeight = new LengthPoint(Units.ConvertToStandard(3, LengthUnit.feet), LengthUnit.feet);

        /// <summary>
        /// Height of box
        /// </summary>
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        [DisplayName("Height")]
        [PropertyOrder(2)]
        public LengthPoint BoxHeight
        {
            get { return boxHeight; }
            set { boxHeight = value; NotifyChanged("BoxHeight"); }
        }

        /// <summary>
        /// A percentage. FireZone multiplies it by 0.01, floors the result at 1e-6 and divides the
        /// detector range by it, so a value of 50 doubles the reference distance used by the range
        /// test.
        /// </summary>
        private double visibilityAtMaxRange = 100;

        /// <summary>
        /// % Visibility required at max range
        /// </summary>
        [DisplayName("Visibility at Max Range, %")]
        [Description("The required visibility of the fire at the maximum range of the detector.")]
        [PropertyOrder(3)]
        public double VisibilityAtMaxRange
        {
            get { return visibilityAtMaxRange; }
            set { visibilityAtMaxRange = value; NotifyChanged("VisibilityAtMaxRange"); }
        }


        public VariableBoxCoverageSettings()
        {
        }

        /// <summary>
        /// Creates a copy of the given settings
        /// </summary>
        /// <param name="another"></param>
        public VariableBoxCoverageSettings(VariableBoxCoverageSettings another)
        {
            // Builds new LengthPoint objects from the source's values rather than assigning the
            // source's objects directly. Each assignment goes through a setter, so each one raises
            // a change notice.
            BoxWidth = new LengthPoint(another.BoxWidth);
            BoxHeight = new LengthPoint(another.BoxHeight);
            VisibilityAtMaxRange = another.VisibilityAtMaxRange;
        }

        /// <summary>
        /// Raises this class's hiding event first, then the base event through base.NotifyChanged.
        /// Without the base call, subscribers holding a FireCoverageSettings reference would hear
        /// nothing.
        /// </summary>
        protected override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
            base.NotifyChanged(propertyName);
        }

        public override string ToString()
        {
            return "Area (Variable) Coverage Settings";
        }

        /// <summary>
        /// Runs after the object graph is deserialized and turns a stored zero into 100. With zero,
        /// FireZone would floor the fraction to 1e-6 and divide the range by it, and the range
        /// requirement would almost vanish.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (visibilityAtMaxRange == 0)
                visibilityAtMaxRange = 100;
        }

    }

    [Serializable]
    /// <summary>
    /// Settings for Fixed Box Coverage
    /// </summary>
    public class BoxCoverageSettings : FireCoverageSettings, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public new event PropertyChangedEventHandler PropertyChanged;

        private LengthPoint boxWidth = new LengthPoint(Units.ConvertToStandard(1, LengthUnit.feet), LengthUnit.feet);

        /// <summary>
        /// Width of box
        /// </summary>
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        [DisplayName("Width")]
        [PropertyOrder(1)]
        public LengthPoint BoxWidth
        {
            get { return boxWidth; }
            set { boxWidth = value; NotifyChanged("BoxWidth"); }
        }

        private LengthPoint boxHeight = new LengthPoint(Units.ConvertToStandard(3, LengthUnit.feet), LengthUnit.feet);

        /// <summary>
        /// Height of box
        /// </summary>
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        [DisplayName("Height")]
        [PropertyOrder(2)]
        public LengthPoint BoxHeight
        {
            get { return boxHeight; }
            set { boxHeight = value; NotifyChanged("BoxHeight"); }
        }

        /// <summary>
        /// A percentage. FireZone uses 0.01 times this value as the minimum weighted mean coverage,
        /// so the default 50 requires 0.5, and any value over 100 lets no cell pass.
        /// </summary>
        private double coverageAcceptance = 50;

        /// <summary>
        /// Acceptance % for box coverage
        /// </summary>
        [DisplayName("Coverage Acceptance")]
        [Description("Required area coverage of the box to be assessed as visible to the flame detector.")]
        [PropertyOrder(3)]
        public double CoverageAcceptance
        {
            get { return coverageAcceptance; }
            set { coverageAcceptance = value; NotifyChanged("CoverageAcceptance"); }
        }


        public BoxCoverageSettings()
        {
        }

        /// <summary>
        /// Make a copy of the given settings
        /// </summary>
        /// <param name="another"></param>
        public BoxCoverageSettings(BoxCoverageSettings another)
        {
            // Copies the same way as the variable-box constructor: it builds new LengthPoint
            // objects, then sets the acceptance value, each through its setter.
            BoxWidth = new LengthPoint(another.BoxWidth);
            BoxHeight = new LengthPoint(another.BoxHeight);
            CoverageAcceptance = another.CoverageAcceptance;
        }

        protected override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
            base.NotifyChanged(propertyName);
        }

        public override string ToString()
        {
            return "Area (Fixed) Coverage Settings";
        }
    }

    /// <summary>
    /// Base class for the coverage settings types. Its NotifyChanged raises only the base
    /// PropertyChanged; the derived overrides call it after raising their own event.
    /// </summary>
    [Serializable]
    public class FireCoverageSettings : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        public override string ToString()
        {
            return "No Coverage Settings";
        }

    }
}
