/*
 * Reacts to project-level events (canvas change, project change, reset, load, geometry load, mode
 * change) by resetting the add-item controls, choosing tabs, expanding tree nodes and rebinding
 * the legend. The Add button handler reads the selected item type and hands off to one Add*
 * method. Each Add* method checks the matching user control's input, stops at the first failed
 * check with a message, then builds simulations or a fluid and registers them with
 * Project.Current. The handler turns the returned success flag and feedback string into the
 * feedback text, the preview-layer cleanup and a confirmation or failure animation.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Insight;
using Insight.ViewModels;
using Insight.Common;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common.Units;
using Insight.CreateGeometry;
using Insight.Risk;
using InFlux.ViewModels;
using AppViewModel = InFlux.ViewModels.AppViewModel;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for InfluxUI.xaml
    /// </summary>
    public partial class InfluxUI : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Limits the display to the newly active canvas only when all three hold: there is an
        /// active canvas, the geometry control exists and the create-geometry control is active.
        /// Otherwise a canvas change leaves the viewport alone.
        /// </summary>
        private void Current_ActiveCanvasChanged(object sender, EventArgs e)
        {
            if (Project.Current.GeometryProject.ActiveCanvas != null && addGeometryUserControl != null && CreateGeometryUserControlIsActive())
            {
                Insight.CreateGeometry.Canvas.ShowOnly(Project.Current.GeometryProject.ActiveCanvas);
            }
        }

        /// <summary>
        /// Any switch of the current project clears the add-item user controls so they no longer
        /// hold input tied to the old project.
        /// </summary>
        private void Current_CurrentProjectChanged(object sender, EventArgs e)
        {
            ResetUserControls();
        }

        /// <summary>
        /// A reset clears the controls, returns to the project items tab, rebinds any legend shown
        /// in the property grid and clears the viewport labels, so no labels from before the reset
        /// stay on screen.
        /// </summary>
        void Project_OnProjectReset(object sender, EventArgs e)
        {
            ResetUserControls();
            tabItemProjectItems.IsSelected = true;
            UpdateLegendInPropertyGrid();
            EyeshotViewport.Labels.Clear();
        }

        /// <summary>
        /// After a load, the risk nodes are expanded only when the loaded project has at least one
        /// risk analysis. The zoom fit comes last so the view frames what was loaded.
        /// </summary>
        void Project_OnProjectLoaded(object sender, EventArgs e)
        {
            UpdateLegendInPropertyGrid();
            ResetUserControls();
            if (Project.Current.RiskAnalyses.Count > 0)
            {
                treeViewItemAllRisk.IsExpanded = true;
                treeViewItemRiskAnalyses.IsExpanded = true;
            }
            ZoomFit();
        }

        /// <summary>
        /// After the two fits, the viewport is invalidated so it redraws with the new view.
        /// </summary>
        private void ZoomFit()
        {
            CFDAppSetup.Singleton.Viewport.ZoomFit();
            CFDAppSetup.Singleton.Viewport.ZoomFit();
            // The double zoom fit is required here due to necessary layout updates during the first zoom fit.
            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// The work runs through InsightApp.InUIThread because project events may arrive from
        /// elsewhere. The grid is touched only if it currently shows a CFDLegend. It is cleared
        /// first, so with no current project it stays empty; otherwise it is pointed at the current
        /// project's Legend.
        /// </summary>
        void UpdateLegendInPropertyGrid()
        {
            InsightApp.InUIThread(() =>
            {
                if (propertyGrid.SelectedObject is CFDLegend)
                {
                    propertyGrid.SelectedObject = null;
                    if (Project.Current != null)
                    {
                        propertyGrid.SelectedObject = Project.Current.Legend;
                    }
                }
            });
        }

        /// <summary>
        /// A geometry load brings the project items tab to the front and opens the geometry node so
        /// the loaded geometry is visible in the tree.
        /// </summary>
        void Project_GeometryLoaded(object sender, EventArgs e)
        {
            tabItemProjectItems.IsSelected = true;
            treeViewItemGeometry.IsExpanded = true;
        }

        /// <summary>
        /// The sender is the object that was asserted, and it is handed on as-is to the rendering
        /// view model.
        /// </summary>
        private void CurrentApp_ObjectAsserted(object sender, EventArgs e)
        {
            RenderingViewModel.ReassertItemInPropertyGrid(sender);
        }

        /// <summary>
        /// Only a switch into Viewing mode changes the tab; other modes leave the current tab
        /// selected.
        /// </summary>
        private void CurrentApp_ModeChanged(object sender, Insight.ViewModels.ModeChangeEventArgs e)
        {
            if (CFDAppSetup.Singleton.AppMode == AppMode.Viewing)
            {
                tabItemProjectItems.IsSelected = true;
            }
        }

        /// <summary>
        /// Pick tools are reset before any item is built so no pick in progress carries over.
        /// success starts true, so the Geometry case, which does nothing, still counts as success:
        /// the preview is cleared and the confirmation animation plays with empty feedback text.
        /// </summary>
        private void buttonAddItemAdd_Click(object sender, RoutedEventArgs e)
        {
            EyeshotViewport.ResetAllPickTools();
            AddItemViewModel vm = tabItemAddItem.DataContext as AddItemViewModel;
            string feedbackString = "";
            bool success = true;
            // IsChecked is a nullable bool; comparing with true makes an unset (null) box count as
            // no preview.
            bool PreviewVisibility = this.checkBoxAddItemPreview.IsChecked == true;
            switch (vm.SelectedItemType)
            {
                case AddItemViewModel.AddItemType.Geometry:
                    break;

                case AddItemViewModel.AddItemType.Inflow:
                    success = AddInflow(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.HVAC:
                    success = AddHVAC(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.Gas:
                    success = AddGas(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.Ventilation:
                    success = AddVentilation(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.Dispersion:
                    // If the user declines the transient warning, the handler returns at once. No
                    // feedback text is written, no animation plays and the preview layer is kept.
                    if (!CheckDispersion())
                    {
                        success = false;
                        return;
                    }
                    success = AddDispersion(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.Fire:
                    success = AddFire(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.Contour:
                    success = AddContour(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.Vector:
                    success = AddVectors(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.Streamlines:
                    success = AddStreamlines(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.Isosurface:
                    success = AddIsosurface(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.MonitorPoint:
                    success = AddMonitorPoint(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.MonitorLine:
                    success = AddMonitorLine(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.MonitorSurface:
                    success = AddMonitorSurface(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.MonitorRegion:
                    success = AddMonitorRegion(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.MonitorGroup:
                    // Monitor groups and leak groups are built without the preview flag.
                    success = AddMonitorGroup(out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.LeakGroup:
                    success = AddLeakGroup(out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.PorousRegion:
                    success = AddPorousRegion(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.HotSurface:
                    success = AddHotSurface(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.RiskAnalysis:
                    success = AddRisk(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.RiskContour:
                    success = AddRiskContour(PreviewVisibility, out feedbackString);
                    break;

                case AddItemViewModel.AddItemType.RiskIsosurface:
                    success = AddRiskIsosurface(PreviewVisibility, out feedbackString);
                    break;
            }
            // The feedback text is always overwritten, even with an empty string, so an old
            // message never lingers.
            textBlockAddItemFeedback.Text = feedbackString;
            if (success)
            {
                // On success the whole preview layer is emptied and the preview box is unchecked,
                // so preview geometry does not stay next to the real item.
                EyeshotViewport.Layers.Empty(EyeshotViewport.Layers.IndexOf(EyeshotViewport.PreviewLayer));
                this.checkBoxAddItemPreview.IsChecked = false;
                imageAddItemFeeback.Visibility = Visibility.Visible;
                (this.LayoutRoot.Resources["itemAddedConfirmationStoryboard"] as Storyboard).Begin();
                // Listeners are told the display objects changed only after a successful add.
                Project.Current.NotifyDisplayObjectsChanged();
            }
            else if(feedbackString != "")
            {
                // This branch is reached only when a failure comes with a message. AddGas reports
                // a duplicate name through its own error dialog and returns empty feedback, so no
                // failure animation plays for that case.
                imageAddItemFeebackFail.Visibility = Visibility.Visible;

                (this.LayoutRoot.Resources["itemAddedFailedStoryboard"] as Storyboard).Begin();
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure returns false with its message.
        /// Once every check passes, the simulations are named, sorted when external, hidden, added
        /// to the project and the database, and optionally started.
        /// </summary>
        private bool AddVentilation(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            List<CFDSimulationWrapper> ventilationSimulations = addWindUserControl.VentilationSimulations;
            if (ventilationSimulations.Count == 0)
            {
                feedbackString = "Please select a wind speed and direction.";
                return false;
            }
            if (addWindUserControl.ManualDomain)
            {
                // With a manual domain, any simulation whose domain Size has Length below 1 is
                // rejected.
                if (ventilationSimulations.Any(s => s.Domain.Size.Length < 1))
                {
                    feedbackString = "Simulation has invalid domain size.";
                    return false;
                }
            }
            // The ground level must be confirmed for both external and internal simulations. The
            // external check below also compares against its value.
            if (!Project.Current.SiteConditions.GroundLevelConfirmed)
            {
                feedbackString = "Please confirm the ground level.";
                return false;
            }
            if (addWindUserControl.IsExternal)
            {
                // For external manual domains, every domain's minimum Z must be at or above ground
                // level.
                if (addWindUserControl.ManualDomain)
                {
                    if (ventilationSimulations.Any(s => s.Domain.MinPoint.Z < Project.Current.SiteConditions.GroundLevel.Value))
                    {
                        feedbackString = "Simulation has its minimum point below ground level.";
                        return false;
                    }
                }
                if (addWindUserControl.ManualDomain)
                {
                    // Downstream length, width and height must be positive, while the upstream
                    // length may be zero.
                    if (addWindUserControl.DomainLengthDownstream <= 0 || addWindUserControl.DomainLengthUpstream < 0 || addWindUserControl.DomainWidth <= 0 ||
                    addWindUserControl.DomainHeight <= 0)
                    {
                        feedbackString = "The simulation does not have valid dimensions.";
                        return false;
                    }
                }
                // The reference height is checked for external simulations whether the domain is
                // manual or automatic.
                if (addWindUserControl.ReferenceHeight.Value <= 0)
                {
                    feedbackString = "The reference height must be greater than zero.";
                    return false;
                }
            }
            else
            {
                // For internal ventilation only the first simulation's domain and inflows are
                // checked. The internal point must be chosen and must lie inside that domain.
                var sim = ventilationSimulations[0];
                if (addWindUserControl.InternalPoint == null)
                {
                    feedbackString = "Please select a point internal to the building.";
                    return false;
                }
                if (!sim.Domain.Contains(addWindUserControl.InternalPoint))
                {
                    feedbackString = "The internal point is outside of the domain.";
                    return false;
                }
                var HVACs = sim.Inflows.Select(inf => inf as HVAC).ToList();
                var activeInlets = HVACs.Where(inf => inf.Type == HVACType.ActiveInlet).ToList();
                var activeOutlets = HVACs.Where(inf => inf.Type == HVACType.ActiveOutlet).ToList();
                double inlet = activeInlets.Sum(inf => inf.MassFlowRate.Value);
                double outlet = activeOutlets.Sum(inf => inf.MassFlowRate.Value);
                // massDif is the inlet/outlet mismatch as a percentage of inlet flow. The 1E-9
                // floor avoids dividing by zero when the inlets carry no flow. For example, inlet
                // 2.0 and outlet 1.97 give 0.03·100/2 = 1.5 and are rejected, while 1.99 gives 0.5
                // and passes.
                double massDif = Math.Abs(inlet - outlet) * 100 / Math.Max(inlet, 1E-9);
                // These count checks run after massDif is computed, but massDif is only compared
                // once they have passed.
                if(HVACs.Count == 0)
                {
                    feedbackString = "There must be HVAC included in internal ventilation simulations.";
                    return false;
                }
                if (activeInlets.Count == 0)
                {
                    feedbackString = "There must be HVAC inlets included in internal ventilation simulations.";
                    return false;
                }
                if (activeOutlets.Count == 0)
                {
                    feedbackString = "There must be HVAC outlets included in internal ventilation simulations.";
                    return false;
                }
                if(massDif > 1)
                {
                    feedbackString = "The inlet and outlet mass flow rates differ by a large amount.";
                    return false;
                }
            }
            // Automatic domain sizing needs selected geometry; a manual domain may have none.
            if (addWindUserControl.SelectedGeometry == null || addWindUserControl.SelectedGeometry.Count == 0)
            {
                if (!addWindUserControl.ManualDomain)
                {
                    feedbackString = "Automatic domain sizing cannot be performed when there is no geometry included in the simulation.";
                    return false;
                }
            }
            // The schedule choice is read here and acted on only after the simulations are fully
            // registered.
            bool schedule = this.addWindUserControl.checkBoxSchedule.IsChecked == true;
            // Default names are set from the prefix and suffix before sorting, so sorting does not
            // change the names.
            ventilationSimulations.ForEach(s => s.SetDefaultName(addWindUserControl.Prefix, addWindUserControl.Suffix));
            if (addWindUserControl.IsExternal)
            {
                // Sorting happens before AddRange, so the project collection receives external
                // simulations ordered by direction and then speed.
                ventilationSimulations = ventilationSimulations.OrderBy(s => (s as WindSimulation).CompassWindDirection).ThenBy(s => (s as WindSimulation).WindSpeed.Value).ToList(); //sorting in this way means the same wind speeds are grouped in UI
            }
            if (ventilationSimulations.Count > 0)
            {
                // New simulations start hidden in the viewport.
                ventilationSimulations.ForEach(s => s.Visible = false);
            }
            // The count is read before AddRange, so the node is expanded when the project held at
            // most 20 ventilation simulations before this addition.
            if (Project.Current.VentilationSimulations.Count <= 20)
            {
                treeViewItemWind.IsExpanded = true;
            }
            // The order is: add to the project, add to the database, set the observable variables,
            // then refresh the risk analysis simulation lists once the new items are in the
            // project.
            Project.Current.VentilationSimulations.AddRange(ventilationSimulations);
            CFDSimulationWrapper.AddToDb(ventilationSimulations);
            ventilationSimulations.ForEach(s => s.SetObservableVariables());
            RiskAnalysis.UpdateSimulationLists();
            // One simulation is named in the message; several get a generic message.
            if (ventilationSimulations.Count == 1)
            {
                feedbackString = ventilationSimulations[0].SimulationName + " successfully added to project items.";
            }
            else
            {
                feedbackString = "Wind profiles successfully added to project items.";
            }
            Project.Current.NotifyPropertyChanged("VentilationSimulations");
            if (schedule)
            {
                // Each new simulation is started with a null argument only when scheduling was
                // ticked, after the property change notification.
                ventilationSimulations.ForEach(s => s.Start(null));
            }
            return true;
        }

        /// <summary>
        /// The warning appears only when some selected inflow is transient and the steady option is
        /// chosen. Any answer other than Yes returns false.
        /// </summary>
        private bool CheckDispersion()
        {
            if(addDispersionUserControl.SelectedInflows.Any(inf => inf.IsTransient) && !addDispersionUserControl.TransientSelected)
            {
                if(InsightApp.IssueYesNoWarning("The selected inflows have transient properties, but the Steady option has been selected for the simulation.\n\nThe resulting simulation will select the boundary conditions at t = 0 and not record any transient data.\n\nContinue?", "Transient Settings") != MessageBoxResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every selected inflow is combined with every selected ventilation simulation. The new
        /// dispersion simulations are then named, hidden, registered and optionally started, in the
        /// same order as ventilation simulations.
        /// </summary>
        private bool AddDispersion(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            var ventilationSimulations = addDispersionUserControl.SelectedVentilationSimulations;
            var inflows = addDispersionUserControl.SelectedInflows;
            if (ventilationSimulations.Count == 0)
            {
                feedbackString = "Please select a ventilation simulation.";
                return false;
            }
            if (inflows.Count == 0)
            {
                feedbackString = "Please select an inflow.";
                return false;
            }
            if (inflows.Any(inf => inf.BelowGroundLevel))
            {
                feedbackString = "Some inflows are below ground level (z = " + Project.Current.SiteConditions.GroundLevel.ToNeatString() + ")";
                return false;
            }
            if (addDispersionUserControl.Expand && addDispersionUserControl.ExpansionConcentration.Value <= 0)
            {
                feedbackString = "The expansion concentration must be greater than zero.";
                return false;
            }
            bool schedule = this.addDispersionUserControl.checkBoxSchedule.IsChecked == true;
            // settings stays null for steady runs, and that null is passed to every
            // InflowSimulation constructor.
            CFDSettings settings = null;
            if (addDispersionUserControl.TransientSelected)
            {
                if (addDispersionUserControl.TimeDuration.Value <= 0)
                {
                    feedbackString = "The time duration must be greater than 0.";
                    return false;
                }
                settings = new CFDSettings()
                {
                    TemporalDiscretization = TemporalDiscretization.SecondOrderImplicit,
                    MaxTime = (float)addDispersionUserControl.TimeDuration.Value,
                    SaveTimeIncrement = addDispersionUserControl.SaveTimeIncrement,
                    SaveStepIncrement = addDispersionUserControl.SaveStepIncrement
                };
                // 0.033333335f is one thirtieth, so the step is MaxTime/30 clamped to 1..60. For
                // example, 600 s gives 20, 10 s gives 1 and 3600 s gives 60.
                settings.MaxTimeStep = Math.Min(Math.Max(0.033333335f * settings.MaxTime, 1), 60); //time step must be initialized to at least 1, and no more than 60 for dispersion
            }
            // The capacity only covers the ventilation count. The list ends up holding inflows ×
            // ventilation simulations, for example 2 inflows and 3 ventilation simulations give 6,
            // grouped by inflow.
            List<InflowSimulation> dispersionSimulations = new List<InflowSimulation>(ventilationSimulations.Count);
            // The loop variable windSimulation steps through the selected inflows, not wind
            // simulations.
            foreach (var windSimulation in inflows)
            {
                foreach (CFDSimulationWrapper ventilationSimulation in ventilationSimulations)
                {
                    dispersionSimulations.Add(new InflowSimulation(ventilationSimulation, windSimulation, settings));
                }
            }
            if (addDispersionUserControl.Expand)
            {
                foreach (var disSim in dispersionSimulations)
                {
                    // Each simulation gets its own VolumeFraction built from the control's value,
                    // together with the selected expansion fluid.
                    disSim.ExpansionConcentration = new VolumeFraction(addDispersionUserControl.ExpansionConcentration);
                    disSim.ExpansionFluid = addDispersionUserControl.SelectedFluid;
                }
            }
            dispersionSimulations.ForEach(s => s.SetDefaultName(addDispersionUserControl.Prefix, addDispersionUserControl.Suffix));
            dispersionSimulations.ForEach(s => s.Visible = false);
            // As with ventilation, the node is expanded only if the project held at most 50
            // dispersion simulations before this addition.
            if (Project.Current.InflowSimulations.Count <= 50)
            {
                treeViewItemDispersion.IsExpanded = true;
            }
            Project.Current.InflowSimulations.AddRange(dispersionSimulations);
            CFDSimulationWrapper.AddToDb(dispersionSimulations.ToList<CFDSimulationWrapper>());
            dispersionSimulations.ForEach(s => s.SetObservableVariables());
            RiskAnalysis.UpdateSimulationLists();
            // A single simulation is reported by name; otherwise by count, for example "6
            // dispersion simulations successfully added to project items."
            feedbackString = (dispersionSimulations.Count == 1 ? dispersionSimulations[0].SimulationName : dispersionSimulations.Count.ToString() + " dispersion simulations") + " successfully added to project items.";
            Project.Current.NotifyPropertyChanged("InflowSimulations");
            if (schedule)
            {
                dispersionSimulations.ForEach(s => s.Start(null));
            }
            return true;
        }

        /// <summary>
        /// Follows the same steps as AddDispersion: cross each inflow with each ventilation
        /// simulation, set the optional expansion, name, hide, register, schedule. It adds two
        /// fluid checks that apply to fire only.
        /// </summary>
        private bool AddFire(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            var ventilationSimulations = addFireUserControl.SelectedVentilationSimulations;
            var inflows = addFireUserControl.SelectedInflows;
            if (ventilationSimulations.Count == 0)
            {
                feedbackString = "Please select a ventilation simulation.";
                return false;
            }
            if (inflows.Count == 0)
            {
                feedbackString = "Please select an inflow.";
                return false;
            }
            // Rejection happens only when none of the selected inflows has a hydrocarbon fluid. A
            // selection with at least one hydrocarbon inflow passes.
            if (!inflows.Any(inf => inf.Fluid.IsHydrocarbon))
            {
                feedbackString = "Only fluids containing hydrocarbons can be used for fire simulations";
                return false;
            }
            // A group fails only if its inflows hold more than one distinct hydrocarbon fluid. Two
            // inflows sharing the same hydrocarbon fluid count once and pass.
            if (inflows.Any(inf => inf is InflowGroup && (inf as InflowGroup).Inflows.Select(ig => ig.Fluid).Distinct().Count(f => f.IsHydrocarbon) > 1))
            {
                feedbackString = "Inflow groups cannot be used when the group has multiple combustible fluids";
                return false;
            }
            if (inflows.Any(inf => inf.BelowGroundLevel))
            {
                feedbackString = "Some inflows are below ground level (z = " + CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.ToNeatString() + ")";
                return false;
            }
            if (addFireUserControl.Expand && addFireUserControl.ExpansionConcentration.Value <= 0)
            {
                feedbackString = "The expansion concentration must be greater than zero.";
                return false;
            }
            bool schedule = this.addFireUserControl.checkBoxSchedule.IsChecked == true;
            CFDSettings settings = null;
            if (addFireUserControl.TransientSelected)
            {
                if (addFireUserControl.TimeDuration.Value <= 0)
                {
                    feedbackString = "The time duration must be greater than 0.";
                    return false;
                }
                settings = new CFDSettings()
                {
                    TemporalDiscretization = TemporalDiscretization.SecondOrderImplicit,
                    MaxTime = (float)addFireUserControl.TimeDuration.Value,
                    SaveTimeIncrement = addFireUserControl.SaveTimeIncrement,
                    SaveStepIncrement = addFireUserControl.SaveStepIncrement
                };
                // Same clamp as for dispersion: MaxTime/30 bounded to 1..60, so a 120 s fire gets
                // a 4 s step.
                settings.MaxTimeStep = Math.Min(Math.Max(0.033333335f * settings.MaxTime, 1), 60); //time step must be initialized to at least 1, and no more than 60
            }
            List<FireSimulation> fireSimulations = new List<FireSimulation>(ventilationSimulations.Count);
            foreach (var windSimulation in inflows)
            {
                foreach (CFDSimulationWrapper ventilationSimulation in ventilationSimulations)
                {
                    // Creates one fire simulation per inflow and ventilation pair, with the shared
                    // settings, which are null for steady runs.
                    fireSimulations.Add(new FireSimulation(ventilationSimulation, windSimulation, settings));
                }
            }
            if (addFireUserControl.Expand)
            {
                foreach (var disSim in fireSimulations)
                {
                    disSim.ExpansionConcentration = new VolumeFraction(addFireUserControl.ExpansionConcentration);
                    disSim.ExpansionFluid = addFireUserControl.SelectedFluid;
                }
            }
            fireSimulations.ForEach(s => s.SetDefaultName(addFireUserControl.Prefix, addFireUserControl.Suffix));
            fireSimulations.ForEach(s => s.Visible = false);
            // The count is taken before AddRange, with the same limit of 50 as dispersion.
            if (Project.Current.FireSimulations.Count <= 50)
            {
                treeViewItemFire.IsExpanded = true;
            }
            Project.Current.FireSimulations.AddRange(fireSimulations);
            CFDSimulationWrapper.AddToDb(fireSimulations.ToList<CFDSimulationWrapper>());
            fireSimulations.ForEach(s => s.SetObservableVariables());
            RiskAnalysis.UpdateSimulationLists();
            // A single simulation is reported by name; otherwise by count of fire simulations.
            feedbackString = (fireSimulations.Count == 1 ? fireSimulations[0].SimulationName : fireSimulations.Count.ToString() + " fire simulations") + " successfully added to project items.";
            Project.Current.NotifyPropertyChanged("FireSimulations");
            if (schedule)
            {
                fireSimulations.ForEach(s => s.Start(null));
            }
            return true;
        }

        /// <summary>
        /// The fluid object is taken straight from the gas control: the single-component fluid or
        /// the mixture, depending on the pure-gas choice. It is added to the project's fluid
        /// database once checked.
        /// </summary>
        private bool AddGas(bool visibility, out string feedbackString)
        {
            feedbackString = "";
            Fluid fluid = addGasUserControl.PureGasSelected ? addGasUserControl.SingleComponentFluid : addGasUserControl.FluidMixture;
            // The name must not match any standard fluid or any fluid already in the project. On a
            // match the error is shown in a dialog and false is returned with empty feedback, so
            // the click handler shows no failure animation.
            if (FluidDatabase.StandardFluids.Fluids.Any(f => f.Name == fluid.Name) || Project.Current.FluidDatabase.Fluids.Any(f => f.Name == fluid.Name))
            {
                InsightApp.IssueError("A gas with that name has already been defined in the project.\n\nPlease change the name of the gas before adding to the project.", "Duplicate Gas");
                return false;
            }
            if (fluid is FluidMixture)
            {
                // Only mixtures are checked. Concentration values must sum to at least 0.99; for
                // example 0.6 and 0.38 give 0.98 and fail. A sum above 1 is not rejected here.
                if (addGasUserControl.Components.Sum(c => c.Concentration.Value) < .99)
                {
                    feedbackString = "The component concentrations must add up to 100%";
                    return false;
                }
            }
            // The formula is cleared and the properties calculated before the fluid enters the
            // database, so it is stored with computed properties.
            fluid.Formula = "";
            fluid.CalcProperties();
            Project.Current.FluidDatabase.Fluids.Add(fluid);
            Project.Current.NotifyPropertyChanged("FluidDatabase");
            feedbackString = fluid.Name + " successfully added to the project.";
            // The control gets a new data context only after a successful add; a failed add keeps
            // the user's input.
            addGasUserControl.CreateNewDataContext();
            return true;
        }
    }
}
