using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.CFD.UserInterface;
using Insight.Maths;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for CFDSimulationMonitor.xaml
    /// </summary>
    public partial class CFDSimulationMonitor : Window, INotifyPropertyChanged
    {
        private CFDSimulationWrapper selectedWrapper;
        private bool hasClosed = false;

        private bool octreeWasVisible = false; // Lets us know whether to revert visibility to the octree after closing this monitor.
        private bool octreeRequestVisible = false; // Lets us toggle the octree while the simulation is running.

        // Contour values.
        private bool contourVisible = true;
        /// <summary>
        /// Height of the XY contour plane. The constructor replaces it for inflow simulations.
        /// </summary>
        private double contourPlaneOffset = 2;
        /// <summary>
        /// Colour range for the contour. It is reset whenever SelectedTransportKVP is set, and
        /// becomes 0 to 1 for multicomponent fractions.
        /// </summary>
        private float contourMin = 0;
        private float contourMax = 0;

        internal CFDContour Contour { get; set; }
        private KeyValuePair<Scalar, TransportEquation> selectedTransportKVP = default(KeyValuePair<Scalar, TransportEquation>);
        public KeyValuePair<Scalar, TransportEquation> SelectedTransportKVP
        {
            get { return this.selectedTransportKVP; }
            set
            {
                this.selectedTransportKVP = value;

                // Set contour values.
                NotifyPropertyChanged.Raise(this.PropertyChanged, this, "SelectedTransportKVP");
                // The range must be set before RefreshContour below, because UpdateContour passes
                // contourMin and contourMax to CFDContour.
                contourMin = selectedTransportKVP.Value != null ? selectedTransportKVP.Value.MinValue : 0;
                contourMax = selectedTransportKVP.Value != null ? selectedTransportKVP.Value.MaxValue : 0;

                // Multicomponent scalars should have their values set to 0 and 1 because they are fractions.
                if (Simulation.MultiComponentScalarAssignments != null)
                {
                    if (Simulation.MultiComponentScalarAssignments.ContainsValue(SelectedTransportKVP.Key))
                    {
                        contourMin = 0;
                        contourMax = 1;
                    }
                }

                // If finished then the simulation monitor should already display the latest contour. No point in refreshing it, would just double the VTK files.
                // Except if the solver crashed we want to be able to show the last contour.
                if (!Simulation.Status.HasFlag(SimulationStatus.Running) || !Simulation.Status.HasFlag(SimulationStatus.Complete) || !SelectedWrapper.IsAwake)
                {
                    RefreshContour();
                }
            }
        }

        public CFDSimulationWrapper SelectedWrapper
        {
            get { return selectedWrapper; }
            set
            {
                CFDSimulationWrapper old = selectedWrapper;
                selectedWrapper = value;
                HandleChangeToWrapper(old);
            }
        }

        /// <summary>
        /// Dereferences SelectedWrapper without a check, so a wrapper must be selected before this
        /// is read.
        /// </summary>
        internal CFDSimulation Simulation
        {
            get { return this.SelectedWrapper.Simulation; }
        }

        public bool ContourVisible
        {
            get { return contourVisible; }
            set
            {
                contourVisible = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "ContourVisible");
                RefreshContour();
            }
        }

        public double ContourPlaneOffset
        {
            get { return contourPlaneOffset; }
            set
            {
                contourPlaneOffset = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "ContourPlaneOffset");

                // While the simulation is running, a new offset is not drawn here. The next
                // iteration or time-step event rebuilds the contour with it.
                if (SelectedWrapper != null && !SelectedWrapper.Simulation.Status.HasFlag(SimulationStatus.Running))
                {
                    RefreshContour();
                }
            }
        }

        public CFDSimulationMonitor(CFDSimulationWrapper wrapper)
        {
            this.DataContext = this;

            // If results monitor then the initial plane offset for a plane results contour will be the offset.
            if (wrapper is InflowSimulation)
            {
                // Height of the first inflow's centre above ground. For example, centre Z 12 with
                // ground level 2 gives an offset of 10. Inflows must not be empty.
                this.contourPlaneOffset = ((wrapper as InflowSimulation).Inflows[0].FlowSurface.Center.Z) - CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value;
            }

            // The offset is set first because assigning the wrapper already builds the first
            // contour.
            this.SelectedWrapper = wrapper;
            this.Owner = Application.Current.MainWindow;
            this.InitializeComponent();
            // Both of these rely on the named fields being created by InitializeComponent.
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            this.Loaded += new RoutedEventHandler(CFDSimulationMonitor_Loaded);
        }

        /// <summary>
        /// Removes the created contour from the viewport and the contour itself.
        /// </summary>
        /// <param name="invalidate"></param>
        private void ClearContour(bool invalidate = true)
        {
            // Remove contour from viewport.
            if (Contour != null && Contour.Entities.Count > 0)
            {
                Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntitiesSync<InsightMesh>(Contour.Entities, false, false);
            }

            Contour = null;

            // Refresh viewport.
            if (invalidate)
            {
                Insight.ViewModels.AppViewModel.InvalidateViewport(false);
            }
        }

        /// <summary>
        /// Clears the existing Isosurface (to remove it from the viewport) while generating the updated isosurface.
        /// </summary>
        private void RefreshContour()
        {
            ClearContour();
            UpdateContour();
        }

        /// <summary>
        /// Generates the new contour for the given settings if there are any octree pieces available.
        /// </summary>
        private void UpdateContour()
        {
            // Runs on the UI thread because it changes the viewport. Simulation event handlers
            // also call it.
            InsightApp.InUIThread(() =>
            {
                if (SelectedWrapper != null && SelectedWrapper.IsAwake && ContourVisible)
                {
                    if (hasClosed)
                    {
                        // Only get called when the window has closed, but there are still threads finishing up.
                        ClearContour();
                    }
                    else if (!Simulation.InAdaptionProcess)
                    {
                        // Only the old contour is removed here. The single InvalidateViewport at
                        // the end redraws once, after the new one is added.
                        ClearContour(false);

                        // Create the contour for this wrapper if that won't result in an stack overflow.
                        // Contours of multicomponent scalar have the values 0 and 1.
                        try
                        {

                            // A default pair, which has a null Value, leaves Contour null and
                            // nothing is drawn.
                            if (SelectedTransportKVP.Value != null)
                            {
                                Contour = new CFDContour(SelectedWrapper, SimplePlane.XY, ContourPlaneOffset, SelectedTransportKVP.Key, 20, contourMin, contourMax);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed build just shows no contour. The next iteration or
                            // time-step event tries again.
                            Contour = null;
                        }

                        // Add the contour to the viewport if the monitor is not already closing.
                        if (Contour != null && !hasClosed)
                        {
                            AppViewModel.Viewport.AddRemoveEntitiesSync(Contour.Entities, true, false);
                        }
                    }
                    else
                    {
                        // Simulation can't be updated until grid adaption is complete so we'll wait for that.
                        Simulation.AdaptionComplete += Simulation_AdaptionComplete_UpdateContour;
                    }
                }

                AppViewModel.InvalidateViewport(false);
            });
        }

        private void Simulation_AdaptionComplete_UpdateContour(object sender, EventArgs e)
        {
            CFDSimulation sim = sender as CFDSimulation;

            // Completion from a simulation that is no longer selected, or that arrives after
            // closing, is ignored. The handler still unsubscribes below.
            if (!hasClosed && SelectedWrapper != null && SelectedWrapper.Simulation == sim)
            {
                UpdateContour();
            }

            sim.AdaptionComplete -= Simulation_AdaptionComplete_UpdateContour;
        }

        private void HandleChangeToWrapper(CFDSimulationWrapper old)
        {
            // If monitor windows was stolen from a window that had a visible Octree and it didn't have one then we toggle it off again.
            if (!octreeWasVisible && old != null && old.OctreeVisible)
            {
                old.OctreeVisible = false;
            }

            // Keep octree visible if that window had it toggled and the window had it visible before then we show it.
            octreeWasVisible = SelectedWrapper != null ? SelectedWrapper.OctreeVisible : false;
            if (SelectedWrapper != null && !SelectedWrapper.OctreeVisible && octreeRequestVisible)
            {
                SelectedWrapper.OctreeVisible = true;
            }

            // Dispose of the old contour and generate a new one.
            if (ContourVisible)
            {
                ClearContour(false);
                UpdateContour();
            }

            // Points to the new simulation so keep the same SimulationMonitor open rather than opening anew.
            if (SelectedWrapper != null && old != null)
            {
                // Keeps the same scalar selected on the new simulation. If that simulation lacks
                // it, FirstOrDefault returns a default pair with a null Value. Setting the
                // property also refreshes the contour.
                SelectedTransportKVP = SelectedWrapper.Simulation.TransportEquations.FirstOrDefault(kvp => kvp.Key == SelectedTransportKVP.Key);
            }

            // Handlers go onto the new simulation and off the old one, so the monitor only follows
            // the selected wrapper.
            HookUpEvents(SelectedWrapper);
            UnhookEvents(old);

            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "SelectedWrapper");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "Simulation");
        }

        private void Simulation_SimulationComplete(object sender, EventArgs e)
        {
            // Wait until it is finished before displaying the updated contour.
            // This is necessary because otherwise two contours can end up displaying the same VTK file with the same name.
            UpdateContour();
        }

        private void Simulation_OuterIterationComplete(object sender, EventArgs e)
        {
            // Only update this way for steady states.
            if (SelectedWrapper.Simulation.IsSteady)
            {
                UpdateContour();
            }
        }

        private void Simulation_TimeStepComplete(object sender, EventArgs e)
        {
            // Only update this way for transient states.
            if (SelectedWrapper.Simulation.IsTransient)
            {
                UpdateContour();
            }
        }

        private void HookUpEvents(CFDSimulationWrapper wrapper)
        {
            if (wrapper != null)
            {
                wrapper.Simulation.OuterIterationComplete += Simulation_OuterIterationComplete;
                wrapper.Simulation.TimeStepComplete += Simulation_TimeStepComplete;
                wrapper.Simulation.SimulationComplete += Simulation_SimulationComplete;
            }
        }

        private void UnhookEvents(CFDSimulationWrapper wrapper)
        {
            if (wrapper != null)
            {
                wrapper.Simulation.OuterIterationComplete -= Simulation_OuterIterationComplete;
                wrapper.Simulation.TimeStepComplete -= Simulation_TimeStepComplete;
                wrapper.Simulation.SimulationComplete -= Simulation_SimulationComplete;
            }
        }

        private void CFDSimulationMonitor_Loaded(object sender, RoutedEventArgs e)
        {
            MoveTopLeftEdgeOfWindowToMousePosition();
        }

        private void MoveTopLeftEdgeOfWindowToMousePosition()
        {
            // Converts the screen pixels from Windows Forms into WPF device-independent units. At
            // 150% scaling, pixel (300,150) becomes (200,100). The window needs a
            // PresentationSource, which is why this runs from Loaded.
            var m1 = System.Windows.PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            System.Windows.Point physicalMouse = m1.Transform(GetMousePosition());

            Left = physicalMouse.X;
            Top = physicalMouse.Y;
        }

        public System.Windows.Point GetMousePosition()
        {
            System.Drawing.Point position = System.Windows.Forms.Control.MousePosition;
            return new System.Windows.Point(position.X, position.Y);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void meshToggle_Click(object sender, RoutedEventArgs e)
        {
            // Only records the request. It takes effect the next time a wrapper is selected.
            this.octreeRequestVisible = meshToggle.IsChecked == true;
        }

        private void simulationMonitor_Closing(object sender, CancelEventArgs e)
        {
            // Set first so that UpdateContour calls still queued clear the contour instead of
            // adding one.
            this.hasClosed = true;

            // Remove the contour.
            ClearContour();

            // Unhook event handlers.
            UnhookEvents(SelectedWrapper);

            // If octree was hidden before but shown for this window then we revert that visibility to the way it was before.
            if (!octreeWasVisible && SelectedWrapper != null && SelectedWrapper.OctreeVisible)
            {
                SelectedWrapper.OctreeVisible = false;
            }

            // Set the Insight window to focus rather than the CFD window, which makes it disappear when Insight is switched out.
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }
    }
}
