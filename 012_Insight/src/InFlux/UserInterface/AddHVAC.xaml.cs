/*
 * Builds one new HVAC object for the current CFD project from this control's form inputs. Combo
 * box handlers set the HVAC type and the shape kind, and the matching planar or circular shape is
 * copied into Inflow.FlowSurface. Setting ReleaseTemplate copies its type, flow rate, temperature
 * setting and surface into Inflow. When AutoName is on, names come from the type plus a count of
 * existing HVACs of that type, made unique against the project's names. The visibility and
 * CanSetTemperature properties are computed from control state, so NotifyChanged raises them
 * explicitly after each change.
 */
using Insight;
using Insight.CFD;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Insight.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Markup;

namespace InFlux.UserInterface
{
    public partial class AddHVAC : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// inflow is the HVAC being edited; releaseTemplate, when not null, is the HVAC whose
        /// settings are copied into it.
        /// </summary>
        HVAC inflow, releaseTemplate;

        HVACType type;

        /// <summary>
        /// The circular and planar shapes are edited separately, and only the one chosen in
        /// cboxShape is copied into Inflow.FlowSurface.
        /// </summary>
        private CircularInflow circleShape = new CircularInflow();

        private SurfaceInflow planeShape = new SurfaceInflow();

        /// <summary>
        /// Held apart from Inflow and replaced only from a template whose TemperatureType is
        /// SetValue.
        /// </summary>
        Temperature temperature = new Temperature(293.15, TemperatureUnit.centigrade, 2);

        /// <summary>
        /// While true, changing Type, switching AutoName on, or the control becoming visible
        /// regenerates Inflow.Name.
        /// </summary>
        bool autoName = true;

        public HVAC Inflow
        {
            get { return inflow; }
            set
            {
                inflow = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Inflow");
            }
        }

        public HVAC ReleaseTemplate
        {
            get { return releaseTemplate; }
            set
            {
                releaseTemplate = value;

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ReleaseTemplate");
                // The template is applied at once; a null template leaves Inflow's values as they
                // are and only re-raises the derived properties.
                SetInflowFromTemplate(ReleaseTemplate);
            }
        }

        public CircularInflow CircleShape
        {
            get
            {
                return circleShape;
            }
            set
            {
                circleShape = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CircleShape");
            }
        }

        public SurfaceInflow PlaneShape
        {
            get
            {
                return planeShape;
            }
            set
            {
                planeShape = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PlaneShape");
            }
        }

        public Visibility DiskVisibility
        {
            get
            {
                // Index 1 of cboxShape is the circular shape and index 0 the planar one, the same
                // mapping SetInflowFromTemplate and AssignFlowSurface use.
                return cboxShape.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility PlanarVisibility
        {
            get
            {
                return cboxShape.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// GetTag returns an empty string when nothing is selected, so both of these properties are
        /// then Collapsed.
        /// </summary>
        public Visibility VisibilityForced { get { return GetTag() == "Forced" ? Visibility.Visible : Visibility.Collapsed; } }

        public Visibility VisibilityPassive { get { return GetTag() == "Passive" ? Visibility.Visible : Visibility.Collapsed; } }

        public HVACType Type
        {
            get { return type; }
            set
            {
                type = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Type");
                // Inflow is still null when the combo box first fires during InitializeComponent,
                // before CreateNewDataContext has run.
                if (Inflow != null) Inflow.Type = type;
                // The default name depends on the type, so it is regenerated.
                if (autoName) SetName();
                NotifyChanged();
            }
        }

        public bool CanSetTemperature
        {
            get
            {
                return Type == HVACType.ActiveInlet;
            }
        }

        public Temperature Temperature
        {
            get { return temperature; }
            set
            {
                temperature = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Temperature");
            }
        }

        public bool AutoName
        {
            get { return autoName; }
            set
            {
                autoName = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AutoName");
                if (autoName) SetName();
            }
        }

        /// <summary>
        /// DataContext points at the control itself so the markup binds to these properties.
        /// CreateNewDataContext must run after InitializeComponent because AssignFlowSurface reads
        /// cboxShape.
        /// </summary>
        public AddHVAC()
        {
            this.DataContext = this;
            InitializeComponent();
            CreateNewDataContext();
            NotifyChanged();
        }
        string GetTag()
        {
            if (comboboxInflowType != null && comboboxInflowType.SelectedItem != null)
                return (comboboxInflowType.SelectedItem as ComboBoxItem).Tag.ToString();
            else
                return "";
        }


        /// <summary>
        /// Inflow is cleared first so CreateNewDataContext removes no labels and carries no old
        /// name forward. Clearing ReleaseTemplate then calls SetInflowFromTemplate(null), which
        /// only raises notifications.
        /// </summary>
        internal void Reset()
        {
            Inflow = null;
            ReleaseTemplate = null;
            CreateNewDataContext();
        }

        /// <summary>
        /// Removes the previous HVAC's viewport labels, chooses a name, then builds a default HVAC
        /// or one copied from the current template.
        /// </summary>
        internal void CreateNewDataContext()
        {
            string inflowName = "";
            if (Inflow != null)
            {
                AppViewModel.Viewport.RemoveLabel(Inflow.Label, false);
                AppViewModel.Viewport.RemoveLabel(Inflow.PreviewLabel, false);
                inflowName = Inflow.Name;
            }

            // For example, with two active inlets already in the project, GetDefaultName gives
            // "HVAC: Active Inlet 03", which MakeNameUnique then checks against every HVAC name.
            string name = Utilities.MakeNameUnique(GetDefaultName(),
                CFDProject.CurrentCFDProject.HVAC.Select(inf => inf.Name).ToList());

            // With AutoName off, a previous name that ends in digits is passed through
            // AutoIncrementNumberedString instead, so a numbering the user chose keeps going.
            if (!AutoName && Utilities.StringHasNumbersAtEnd(inflowName))
            {
                name = inflowName.AutoIncrementNumberedString();
            }

            if (ReleaseTemplate == null)
            {
                Inflow = new HVAC
                {
                    Type = Type,
                    Name = name
                };
                // New shape instances are created so edits made for the previous HVAC are not
                // shared with this one.
                this.CircleShape = new CircularInflow(new LengthPoint(1, Insight.Common.Units.LengthUnit.meters));
                this.PlaneShape = new SurfaceInflow();

                AssignFlowSurface();
            }
            else
            {
                // A new HVAC is created so the previous object is not overwritten with the
                // template's values.
                Inflow = new HVAC();
                SetInflowFromTemplate(ReleaseTemplate, name);
            }
            NotifyChanged();
        }

        /// <summary>
        /// Copies the template into Inflow, building new VolumeFlowRate, Temperature and shape
        /// objects from the template's values instead of assigning its instances. The name is
        /// replaced only when a non-blank name is passed.
        /// </summary>
        internal void SetInflowFromTemplate(HVAC template, string name = "")
        {
            if (template != null)
            {
                if (Inflow == null)
                    Inflow = new HVAC();

                if (!string.IsNullOrWhiteSpace(name)) Inflow.Name = name;

                Inflow.Type = template.Type;
                Inflow.VolumeFlowRate = new VolumeFlowRate(template.VolumeFlowRate);
                Inflow.TemperatureType = template.TemperatureType;
                // Otherwise the control's current Temperature is kept.
                if (template.TemperatureType == TemperatureOptions.SetValue)
                {
                    Temperature = new Temperature(template.Temperature);
                }
                // Index 0 is Ambient; every other temperature option selects index 1.
                cboxTemperature.SelectedIndex = Inflow.TemperatureType == TemperatureOptions.Ambient ? 0 : 1;

                // Any surface that is not a CircularInflow is treated as a SurfaceInflow. The
                // shape index is set to match so the visibility properties and AssignFlowSurface
                // follow the template.
                if (template.FlowSurface is CircularInflow)
                {
                    CircleShape = new CircularInflow(template.FlowSurface as CircularInflow);
                    cboxShape.SelectedIndex = 1;
                }
                else
                {
                    PlaneShape = new SurfaceInflow(template.FlowSurface as SurfaceInflow);
                    cboxShape.SelectedIndex = 0;
                }
                // This runs after cboxShape is updated, so the surface copied matches the
                // template's shape kind.
                AssignFlowSurface();
            }

            NotifyChanged();
        }

        /// <summary>
        /// These properties have no setters and depend on combo box state or Type, so they must be
        /// raised by hand after any change to that state.
        /// </summary>
        internal void NotifyChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VisibilityForced");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VisibilityPassive");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DiskVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PlanarVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Inflow");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CanSetTemperature");
        }

        internal string GetDefaultName()
        {
            return GetDefaultName(Type);
        }

        /// <summary>
        /// Returns a type prefix plus a two-digit count of existing HVACs of that type, plus one.
        /// For example, with no passive openings it gives "HVAC: Passive Opening 01". A type not
        /// listed here gets only the number.
        /// </summary>
        internal string GetDefaultName(HVACType type)
        {
            string name = "";

            if (type == HVACType.Throughflow)
            {
                name = "HVAC: Through-Flow Fan ";
            }
            else if (type == HVACType.ActiveInlet)
            {
                name = "HVAC: Active Inlet ";
            }
            else if (type == HVACType.ActiveOutlet)
            {
                name = "HVAC: Active Outlet ";
            }
            else if (type == HVACType.PassiveOpening)
            {
                name = "HVAC: Passive Opening ";
            }
            return name + (CFDProject.CurrentCFDProject.HVAC.Count(hv => (hv as HVAC).Type == type) + 1).ToString("00");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When the control is shown again, the name is refreshed so the count includes HVACs added
        /// in the meantime.
        /// </summary>
        private void uc_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && AutoName) SetName();
        }

        private void cboxTemperature_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CanSetTemperature");
        }

        /// <summary>
        /// An inflow that is not an HVAC is ignored, and any current template is kept.
        /// </summary>
        public void SetTemplate(Inflow inflow)
        {
            if (inflow is HVAC)
                ReleaseTemplate = inflow as HVAC;
        }

        private void btnResetTemplate_Click(object sender, RoutedEventArgs e)
        {
            ReleaseTemplate = null;
        }

        /// <summary>
        /// Builds a new surface object from whichever shape cboxShape selects. Nothing happens
        /// while Inflow is null.
        /// </summary>
        private void AssignFlowSurface()
        {
            if (Inflow != null)
            {
                if (cboxShape.SelectedIndex == 0)
                {
                    Inflow.FlowSurface = new SurfaceInflow(PlaneShape.Surface);
                }
                else
                {
                    Inflow.FlowSurface = new CircularInflow(CircleShape.Center, CircleShape.Normal, CircleShape.Diameter);
                }
            }
        }

        /// <summary>
        /// Same as the centre handler, but it also redraws the viewport preview.
        /// </summary>
        private void shapeChanged(object sender, EventArgs e)
        {
            AssignFlowSurface();
            InfluxUI.InFluxUserInterface.UpdatePreview();
        }

        private void centerChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CircleVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PlaneVisibility");
            AssignFlowSurface();
        }

        /// <summary>
        /// Index mapping: 0 ActiveInlet, 1 ActiveOutlet, 2 Throughflow, 3 PassiveOpening. Any other
        /// index leaves Type unchanged.
        /// </summary>
        private void comboboxInflowType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboboxInflowType.SelectedIndex == 0)
            {
                Type = HVACType.ActiveInlet;
            }
            else if (comboboxInflowType.SelectedIndex == 1)
            {
                Type = HVACType.ActiveOutlet;
            }
            else if (comboboxInflowType.SelectedIndex == 2)
            {
                Type = HVACType.Throughflow;
            }
            else if (comboboxInflowType.SelectedIndex == 3)
            {
                Type = HVACType.PassiveOpening;
            }

            // A template of a different type is dropped; the values already copied from it stay in
            // Inflow.
            if (ReleaseTemplate != null && ReleaseTemplate.Type != Type) ReleaseTemplate = null;
        }

        private void cboxShape_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Visibility is raised first, then the newly chosen shape is copied into the surface.
            NotifyChanged();
            AssignFlowSurface();
        }

        /// <summary>
        /// Unlike CreateNewDataContext, this always uses the type-based default name.
        /// </summary>
        private void SetName()
        {
            if (Inflow != null)
            {
                Inflow.Name = Utilities.MakeNameUnique(GetDefaultName(),
                    CFDProject.CurrentCFDProject.HVAC.Select(hv => hv.Name).ToList());
            }
        }
    }

    /// <summary>
    /// Returns Visible when every bound value is equal under default equality. For example,
    /// ("Forced", "Forced") has one distinct value and gives Visible, while an empty array has zero
    /// distinct values and gives Collapsed.
    /// </summary>
    public class EqualValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return values.Distinct().Count() == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
