/*
 * Collects the inputs for external wind or internal ventilation CFD runs, turns them into
 * simulation objects, and previews the domain in the shared viewport. Control values, list
 * selections and combo boxes feed bound properties. Setters and selection handlers keep the
 * derived labels, the internal point, the ground level and the ManualDomain flag consistent, then
 * call UpdateBox, which draws or clears a translucent box, arrow or sphere on the utility layer.
 * The VentilationSimulations getter reads all of this state at once. It returns one WindSimulation
 * per listed direction, a single WindSimulation for a custom or manual-domain direction, or one
 * VentilationSimulation for the internal case. ResetSelections restores defaults, seeding the
 * corners from the project's last internal ventilation simulation when there is one, and re-wires
 * the collection handlers.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight;
using Insight.CFD;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddWind.xaml
    /// </summary>
    public partial class AddWind : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Padding added on every side of the internal ventilation domain. VentilationSimulations
        /// widens the min and max corners by it, and ResetSelections moves stored corners back by
        /// the same amount. For example, corners (0,0,0) and (20,10,10) are sent as
        /// (-0.001,-0.001,-0.001) and (20.001,10.001,10.001).
        /// </summary>
        private Vector3D delta = new Vector3D(0.001, 0.001, 0.001);

        /// <summary>
        /// The direction collection is built and DataContext is set before InitializeComponent, so
        /// the XAML bindings find SelectableWindDirections on their first evaluation. The label
        /// updates and SetEvents come afterwards because they read named controls that only exist
        /// once the XAML has loaded. Selecting index 0 gives the direction button a non-empty label
        /// from the start.
        /// </summary>
        public AddWind()
        {
            DirectionText = "Select Wind Directions";
            IsExternal = true;
            // Seeds the internal point from the default corners; later corner changes refresh it
            // through the Point1 and Point2 setters.
            InternalPoint = Utilities.GetMidPoint(Point1, Point2);

            InitializeWindDirections();
            this.DataContext = this;
            this.InitializeComponent();

            listBoxWindDirections.SelectedIndex = 0;
            UpdateHVACText();
            UpdatePorousText();
            UpdateGeometryText();

            SetEvents();
        }

        /// <summary>
        /// Runs from both the constructor and ResetSelections. Each collection handler is removed
        /// before it is added, so a list never holds two subscriptions and an added item triggers a
        /// single SelectAll. The casts require all three lists to be bound to collections that
        /// implement INotifyCollectionChanged; a list without an ItemsSource would throw here.
        /// </summary>
        private void SetEvents()
        {
            // Watches for listBoxGeometry receiving a new ItemsSource, which CollectionChanged on
            // the old collection would not report, so a replaced collection is also fully
            // selected.
            System.ComponentModel.DependencyPropertyDescriptor itemsSourcePropDesc = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ListBox));
            itemsSourcePropDesc.AddValueChanged(listBoxGeometry, ListViewGeometry_ItemsSourceChanged);

            ((INotifyCollectionChanged)listBoxGeometry.ItemsSource).CollectionChanged -= AddWind_GeometryCollectionChanged;
            ((INotifyCollectionChanged)listBoxPorous.ItemsSource).CollectionChanged -= AddWind_PorousCollectionChanged;
            ((INotifyCollectionChanged)listBoxHVAC.ItemsSource).CollectionChanged -= AddWind_HVACCollectionChanged;


            ((INotifyCollectionChanged)listBoxGeometry.ItemsSource).CollectionChanged += AddWind_GeometryCollectionChanged;
            ((INotifyCollectionChanged)listBoxPorous.ItemsSource).CollectionChanged += AddWind_PorousCollectionChanged;
            ((INotifyCollectionChanged)listBoxHVAC.ItemsSource).CollectionChanged += AddWind_HVACCollectionChanged;
        }

        private void ListViewGeometry_ItemsSourceChanged(object sender, EventArgs e)
        {
            listBoxGeometry.SelectAll();
        }

        /// <summary>
        /// Entry point for callers outside the control; does the same work as ResetSelections.
        /// </summary>
        internal void Reset()
        {
            ResetSelections();
        }

        /// <summary>
        /// Any add, remove or reset in the bound geometry collection selects every item again, so
        /// new geometry is included by default.
        /// </summary>
        private void AddWind_GeometryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            listBoxGeometry.SelectAll();
        }

        private void AddWind_PorousCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            listBoxPorous.SelectAll();
        }

        /// <summary>
        /// HVAC inflows are auto-selected only in internal ventilation mode; external runs keep
        /// none selected, matching comboBox_VentilationType_SelectionChanged.
        /// </summary>
        private void AddWind_HVACCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsExternal)
            {
                listBoxHVAC.SelectAll();
            }
        }

        /// <summary>
        /// Copies every pair from CFDUtilities.WindDirectionLongStrings into a new bindable
        /// collection. The key is the direction used for the simulation angle, and the value is the
        /// label joined into DirectionText.
        /// </summary>
        public void InitializeWindDirections()
        {
            SelectableWindDirections = new ObservableCollection<KeyValuePair<WindDirection, string>>();
            foreach (KeyValuePair<WindDirection, string> windDirection in CFDUtilities.WindDirectionLongStrings)
            {
                SelectableWindDirections.Add(windDirection);
            }
        }

        public ObservableCollection<KeyValuePair<WindDirection, string>> SelectableWindDirections { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reference Wind Speed
        /// </summary>
        private Speed windSpeed = new Speed(5);
        /// <summary>
        /// Reference speed passed through new Speed(WindSpeed) to every WindSimulation; the
        /// internal ventilation path does not use it.
        /// </summary>
        public Speed WindSpeed
        {
            get
            {
                return windSpeed;
            }
            set
            {
                windSpeed = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "WindSpeed");
            }
        }

        private double windDirection;
        /// <summary>
        /// Compass angle for a custom direction, converted by FromCompassToWindDirection before
        /// use. Setting it redraws the manual-domain preview so the box turns with the new
        /// direction.
        /// </summary>
        public double WindDirection
        {
            get
            {
                return windDirection;
            }
            set
            {
                windDirection = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "WindDirection");
                UpdateBox();
            }
        }

        /// <summary>
        /// Reference Air Temperature
        /// </summary>
        private Temperature airTemperature = new Temperature(283.15, TemperatureUnit.centigrade, 2);
        /// <summary>
        /// Passed to both wind and internal ventilation simulations.
        /// </summary>
        public Temperature AirTemperature
        {
            get
            {
                return airTemperature;
            }
            set
            {
                airTemperature = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AirTemperature");
            }
        }

        /// <summary>
        /// Built fresh from the list on each read. Selected items that are not Inflow are dropped,
        /// and an empty selection gives an empty list rather than null.
        /// </summary>
        public List<Inflow> SelectedHVAC
        {
            get
            {
                List<Inflow> result = new List<Inflow>();
                foreach (var selectedItem in listBoxHVAC.SelectedItems)
                {
                    if (selectedItem is Inflow)
                    {
                        result.Add(selectedItem as Inflow);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Like SelectedHVAC: a new list on each read, holding only the selected items that are
        /// PorousRegion.
        /// </summary>
        public List<PorousRegion> SelectedPorousRegion
        {
            get
            {
                List<PorousRegion> result = new List<PorousRegion>();
                foreach (var selectedItem in listBoxPorous.SelectedItems)
                {
                    if (selectedItem is PorousRegion)
                    {
                        result.Add(selectedItem as PorousRegion);
                    }
                }

                return result;
            }
        }

        private LengthPoint3D internalPoint;
        public LengthPoint3D InternalPoint
        {
            get
            {
                return internalPoint;
            }
            set
            {
                internalPoint = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "InternalPoint");
            }
        }

        /// <summary>
        /// Reads the whole control state on each call and builds new simulation objects, so a
        /// caller should read it once per submission. Roughness comes from the Tag of the chosen
        /// roughness item, parsed with en-US culture so a decimal point is read the same way under
        /// any user locale; a missing selection or Tag throws here. SelectedHVAC is read once, and
        /// that same list is shared by every simulation created in this call.
        /// </summary>
        public List<CFDSimulationWrapper> VentilationSimulations
        {
            get
            {
                List<CFDSimulationWrapper> windSimulations = new List<CFDSimulationWrapper>();

                CultureInfo cult = new CultureInfo("en-US");
                LengthPoint roughness = new LengthPoint(double.Parse((roughnessCombobox.SelectedItem as ComboBoxItem).Tag.ToString(), cult));
                LengthPoint referenceHeight = new LengthPoint(ReferenceHeight);
                Speed referenceVelocity = new Speed(WindSpeed);

                List<Inflow> selectedHVAC = SelectedHVAC;

                if (IsExternal)
                {
                    // A custom direction gives exactly one WindSimulation; without ManualDomain
                    // both domain corners are passed as null.
                    if (UseCustomDirection)
                    {
                        if (!ManualDomain)
                        {
                            windSimulations.Add(new WindSimulation(referenceVelocity, CFDUtilities.FromCompassToWindDirection(WindDirection), AirTemperature, referenceHeight, roughness, null, null, WindSimulation.StandardWindSimulationOctreeSettings(), WindSimulation.StandardWindSimulationSettings(), InletProfile.ABL, selectedHVAC, SelectedGeometry, SelectedPorousRegion));
                        }
                        else
                        {
                            // Manual domain corner: Point1 is mapped with FromGlobalToOctree using
                            // an angle of 90 - WindAngle degrees, then shifted back by the
                            // upstream length and sideways by half the width. With the defaults
                            // (upstream 0, downstream 250, width 150, height 150) and a mapped
                            // point at (0,0,0), p0 becomes (0,-75,0) and pMax becomes
                            // (250,75,150). DrawBox places its preview with the same arithmetic.
                            Point3D p0 = Utilities.FromGlobalToOctree(Point1, Utilities.deg2rad(0 - WindAngle + 90));
                            p0.X -= DomainLengthUpstream.Value;
                            p0.Y -= 0.5 * DomainWidth.Value;

                            // The Z given here is replaced on the next line, so the top sits
                            // DomainHeight above p0 rather than at the absolute height
                            // DomainHeight.
                            Point3D pMax = new Point3D(p0.X + (DomainLengthUpstream.Value + DomainLengthDownstream.Value), p0.Y + DomainWidth.Value, DomainHeight.Value);
                            pMax.Z = p0.Z + DomainHeight.Value;
                            windSimulations.Add(new WindSimulation(referenceVelocity, CFDUtilities.FromCompassToWindDirection(WindDirection), AirTemperature, referenceHeight, roughness, Utilities.GetMinPoint(p0, pMax), Utilities.GetMaxPoint(p0, pMax)
                                , WindSimulation.StandardWindSimulationOctreeSettings(), WindSimulation.StandardWindSimulationSettings(), InletProfile.ABL, selectedHVAC, SelectedGeometry, SelectedPorousRegion));
                        }
                    }
                    else
                    {
                        // One simulation per selected direction. The table angle is reduced by 180
                        // before conversion, whereas WindAngle and the preview use the table angle
                        // unchanged.
                        foreach (KeyValuePair<WindDirection, string> dirPair in listBoxWindDirections.SelectedItems)
                        {
                            double angle = CFDUtilities.FromCompassToWindDirection(CFDUtilities.WindDirectionAngles[dirPair.Key] - 180);
                            if (ManualDomain)
                            {
                                Point3D p0 = Utilities.FromGlobalToOctree(Point1, Utilities.deg2rad(0 - WindAngle + 90));
                                p0.X -= DomainLengthUpstream.Value;
                                p0.Y -= 0.5 * DomainWidth.Value;

                                Point3D pMax = new Point3D(p0.X + (DomainLengthUpstream.Value + DomainLengthDownstream.Value), p0.Y + DomainWidth.Value, DomainHeight.Value);
                                pMax.Z = p0.Z + DomainHeight.Value;
                                windSimulations.Add(new WindSimulation(referenceVelocity, angle, AirTemperature, referenceHeight, roughness, Utilities.GetMinPoint(p0, pMax), Utilities.GetMaxPoint(p0, pMax)
                                    , WindSimulation.StandardWindSimulationOctreeSettings(), WindSimulation.StandardWindSimulationSettings(), InletProfile.ABL, selectedHVAC, SelectedGeometry, SelectedPorousRegion));
                                // With a manual domain only the first selected direction is used.
                                // The ManualDomain setter and the selection handler switch
                                // ManualDomain off when more than one direction is selected, so
                                // this branch normally meets a single item.
                                break;
                            }
                            else
                            {
                                windSimulations.Add(new WindSimulation(referenceVelocity, angle, AirTemperature, referenceHeight, roughness, null, null
                                    , WindSimulation.StandardWindSimulationOctreeSettings(), WindSimulation.StandardWindSimulationSettings(), InletProfile.ABL, selectedHVAC, SelectedGeometry, SelectedPorousRegion));
                            }
                        }
                    }

                    // Update Settings for ventilation-only case
                    if (purposeCombobox.SelectedIndex == 1)
                    {
                        windSimulations.ForEach(w =>
                        {
                            (w as WindSimulation).AdjustSettingsForVentilationOnly();
                        });
                    }
                    // Update Settings for helideck case
                    else if (purposeCombobox.SelectedIndex == 2)
                    {
                        windSimulations.ForEach(w =>
                        {
                            (w as WindSimulation).AdjustSettingsForHelideck();
                        });
                    }
                }
                else
                {
                    // Internal case: one VentilationSimulation whose domain spans the two corners,
                    // padded by delta. HVACProbability is scaled by 0.01, so a value of 25 is
                    // passed as 0.25. Roughness, reference height and wind speed are computed
                    // above but not passed on this path.
                    windSimulations.Add(new VentilationSimulation(Utilities.GetMinPoint(Point1, Point2) - delta, Utilities.GetMaxPoint(Point1, Point2) + delta, selectedHVAC, AirTemperature, InternalPoint, null, null, SelectedPorousRegion, SelectedGeometry, HVACProbability * 0.01));
                }

                return windSimulations;
            }
        }

        /// <summary>
        /// Selected items are cast to Geometry, and only those with Enabled set are returned. A
        /// disabled item can stay selected in the list yet is left out of the simulations.
        /// </summary>
        public List<Insight.Geometry.Geometry> SelectedGeometry
        {
            get
            {
                List<Insight.Geometry.Geometry> result = new List<Insight.Geometry.Geometry>();
                if (result != null && listBoxGeometry.SelectedItems != null)
                {
                    foreach (IAnalysisObject selectedItem in listBoxGeometry.SelectedItems)
                    {
                        result.Add(selectedItem as Insight.Geometry.Geometry);
                    }
                }

                return result.Where(g => g.Enabled).ToList();
            }
        }

        private LengthPoint referenceHeight = new LengthPoint(10);
        /// <summary>
        /// Wrapped in a new LengthPoint for each WindSimulation; the internal ventilation path does
        /// not use it.
        /// </summary>
        public LengthPoint ReferenceHeight
        {
            get
            {
                return referenceHeight;
            }
            set
            {
                referenceHeight = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ReferenceHeight");
            }
        }

        /// <summary>
        /// Angle in degrees that DrawBox and the manual-domain corners rotate by. A custom
        /// direction goes through FromCompassToWindDirection. Otherwise the first entry of
        /// SelectedItems is looked up in WindDirectionAngles, and an empty selection yields 0.
        /// </summary>
        internal double WindAngle
        {
            get
            {
                if (UseCustomDirection)
                {
                    return CFDUtilities.FromCompassToWindDirection(WindDirection);
                }
                else
                {
                    if (listBoxWindDirections != null && listBoxWindDirections.SelectedItems.Count > 0)
                    {
                        WindDirection currentWindDirection = Insight.CFD.WindDirection.W;
                        foreach (var selected in listBoxWindDirections.SelectedItems)
                        {
                            currentWindDirection = ((KeyValuePair<WindDirection, string>)selected).Key;
                            break;
                        }

                        return CFDUtilities.WindDirectionAngles[currentWindDirection];
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        private bool useCustomDirection;
        /// <summary>
        /// Switching between a custom direction and listed directions changes WindAngle, so the
        /// preview is redrawn before listeners are notified.
        /// </summary>
        public bool UseCustomDirection
        {
            get { return useCustomDirection; }
            set
            {
                useCustomDirection = value;
                UpdateBox();
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "UseCustomDirection");
            }
        }

        /// <summary>
        /// Manual Boundaries
        /// </summary>
        private bool manualDomain = false;
        /// <summary>
        /// The guard applies only when the control is visible, the new value is true, more than one
        /// direction is selected and the external type (index 0) is chosen. It then shows a
        /// message, puts the expansion combo back on its first item and returns without storing the
        /// value. The combo change runs comboBoxExpansionType_SelectionChanged, which sets
        /// ManualDomain from that index. In all other cases the value is stored and the preview is
        /// drawn or cleared.
        /// </summary>
        public bool ManualDomain
        {
            get
            {
                return manualDomain;
            }
            set
            {
                if (Visibility == Visibility.Visible
                    && value == true && listBoxWindDirections.SelectedItems.Count > 1
                    && comboBox_VentilationType.SelectedIndex == 0)
                {
                    InsightApp.IssueInfo("Manual domain sizing is not available when multiple wind directions are selected.", "Domain Sizing");
                    comboBoxExpansionType.SelectedIndex = 0;
                    return;
                }
                else
                {
                    manualDomain = value;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ManualDomain");
                    UpdateBox();
                }
            }
        }

        private double hvacProbability = 0;
        /// <summary>
        /// Scaled by 0.01 when passed to VentilationSimulation; it has no effect on the preview.
        /// </summary>
        public double HVACProbability
        {
            get
            {
                return hvacProbability;
            }
            set
            {
                hvacProbability = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HVACProbability");
            }
        }

        private Insight.Maths.LengthPoint3D point1 = new LengthPoint3D();
        /// <summary>
        /// Besides storing the corner, this keeps InternalPoint at the midpoint of the two corners,
        /// so a manually placed internal point is replaced whenever a corner changes. While the
        /// project's ground level is unconfirmed and the ground selector exists, Point1.Z is
        /// offered as the ground level in Point1's unit.
        /// </summary>
        public LengthPoint3D Point1
        {
            get
            {
                return point1;
            }
            set
            {
                point1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");

                if (point1 != null && point2 != null)
                {
                    InternalPoint = Insight.Common.Utilities.GetMidPoint(Point1, Point2);
                }

                if (!CFDProject.CurrentCFDProject.SiteConditions.GroundLevelConfirmed && groundSelectorUC != null)
                {
                    groundSelectorUC.SetGroundLevel(new LengthPoint(Point1.Z, Point1.Unit));
                }
            }
        }

        private Insight.Maths.LengthPoint3D point2 = new LengthPoint3D(20, 10, 10);
        /// <summary>
        /// Same midpoint update as Point1. The proposed ground level is the lower of the two corner
        /// heights, so corners at Z 3 and 12 give 3, expressed in Point2's unit.
        /// </summary>
        public LengthPoint3D Point2
        {
            get
            {
                return point2;
            }
            set
            {
                point2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");

                if (point1 != null && point2 != null)
                {
                    InternalPoint = Insight.Common.Utilities.GetMidPoint(Point1, Point2);
                }

                if (!CFDProject.CurrentCFDProject.SiteConditions.GroundLevelConfirmed && groundSelectorUC != null)
                {
                    groundSelectorUC.SetGroundLevel(new LengthPoint(Math.Min(Point1.Z, Point2.Z), Point2.Unit));
                }
            }
        }

        private LengthPoint upstreamLength = new LengthPoint(0);
        /// <summary>
        /// Extents of the manual external domain; each setter redraws the preview. DrawBox draws
        /// nothing unless downstream length and width are above 0 and upstream length and height
        /// are at least 0.
        /// </summary>
        public LengthPoint DomainLengthUpstream
        {
            get
            {
                return upstreamLength;
            }
            set
            {
                upstreamLength = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DomainLengthUpstream");
                UpdateBox();
            }
        }

        private LengthPoint downstreamLength = new LengthPoint(250);
        public LengthPoint DomainLengthDownstream
        {
            get
            {
                return downstreamLength;
            }
            set
            {
                downstreamLength = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DomainLengthDownstream");
                UpdateBox();
            }
        }

        private LengthPoint width = new LengthPoint(150);
        public LengthPoint DomainWidth
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DomainWidth");
                UpdateBox();
            }
        }

        private LengthPoint height = new LengthPoint(150);
        public LengthPoint DomainHeight
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DomainHeight");
                UpdateBox();
            }
        }

        /// <summary>
        /// Plain properties without their own change notification. The selection handlers and the
        /// Update*Text methods set them and then raise PropertyChanged by name.
        /// </summary>
        public string DirectionText { get; set; }
        public string HVACText { get; set; }
        public string PorousText { get; set; }
        public string GeometryText { get; set; }

        private string prefix = "";
        public string Prefix
        {
            get
            {
                return prefix;
            }
            set
            {
                prefix = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Prefix");
            }
        }

        private string suffix = "";
        public string Suffix
        {
            get
            {
                return suffix;
            }
            set
            {
                suffix = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Suffix");
            }
        }

        private bool isExternal = true;
        /// <summary>
        /// Only stores the value and notifies. The mode switch and its side effects on HVAC
        /// selection, fading and expansion type happen in
        /// comboBox_VentilationType_SelectionChanged, which also sets this property.
        /// </summary>
        public bool IsExternal
        {
            get
            {
                return isExternal;
            }
            set
            {
                isExternal = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsExternal");
            }
        }

        /// <summary>
        /// Opens the directions popup and unchecks the toggle button when the popup closes.
        /// </summary>
        private void buttonWindDirections_Click(object sender, RoutedEventArgs e)
        {
            popupWindDirections.IsOpen = true;
            popupWindDirections.Closed += (object senderClosed, EventArgs eClosed) =>
            {
                buttonWindDirections.IsChecked = false;
            };
        }

        /// <summary>
        /// Closes whichever popup raised the event; a sender that is not a Popup is ignored.
        /// </summary>
        private void popup_Click(object sender, RoutedEventArgs e)
        {
            Popup popup = sender as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Rebuilds the button label from the selected labels. For example, labels A and B produce
        /// "A, B, ", which Trim and TrimEnd turn into "A, B". With no selection, the placeholder
        /// text and a grey foreground are restored. A multi-direction selection then switches
        /// ManualDomain off, and a single direction with a manual domain redraws the box, because
        /// WindAngle follows the first selected item.
        /// </summary>
        private void ListBoxWindDirection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;
            if (list.SelectedItems == null || list.SelectedItems.Count > 0)
            {
                StringBuilder buttonText = new StringBuilder();

                foreach (KeyValuePair<WindDirection, string> selectedItem in (sender as ListBox).SelectedItems)
                {
                    buttonText.AppendFormat("{0}, ", selectedItem.Value);
                }

                DirectionText = buttonText.ToString().Trim().TrimEnd(new char[] { ',' });
                buttonWindDirections.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                DirectionText = "Select Wind Directions";
                buttonWindDirections.Foreground = new SolidColorBrush(Colors.Gray);
            }

            NotifyPropertyChanged.Raise(PropertyChanged, this, "DirectionText");

            if (list != null && list.SelectedItems.Count > 1 && ManualDomain)
            {
                ManualDomain = false;
            }

            if (ManualDomain && list != null && list.SelectedItems.Count == 1)
            {
                UpdateBox();
            }
        }

        /// <summary>
        /// Restores the form for a new entry. manualDomain is written to its field directly, which
        /// bypasses the setter's guard and drawing, so the preview is cleared explicitly instead.
        /// </summary>
        public void ResetSelections()
        {
            listBoxWindDirections.UnselectAll();
            listBoxWindDirections.SelectedIndex = 0;

            listBoxHVAC.UnselectAll();
            listBoxPorous.SelectAll();
            listBoxGeometry.SelectAll();

            manualDomain = false;
            ClearBox();

            // If ventilation is set up
            bool modeVentilation = CFDProject.CurrentCFDProject.VentilationSimulations.Count > 0 &&
                CFDProject.CurrentCFDProject.VentilationSimulations.Last() is VentilationSimulation;

            // When the project's last ventilation simulation is internal, its corners and internal
            // point are reused. delta is added to the first stored corner and subtracted from the
            // second, the reverse of the padding applied in VentilationSimulations. The setters
            // also refresh InternalPoint to the midpoint, and the third assignment then overrides
            // it with the stored point.
            if (modeVentilation)
            {
                VentilationSimulation lastAddedVentilation = CFDProject.CurrentCFDProject.VentilationSimulations.Last() as VentilationSimulation;
                Point1 = new LengthPoint3D(lastAddedVentilation.Domain.Point1 + delta);
                Point2 = new LengthPoint3D(lastAddedVentilation.Domain.Point2 - delta);
                InternalPoint = new LengthPoint3D(lastAddedVentilation.InternalPoint);
            }
            else
            {
                // Writes backing fields directly, so the midpoint and ground-level logic in the
                // setters does not run; the PropertyChanged calls below refresh the bindings for
                // both branches.
                point1 = new LengthPoint3D();
                point2 = new LengthPoint3D(20, 10, 10);
                internalPoint = new LengthPoint3D(10, 5, 5);
            }
            // Changing this index runs comboBox_VentilationType_SelectionChanged. That handler
            // sets IsExternal, the expansion type, the HVAC selection and the fading to match the
            // restored mode.
            comboBox_VentilationType.SelectedIndex = modeVentilation ? 1 : 0;
            advancedExpander.IsExpanded = false;

            Prefix = "";
            Suffix = "";
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ManualDomain");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "InternalPoint");

            // Re-attaches the collection handlers. Because SetEvents removes before it adds,
            // repeated resets leave one handler per list.
            SetEvents();
        }

        private void CoordinateInputGroup_SelectedPointChanged(object sender, EventArgs e)
        {
            UpdateBox();
        }

        /// <summary>
        /// Preview entities placed on the viewport's utility layer. ClearBox removes whichever of
        /// them are non-null, and DrawBox replaces them.
        /// </summary>
        Solid box;
        Entity vector;
        Entity sphere;
        /// <summary>
        /// Single entry point used by setters and handlers: a manual domain shows the preview, and
        /// otherwise any preview is removed.
        /// </summary>
        private void UpdateBox()
        {
            if (ManualDomain)
            {
                DrawBox();
            }
            else
            {
                ClearBox();
            }
        }

        /// <summary>
        /// Removes each preview entity from the utility layer. DrawBox passes false for invalidate
        /// because it adds new entities straight away; other callers refresh the viewport
        /// immediately. The fields keep their references after removal.
        /// </summary>
        internal void ClearBox(bool invalidate = true)
        {
            if (box != null)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(box, AppViewModel.Viewport.UtilityLayer, false, invalidate);
            }

            if (vector != null)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(vector, AppViewModel.Viewport.UtilityLayer, false, invalidate);
            }

            if (sphere != null)
            {
                AppViewModel.Viewport.AddRemoveEntitiesSync(sphere, AppViewModel.Viewport.UtilityLayer, false, invalidate);
            }
        }

        /// <summary>
        /// Clears the old preview, then builds new shapes only while the control is visible.
        /// External mode draws a box of length upstream plus downstream by width by height, and an
        /// arrow along the wind. Both are built in the mapped frame and turned by 90 - WindAngle
        /// degrees about the world Z axis through the origin. Internal mode draws a box spanning
        /// Point1 and Point2, plus a sphere at InternalPoint. Any exception while building is
        /// caught, and drawing stops at that point.
        /// </summary>
        internal void DrawBox()
        {
            ClearBox(false);

            if (Visibility == Visibility.Visible)
            {
                try
                {
                    if (IsExternal)
                    {
                        // Example: a WindAngle of 0 gives 90 degrees (π/2 rad), and a WindAngle of
                        // 90 gives 0, so the box is not rotated.
                        double angle = Utilities.deg2rad(0 - WindAngle + 90);
                        Vector3D domainProportions = new Vector3D(DomainLengthUpstream.Value + DomainLengthDownstream.Value, DomainWidth.Value, DomainHeight.Value);
                        if (!(DomainLengthDownstream > 0 && DomainLengthUpstream >= 0 && DomainWidth > 0 && DomainHeight >= 0))
                        {
                            return;
                        }

                        // Point1 is mapped with the same angle that Rotate applies below, and the
                        // corner offsets repeat the arithmetic used for the simulation corners in
                        // VentilationSimulations.
                        Point3D origin = Utilities.FromGlobalToOctree(new Point3D(Point1.X, Point1.Y, Point1.Z), angle);
                        box = Utilities.SharpBox(new Point3D(origin.X - DomainLengthUpstream.Value, origin.Y - 0.5 * DomainWidth.Value, origin.Z), domainProportions);
                        box.Rotate(angle, Point3D.Origin, Vector3D.AxisZ);
                        box.Color = System.Drawing.Color.FromArgb(100, System.Drawing.Color.Yellow);
                        box.ColorMethod = colorMethodType.byEntity;

                        // Arrow scale is the smallest of width/30, total length/30 and 2. With the
                        // defaults (width 150, length 250) this is min(5, 8.33, 2) = 2. That makes
                        // arrowLenght 40, split by arrowRatio into segments of 28 and 12, with
                        // arrowDiameter times unit equal to 4.
                        double unit = Utilities.Min3(DomainWidth.Value / 30, (DomainLengthDownstream.Value + DomainLengthUpstream.Value) / 30, 2);
                        double arrowLenght = unit * 20;
                        double arrowRatio = 0.7;
                        double arrowDiameter = 2;

                        // The arrow starts at the upstream face, halfway up the domain, and points
                        // along +X in the mapped frame before being turned with the box.
                        vector = Mesh.CreateArrow(origin + new Point3D(-DomainLengthUpstream.Value, 0, 0.5 * DomainHeight.Value), Vector3D.AxisX, unit, arrowLenght * arrowRatio, arrowDiameter * unit, (1 - arrowRatio) * arrowLenght, 20, meshNatureType.Smooth, meshEdgeStyleType.None);
                        vector.Rotate(angle, Point3D.Origin, Vector3D.AxisZ);
                        vector.Color = System.Drawing.Color.FromArgb(100, System.Drawing.Color.Yellow);
                        vector.ColorMethod = colorMethodType.byEntity;
                        sphere = null;

                        AppViewModel.Viewport.AddRemoveEntitiesSync(box, AppViewModel.Viewport.UtilityLayer, true);
                        AppViewModel.Viewport.AddRemoveEntitiesSync(vector, AppViewModel.Viewport.UtilityLayer, true);
                    }
                    else
                    {
                        // Internal preview: the size is the max corner minus the min corner, and
                        // the box is centred on the corners' midpoint, so it spans both corners in
                        // whatever order they were entered.
                        Vector3D domainProportions = Vector3D.Subtract(Utilities.GetMaxPoint(Point1, Point2), Utilities.GetMinPoint(Point1, Point2));
                        Point3D midPoint = Utilities.GetMidPoint(Point1, Point2);
                        box = Utilities.SharpBox(midPoint - (0.5 * domainProportions), domainProportions);
                        box.Color = System.Drawing.Color.FromArgb(100, System.Drawing.Color.Yellow);
                        box.ColorMethod = colorMethodType.byEntity;
                        AppViewModel.Viewport.AddRemoveEntitiesSync(box, AppViewModel.Viewport.UtilityLayer, true);

                        vector = null;
                        // Marker radius is 10% of the domain diagonal, capped at 0.5. The default
                        // 20×10×10 box has a diagonal of about 24.5, so the cap applies.
                        if (InternalPoint != null)
                        {
                            // draw sphere
                            sphere = Mesh.CreateSphere(Math.Min(0.5, domainProportions.Length * 0.1), 30, 20);
                            sphere.Translate(InternalPoint.X, InternalPoint.Y, InternalPoint.Z);
                            sphere.Color = box.Color;
                            sphere.ColorMethod = colorMethodType.byEntity;
                            AppViewModel.Viewport.AddRemoveEntitiesSync(sphere, AppViewModel.Viewport.UtilityLayer, true);
                        }
                        else
                        {
                            sphere = null;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Showing the control redraws the preview for a manual domain. In internal mode it also
        /// fades all geometry and draws the internal box and sphere. Hiding the control removes the
        /// preview and un-fades the geometry.
        /// </summary>
        private void WindUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (ManualDomain)
                {
                    DrawBox();
                }

                if (!IsExternal)
                {
                    Insight.Geometry.Geometry.FadeAll();
                    DrawBox();
                }
            }
            else
            {
                ClearBox();
                Insight.Geometry.Geometry.UnFadeAll();
            }
        }

        /// <summary>
        /// Index 1 means a manual domain. Internal simulations cannot use automatic sizing, so
        /// choosing index 0 there is reverted to 1 with a message. That change re-enters this
        /// handler, which then sets ManualDomain to true; the return stops the first pass from
        /// setting it to false.
        /// </summary>
        private void comboBoxExpansionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_VentilationType.SelectedIndex == 1 && comboBoxExpansionType.SelectedIndex == 0)
            {
                InsightApp.IssueInfo("Automatic domain sizing is not available for internal dispersion simulations.\n\nPlease size the domain around the building for the ventilation study", "Domain Sizing");
                comboBoxExpansionType.SelectedIndex = 1;
                return;
            }

            ManualDomain = comboBoxExpansionType.SelectedIndex == 1;
        }

        /// <summary>
        /// Opens the HVAC popup with the selected items highlighted; closing it unchecks the button
        /// and clears all HVAC highlights.
        /// </summary>
        private void buttonHVAC_Click(object sender, RoutedEventArgs e)
        {
            popupHVAC.IsOpen = true;
            HighlightSelectedHVAC();
            popupHVAC.Closed += (object senderClosed, EventArgs eClosed) =>
            {
                buttonHVAC.IsChecked = false;
                ClearHVACHighlights();
            };
        }

        private void ListHVAC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateHVACText();
        }

        /// <summary>
        /// Resets Highlighted on every HVAC in the current project, not only those shown in the
        /// list.
        /// </summary>
        private void ClearHVACHighlights()
        {
            Project.Current.HVAC.ToList().ForEach(h => h.Highlighted = false);
        }

        /// <summary>
        /// Clears all highlights first, so only the current selection stays lit; each selected item
        /// must be an HVAC.
        /// </summary>
        private void HighlightSelectedHVAC()
        {
            ClearHVACHighlights();
            if (listBoxHVAC.SelectedItems != null)
            {
                foreach (var selectedItem in listBoxHVAC.SelectedItems)
                {
                    ((selectedItem as IAnalysisObject) as HVAC).Highlighted = true;
                }
            }
        }

        /// <summary>
        /// Label rule shared with the geometry and porous lists. All items selected gives a fixed
        /// "All ..." text, a partial selection gives the names joined by ", ", and no selection
        /// gives "None" with a grey button. Highlights are refreshed while the popup is open, so
        /// the viewport follows the selection.
        /// </summary>
        private void UpdateHVACText()
        {
            ListBox list = listBoxHVAC;
            if (list != null && list.SelectedItems != null && list.SelectedItems.Count > 0)
            {
                if (list.SelectedItems.Count == list.Items.Count)
                {
                    HVACText = "All HVAC";
                }
                else
                {
                    StringBuilder buttonText = new StringBuilder();
                    // Iterating as Inflow requires every selected item to be an Inflow.
                    foreach (Inflow selectedItem in list.SelectedItems)
                    {
                        buttonText.AppendFormat("{0}, ", selectedItem.Name);
                    }

                    HVACText = buttonText.ToString().Trim().TrimEnd(new char[] { ',' });
                }

                buttonHVAC.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                HVACText = "None";
                buttonHVAC.Foreground = new SolidColorBrush(Colors.Gray);
            }

            if (popupHVAC.IsOpen)
            {
                HighlightSelectedHVAC();
            }

            NotifyPropertyChanged.Raise(PropertyChanged, this, "HVACText");
        }

        private void btnClearHVAC_Click(object sender, RoutedEventArgs e)
        {
            listBoxHVAC.UnselectAll();
        }

        /// <summary>
        /// Same popup pattern as buttonHVAC_Click, applied to geometry; closing clears every
        /// geometry highlight in the project.
        /// </summary>
        private void buttonGeometry_Click(object sender, RoutedEventArgs e)
        {
            popupGeometry.IsOpen = true;
            HighlightSelectedGeometry();
            popupGeometry.Closed += (object senderClosed, EventArgs eClosed) =>
            {
                buttonGeometry.IsChecked = false;
                ClearGeometryHighlights();
            };
        }

        /// <summary>
        /// Same popup pattern for porous regions, whose highlights come from the current CFD
        /// project.
        /// </summary>
        private void buttonPorous_Click(object sender, RoutedEventArgs e)
        {
            popupPorous.IsOpen = true;
            HighlightSelectedPorous();
            popupPorous.Closed += (object senderClosed, EventArgs eClosed) =>
            {
                buttonPorous.IsChecked = false;
                ClearPorousHighlights();
            };
        }

        private void btnClearGeometry_Click(object sender, RoutedEventArgs e)
        {
            listBoxGeometry.UnselectAll();
        }

        private void btnClearPorous_Click(object sender, RoutedEventArgs e)
        {
            listBoxPorous.UnselectAll();
        }

        private void ListGeometry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateGeometryText();
        }

        private void ListPorous_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePorousText();
        }

        /// <summary>
        /// Clears the flag on all project geometry, whether or not it is listed.
        /// </summary>
        private void ClearGeometryHighlights()
        {
            Project.Current.Geometry.ToList().ForEach(g => g.Highlighted = false);
        }

        private void HighlightSelectedGeometry()
        {
            ClearGeometryHighlights();
            if (listBoxGeometry.SelectedItems != null)
            {
                foreach (var selectedItem in listBoxGeometry.SelectedItems)
                {
                    ((selectedItem as IAnalysisObject) as Insight.Geometry.Geometry).Highlighted = true;
                }
            }
        }

        private void HighlightSelectedPorous()
        {
            ClearPorousHighlights();
            if (listBoxPorous.SelectedItems != null)
            {
                foreach (var selectedItem in listBoxPorous.SelectedItems)
                {
                    ((selectedItem as IAnalysisObject) as PorousRegion).Highlighted = true;
                }
            }
        }

        /// <summary>
        /// Clears the flag on every porous region of the current CFD project.
        /// </summary>
        private void ClearPorousHighlights()
        {
            CFDProject.CurrentCFDProject.PorousRegions.ToList().ForEach(p => p.Highlighted = false);
        }

        /// <summary>
        /// Same label rule as UpdateHVACText, with "All Geometry"; names are read through
        /// IAnalysisObject, so any selected analysis object can be listed.
        /// </summary>
        private void UpdateGeometryText()
        {
            ListBox list = listBoxGeometry;
            if (listBoxGeometry != null && list.SelectedItems == null || list.SelectedItems.Count > 0)
            {
                if (list.SelectedItems.Count == list.Items.Count)
                {
                    GeometryText = "All Geometry";
                }
                else
                {
                    StringBuilder buttonText = new StringBuilder();
                    foreach (IAnalysisObject selectedItem in list.SelectedItems)
                    {
                        buttonText.AppendFormat("{0}, ", selectedItem.Name);
                    }

                    GeometryText = buttonText.ToString().Trim().TrimEnd(new char[] { ',' });
                }

                buttonGeometry.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                GeometryText = "None";
                buttonGeometry.Foreground = new SolidColorBrush(Colors.Gray);
            }

            if (popupGeometry.IsOpen)
            {
                HighlightSelectedGeometry();
            }

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "GeometryText");
        }

        /// <summary>
        /// Same label rule as UpdateHVACText, with "All Porous Regions".
        /// </summary>
        private void UpdatePorousText()
        {
            ListBox list = listBoxPorous;
            if (list != null && list.SelectedItems == null || list.SelectedItems.Count > 0)
            {
                if (list.SelectedItems.Count == list.Items.Count)
                {
                    PorousText = "All Porous Regions";
                }
                else
                {
                    StringBuilder buttonText = new StringBuilder();
                    foreach (IAnalysisObject selectedItem in list.SelectedItems)
                    {
                        buttonText.AppendFormat("{0}, ", selectedItem.Name);
                    }

                    PorousText = buttonText.ToString().Trim().TrimEnd(new char[] { ',' });
                }

                buttonPorous.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                PorousText = "None";
                buttonPorous.Foreground = new SolidColorBrush(Colors.Gray);
            }

            if (popupPorous.IsOpen)
            {
                HighlightSelectedPorous();
            }

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PorousText");
        }

        /// <summary>
        /// Switches between external wind (index 0) and internal ventilation. External mode uses
        /// automatic sizing, selects no HVAC and shows geometry normally. Internal mode uses manual
        /// sizing, selects all HVAC, fades geometry and expands the advanced section. The null
        /// checks cover calls made before those controls exist while the XAML loads. IsExternal is
        /// set first, so DrawBox and the HVAC collection handler already see the new mode.
        /// </summary>
        private void comboBox_VentilationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_VentilationType.SelectedIndex == 0)
            {
                IsExternal = true;
                if (comboBoxExpansionType != null)
                {
                    comboBoxExpansionType.SelectedIndex = 0;
                }
                if (listBoxHVAC != null)
                {
                    listBoxHVAC.UnselectAll();
                }
                Insight.Geometry.Geometry.UnFadeAll();
            }
            else
            {
                IsExternal = false;
                if (comboBoxExpansionType != null)
                {
                    comboBoxExpansionType.SelectedIndex = 1;
                }
                if (listBoxHVAC != null)
                {
                    listBoxHVAC.SelectAll();
                }
                Insight.Geometry.Geometry.FadeAll();
            }

            if (!IsExternal)
            {
                advancedExpander.IsExpanded = true;
            }

            // Redraws or clears the preview for the new mode, including the case where the
            // expansion index did not change and so raised no handler.
            UpdateBox();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IsExternal");
        }

        /// <summary>
        /// Flips between the custom compass direction and the listed directions; the setter already
        /// redraws, and this call redraws once more.
        /// </summary>
        private void btnUseCustom_Click(object sender, RoutedEventArgs e)
        {
            UseCustomDirection = !UseCustomDirection;
            UpdateBox();
        }
    }
}
