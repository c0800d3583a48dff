/*
 * A user control for defining a single high-pressure leak. It keeps one editable `Release` built
 * either from hard-coded defaults or by copying a `ReleaseTemplate`. It removes that release's
 * viewport labels whenever it replaces the release, and asks the main interface to redraw the
 * preview as the circle shape is edited. `AutoAdd` switches the shared pick tool to surfaces only.
 * In that mode, each centre pick raises `AutoAddPickComplete` instead of refreshing the preview.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Entities;
using Insight;
using Insight.Common;
using Insight.Common.Units;
using Insight.CFD;
using Insight.Maths;
using Insight.ViewModels;
using Pressure = Insight.Common.Units.Pressure;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddHighPressureLeak.xaml
    /// </summary>
    public partial class AddHighPressureLeak : BaseAddInflowUC, INotifyPropertyChanged
    {
        public event EventHandler AutoAddPickComplete;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set while `CreateNewDataContext` rebuilds the release, so that `circleUC_ShapeChanged`
        /// skips preview updates until the rebuild finishes.
        /// </summary>
        bool previewLock = false;
        HighPressureLeak release;

        public HighPressureLeak Release
        {
            get { return release; }
            set
            {
                release = value;
                // `Inflow` simply returns `Release`, so bindings on `Inflow` are told to refresh
                // here as well.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Release");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Inflow");
            }
        }

        HighPressureLeak releaseTemplate;
        public HighPressureLeak ReleaseTemplate
        {
            get { return releaseTemplate; }
            set
            {
                releaseTemplate = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ReleaseTemplate");
                // Clearing the template leaves the current `Release` untouched; only a non-null
                // template rebuilds it.
                if (ReleaseTemplate != null)
                {
                    if (Release != null)
                    {
                        AppViewModel.Viewport.RemoveLabel(Release.Label, false);
                        AppViewModel.Viewport.RemoveLabel(Release.PreviewLabel, false);
                    }
                    // The existing release's name is kept when there is one, so picking a template
                    // changes the parameters but not the name.
                    Release = new HighPressureLeak(Release != null ? Release.Name : ReleaseTemplate.Name, ReleaseTemplate, true);
                    circleUC.UpdateFlowRateAndPower();
                }
            }
        }

        public override Inflow Inflow
        {
            get
            {
                return Release;
            }
        }

        bool autoAdd = false;
        public bool AutoAdd
        {
            get { return autoAdd; }
            set
            {
                autoAdd = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoAdd");

                // When auto-add is on, the pick tool is forced to surfaces only. Turning it off
                // clears only `PickOverride` and leaves the `CanPick` flags as they were.
                if (circleUC.coordinateInputGroup != null && circleUC.coordinateInputGroup.pickTool != null)
                {
                    if (autoAdd)
                    {
                        circleUC.coordinateInputGroup.pickTool.PickOverride = true;
                        circleUC.coordinateInputGroup.pickTool.CanPickPoints = false;
                        circleUC.coordinateInputGroup.pickTool.CanPickEdges = false;
                        circleUC.coordinateInputGroup.pickTool.CanPickBasePlane = false;
                        circleUC.coordinateInputGroup.pickTool.CanPickSurfaces = true;
                    }
                    else
                        circleUC.coordinateInputGroup.pickTool.PickOverride = false;
                }
            }
        }

        public AddHighPressureLeak()
        {
            // The data context is assigned before `InitializeComponent` so the XAML bindings
            // resolve against this control.
            this.DataContext = this;
            AutoUpdatePreview = true;
            InitializeComponent();
        }

        internal void Reset()
        {
            // The labels are removed before `Release` is nulled, because afterwards they could no
            // longer be reached.
            if (Release != null)
            {
                AppViewModel.Viewport.RemoveLabel(Release.Label, false);
                AppViewModel.Viewport.RemoveLabel(Release.PreviewLabel, false);
            }
            Release = null;
            ReleaseTemplate = null;
            // `AutoAdd` is cleared before `CreateNewDataContext` runs, so the fresh default
            // release can trigger a preview when `AutoUpdatePreview` is set.
            AutoAdd = false;
            CreateNewDataContext();
        }

        /// <summary>
        /// Replaces `Release` with a new object: the defaults below when no template is set,
        /// otherwise a copy of the template under a name made unique among the project's inflows. A
        /// trailing number in the previous name is then carried forward in incremented form.
        /// </summary>
        public override void CreateNewDataContext()
        {
            previewLock = true;
            string previousName = "";
            if (Release != null)
            {          
                AppViewModel.Viewport.RemoveLabel(Release.Label, false);
                AppViewModel.Viewport.RemoveLabel(Release.PreviewLabel, false);
                previousName = Release.Name;
            }

            if (ReleaseTemplate == null)
            {
                // The number counts the existing high-pressure leaks plus one, padded to two
                // digits. For example, two existing leaks give "HP Release 03". This default name
                // is not checked for uniqueness. `First` throws if no standard fluid is named
                // "METHANE".
                string name = "HP Release " + (CFDProject.CurrentCFDProject.Inflows.Count(inf => inf is HighPressureLeak) + 1).ToString("00");
                Fluid fluid = FluidDatabase.StandardFluids.Fluids.First(f => f.Name == "METHANE");
                Release = new HighPressureLeak(name, new LengthPoint3D(), new devDept.Geometry.Vector3D(1, 0, 0), fluid,
                    new Pressure(1.101325e+6, PressureUnit.barg, 2), new Temperature(283.15, TemperatureUnit.centigrade, 2), new LengthPoint(0.05, LengthUnit.mm), null, 0.8, null, null, null, null, true);
            }
            else
            {
                string name = ReleaseTemplate.Name;
                name = Utilities.MakeNameUnique(name, CFDProject.CurrentCFDProject.Inflows.Select(inf => inf.Name).ToList(), true);
                Release = new HighPressureLeak(name, ReleaseTemplate, true);
            }

            // `previousName` stays empty when there was no prior release, for example after
            // `Reset`, so the incremented form is only used when a release is being replaced.
            if (Utilities.StringHasNumbersAtEnd(previousName))
            {
                string incrementedName = Utilities.AutoIncrementNumberedString(previousName);
                if (incrementedName != previousName)
                    Release.Name = incrementedName;
            }
            previewLock = false;

            // No preview is drawn in auto-add mode, where picks add the leak directly.
            if (AutoUpdatePreview && !AutoAdd)
            {
                InfluxUI.InFluxUserInterface.UpdatePreview();
            }
        }

        public override void SetTemplate(Inflow inflow)
        {
            if (inflow is HighPressureLeak)
            {
                ReleaseTemplate = inflow as HighPressureLeak;
            }
        }

        private void btnResetTemplate_Click(object sender, RoutedEventArgs e)
        {
            ReleaseTemplate = null;
        }

        private void CircleShapeUC_CenterChanged(object sender, EventArgs e)
        {
            // In auto-add mode, the pick tool is reactivated when the centre and diameter inputs
            // are visible, so the user can pick again. Listeners are then notified with null event
            // arguments.
            if (AutoAdd)
            {
                if (circleUC.CenterAndDiameterVisibility == System.Windows.Visibility.Visible)
                {
                    circleUC.coordinateInputGroup.pickTool.Activate();
                }
                if (AutoAddPickComplete != null)
                    AutoAddPickComplete(this, null);
            }
        }

        private void circleUC_ShapeChanged(object sender, EventArgs e)
        {
            if (AutoUpdatePreview && !AutoAdd && !previewLock)
            {
                InfluxUI.InFluxUserInterface.UpdatePreview();
            }
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, propertyName);
        }

        private void btnResetInventory_Click(object sender, RoutedEventArgs e)
        {
            // Inventory is set to positive infinity in m3. The shutdown and blowdown handlers
            // below do the same with a time in seconds.
            if (Release != null)
                Release.Inventory = new Volume(double.PositiveInfinity, VolumeUnit.m3, 3);
        }

        private void btnResetShutdown_Click(object sender, RoutedEventArgs e)
        {
            if (Release != null)
                Release.ShutdownTime = new Time(double.PositiveInfinity, TimeUnit.seconds, 2);
        }

        private void btnResetBlowdown_Click(object sender, RoutedEventArgs e)
        {
            if (Release != null)
                Release.BlowdownTime = new Time(double.PositiveInfinity, TimeUnit.seconds, 2);
        }

        private void ViewTransientButton_Click(object sender, RoutedEventArgs e)
        {
            if (Release != null)
            {
                HighPressureLeak leak = Release;
                // Non-transient leaks have no profile to show, so the user gets an information
                // message instead.
                if (!leak.IsTransient)
                {
                    InsightApp.IssueInfo("The leak does not have transient properties.", "Leak Transient");
                }
                else
                {
                    leak.ViewTransientProfile(null);
                }
            }
        }

    }
}
