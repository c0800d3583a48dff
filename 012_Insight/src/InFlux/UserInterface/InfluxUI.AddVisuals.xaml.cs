/*
 * Validates the item being built in one of the "add" user controls and, if it passes, adds it to
 * the current project. Each method returns true or false and fills feedbackString. Each method
 * follows the same path. It reads the pending object from its control and rejects bad input,
 * either through feedbackString or an InsightApp.IssueError dialog. It then adds the object to the
 * project or container and hides its preview label. It puts the entities on the item's viewport
 * layer or regenerates them, and may link the object to the shared legend. Finally it gives the
 * control a new data context. All validation runs before anything is added, so a rejected item
 * leaves Project.Current untouched.
 */
using System;
 using System.Collections.Generic;
 using System.ComponentModel;
 using System.Drawing;
 using System.Linq;
 using System.Runtime.Serialization.Json;
 using System.Windows;
 using System.Windows.Controls;
 using System.Windows.Media;
 using System.Windows.Threading;
 using System.Xml.Serialization;
 using Insight;
 using Insight.Common;
 using Insight.Common.Units;
 using Insight.CFD;
 using Insight.CFD.PostProcessing;
 using Insight.Maths;
 using Insight.PostProcessing;
 using Insight.Risk;
 using Insight.Risk.PostProcessing;
 using Insight.UserInterface;
 using devDept.Eyeshot;
 using devDept.Eyeshot.Entities;
 using devDept.Eyeshot.Labels;
 using InFlux.ViewModels;
 using Application = System.Windows.Application;
 using Clipboard = System.Windows.Clipboard;
 using DataFormats = System.Windows.DataFormats;
 using DataObject = System.Windows.DataObject;
 using Label = System.Windows.Controls.Label;
 using TabControl = System.Windows.Controls.TabControl;
 using UserControl = System.Windows.Controls.UserControl;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for InfluxUI.xaml
    /// </summary>
    public partial class InfluxUI : UserControl, INotifyPropertyChanged
    {
        #region generate visual methods
        /// <summary>
        /// Validates the inflow by its concrete type, then fills in derived properties from
        /// whichever sizing option the control has selected. It adds the inflow to
        /// Project.Current.Inflows and resets the active control for the next entry. On the first
        /// failed check it returns false with a message and adds nothing.
        /// </summary>
        private bool AddInflow(bool visibility, out string feedbackString)
        {
            feedbackString = "";

            // The same object the control has been editing is added to the project, which is why
            // the control is given a new data context once the add succeeds.
            Inflow inflow = addInflowUserControl.ActiveUC.Inflow;

            if (inflow is InflowGroup)
            {
                InflowGroup group = inflow as InflowGroup;

                // A null list and an empty list are both rejected.
                if (group.Inflows == null || group.Inflows.Count == 0)
                {
                    feedbackString = "Please select inflows to be grouped.";
                    return false;
                }

                // A group must have at least two members.
                if (group.Inflows.Count == 1)
                {
                    feedbackString = "Please select more than one inflow to group.";
                    return false;
                }
            }
            else if (inflow is HighPressureLeak)
            {
                HighPressureLeak hpl = inflow as HighPressureLeak;
                
                // The comparison is strict, so an upstream pressure exactly equal to
                // Fluid.NormalPressure is rejected.
                if (hpl.UpstreamPressure.Value <= Fluid.NormalPressure)
                {
                    feedbackString = "The upstream pressure must be greater than atmospheric pressure.";
                    return false;
                }

                if (hpl.HoleSurface.Diameter.Value <= 0)
                {
                    feedbackString = "The hole size must be greater than zero.";
                    return false;
                }

                // This reads the Power option from the high-pressure leak control's circleUC, not
                // from the inflow itself.
                if (!hpl.Fluid.IsHydrocarbon && addInflowUserControl.inflowUC_AddHighPressureLeak.circleUC.PowerOptionSelected)
                {
                    feedbackString = "The Power option cannot be selected for non-hydrocarbon fluids";
                    return false;
                }

                // A null Inventory skips this check, so a leak without an inventory value is
                // allowed; only a present value of zero or below is rejected.
                if (hpl.Inventory != null && hpl.Inventory.Value <= 0)
                {
                    feedbackString = "The inventory must be greater than zero.";
                    return false;
                }

                // Only negative values fail here; a zero shutdown time passes this check and is
                // judged again by the HasShutdown check further down.
                if (hpl.ShutdownTime.Value < 0)
                {
                    feedbackString = "The shutdown time must be greater than zero.";
                    return false;
                }

                // As with the shutdown time, only negative blowdown times are rejected; zero
                // passes.
                if (hpl.BlowdownTime.Value < 0)
                {
                    feedbackString = "The blowndown time must be greater than zero.";
                    return false;
                }

                // BlowdownValveSize is compared directly rather than through a Value member like
                // the other quantities.
                if (hpl.BlowdownValveSize <= 0)
                {
                    feedbackString = "The blowndown valve size must be greater than zero.";
                    return false;
                }
            }
            else if (inflow is EvaporatingPool)
            {
                EvaporatingPool evap = inflow as EvaporatingPool;
                
                // Each of the three rate checks applies only when its own option is selected. For
                // example, a zero mass flux is ignored while the flow-rate option is active.
                if (addInflowUserControl.inflowUC_Pool.FlowRateOptionSelected
                    && addInflowUserControl.inflowUC_Pool.FlowRate.Value <= 0)
                {
                    feedbackString = "The mass flow rate must be greater than zero";
                    return false;
                }

                if (addInflowUserControl.inflowUC_Pool.MassFluxOptionSelected
                    && addInflowUserControl.inflowUC_Pool.MassFlux.Value <= 0)
                {
                    feedbackString = "The mass flux must be greater than zero";
                    return false;
                }

                if (addInflowUserControl.inflowUC_Pool.RegressionRateOptionSelected
                    && addInflowUserControl.inflowUC_Pool.RegressionRate.Value <= 0)
                {
                    feedbackString = "The regression rate must be greater than zero";
                    return false;
                }

                // The pool must be able to exist as a liquid at its release temperature; the
                // message ties this to component critical temperatures.
                if (!evap.Fluid.CanBeLiquified(evap.ReleaseTemperature))
                {
                    feedbackString =
                        "The fluid cannot be a liquid at the specified temperature, as the critical temperature of one " +
                        "or more components is less than the pool's temperature";
                    return false;
                }

                // Auto-sizing is rejected for non-combustible fluids, even though the other sizing
                // options accept them.
                if (addInflowUserControl.inflowUC_Pool.AutoOptionSelected && !evap.Fluid.IsCombustible)
                {
                    feedbackString = "The auto-sizing option for pools is only valid for combustible liquids";
                    return false;
                }

                // For pools, the surface is checked here and again by the general surface check
                // below, so an invalid pool surface is reported with this message first.
                if (!evap.FlowSurface.IsValid())
                {
                    feedbackString = "The selected surface is not valid";
                    return false;
                }
            }
            else if (inflow is GenericEmission && !((GenericEmission) inflow).Fluid.IsHydrocarbon
                && addInflowUserControl.inflowUC_Generic.circleUC.PowerOptionSelected)
            {
                // A generic emission is rejected only when its fluid is not a hydrocarbon and the
                // Power option is selected. Every other generic emission falls through to the
                // common checks.
                feedbackString = "The Power option cannot be selected for non-hydrocarbon fluids";
                return false;
            }

            // This check applies to every inflow type, but only once the site's ground level has
            // been confirmed; the message includes that level.
            if (Project.Current.SiteConditions.GroundLevelConfirmed && inflow.BelowGroundLevel)
            {
                feedbackString = "The inflow is below ground level (z = " +
                    Project.Current.SiteConditions.GroundLevel.ToNeatString() + ")";
                return false;
            }

            // Because && binds tighter than ||, a group fails if any member surface is invalid or
            // if its own surface is invalid. Any other inflow fails only on its own surface.
            if (inflow is InflowGroup && (inflow as InflowGroup).Inflows.Any(
                inf => !inf.FlowSurface.IsValid()) || !inflow.FlowSurface.IsValid())
            {
                feedbackString = "The release surface is not valid.";
                return false;
            }

            // The shutdown rule applies only when the active control offers a shutdown option.
            if (addInflowUserControl.ActiveUC.HasShutdown)
            {
                if (inflow.ShutdownTime == null || inflow.ShutdownTime.Value <= 0)
                {
                    // A null or non-positive shutdown time is rejected except in one case: a
                    // HighPressureLeak with an inventory and a shutdown of exactly 0. For example,
                    // such a leak with a shutdown of 0 is accepted, the same leak without an
                    // inventory is rejected, and a shutdown of -1 is always rejected.
                    if (!(inflow is HighPressureLeak) || !(inflow as HighPressureLeak).HasInventory ||
                        inflow.ShutdownTime.Value != 0)
                    {
                        feedbackString = "The shutdown time must be greater than zero.";
                        return false;
                    }
                }                    
            }

            // Derived properties are computed only after every check has passed. The else-if chain
            // means the first selected option wins, in the order Auto, flow rate, mass flux,
            // regression rate; if none is selected, nothing is computed.
            if (inflow is EvaporatingPool)
            {
                if (addInflowUserControl.inflowUC_Pool.AutoOptionSelected)
                {
                    ((EvaporatingPool) inflow).CalcPropertiesAuto();
                }
                else if (addInflowUserControl.inflowUC_Pool.FlowRateOptionSelected)
                {
                    ((EvaporatingPool) inflow).CalcPropertiesFromFlowRate(
                        addInflowUserControl.inflowUC_Pool.FlowRate);
                }
                else if (addInflowUserControl.inflowUC_Pool.MassFluxOptionSelected)
                {
                    ((EvaporatingPool) inflow).CalcPropertiesFromMassFlux(
                        addInflowUserControl.inflowUC_Pool.MassFlux);
                }
                else if (addInflowUserControl.inflowUC_Pool.RegressionRateOptionSelected)
                {
                    ((EvaporatingPool) inflow).CalcPropertiesFromRegressionRate(
                        addInflowUserControl.inflowUC_Pool.RegressionRate);
                }
            }
            else if (inflow is GenericEmission)
            {
                // Generic emissions are sized from flow rate first, then from power; with neither
                // option selected, no calculation runs.
                if (addInflowUserControl.inflowUC_Generic.FlowRateOptionSelected)
                {
                    ((GenericEmission) inflow).CalcPropertiesFromFlowRate(
                        addInflowUserControl.inflowUC_Generic.FlowRate);
                }
                else if (addInflowUserControl.inflowUC_Generic.PowerOptionSelected)
                {
                    ((GenericEmission) inflow).CalcPropertiesFromPower(
                        addInflowUserControl.inflowUC_Generic.Power);
                }
            }
            else if (inflow is HighPressureLeak)
            {
                // Leak sizing reads the options and values from the leak control's circleUC, with
                // flow rate taking priority over power.
                if (addInflowUserControl.inflowUC_AddHighPressureLeak.circleUC.FlowRateOptionSelected)
                {
                    ((HighPressureLeak) inflow).CalcPropertiesFromFlowRate(
                        addInflowUserControl.inflowUC_AddHighPressureLeak.circleUC.FlowRate);
                }
                else if (addInflowUserControl.inflowUC_AddHighPressureLeak.circleUC.PowerOptionSelected)
                {
                    ((HighPressureLeak) inflow).CalcPropertiesFromPower(
                        addInflowUserControl.inflowUC_AddHighPressureLeak.circleUC.Power);
                }
            }

            // Hides the preview label so the committed inflow does not keep showing its preview
            // annotation.
            inflow.PreviewLabel.Visible = false;

            // The group chosen in the control is applied here, after validation, rather than while
            // the user is editing.
            inflow.Group = addInflowUserControl.Group;

            Project.Current.Inflows.Add(inflow);
            // Raises the change notification for "Inflows" so anything bound to the project's
            // inflow list refreshes.
            Project.Current.NotifyPropertyChanged("Inflows");
            // visibility only decides whether entities are moved to the inflow's layer and
            // recoloured before regeneration; Regen runs either way.
            if (visibility)
            {
                foreach (Entity entity in inflow.Entities)
                {
                    // The layer index is looked up in the viewport's layer collection using the
                    // inflow's Layer.
                    entity.LayerIndex = EyeshotViewport.Layers.IndexOf(inflow.Layer);
                    entity.Color = inflow.EntityColor;
                }
            }

            // Regenerates the inflow's geometry straight away; the CFD visuals below use
            // RegenInBackground instead.
            inflow.Regen(true);

            // This success message is assigned only after the inflow is already in the project.
            feedbackString = inflow.Name + " successfully added to the project.";

            // AutoUpdatePreview is switched off while the template and data context are replaced,
            // and the preview is then refreshed once explicitly. This stops the control from
            // previewing during the swap.
            addInflowUserControl.ActiveUC.AutoUpdatePreview = false;

            // The just-added inflow is passed as the template before the new data context is
            // created; the same order is used for HVAC below.
            addInflowUserControl.ActiveUC.SetTemplate(inflow);

            addInflowUserControl.ActiveUC.CreateNewDataContext();

            addInflowUserControl.ActiveUC.AutoUpdatePreview = true;

            InFluxUserInterface.UpdatePreview();


            // Tells the add-inflow control that its content has changed after the reset.
            addInflowUserControl.NotifyChanged();

            return true;
        }

        /// <summary>
        /// Validates the pending HVAC item, applies an optional user-set inlet temperature, and
        /// adds it to Project.Current.HVAC. The control is then reset with the added item as its
        /// template; unlike inflows, no preview toggling or explicit preview update happens.
        /// </summary>
        private bool AddHVAC(bool visibility, out string feedbackString)
        {
            feedbackString = "";

            HVAC hvac = addHVACUserControl.Inflow;

            // Only active HVAC types need a positive volume flow rate; other types skip this
            // check.
            if (hvac.IsActiveType && hvac.VolumeFlowRate.Value <= 0)
            {
                feedbackString = "The volume flow rate must be greater than zero.";
                return false;
            }

            if (!hvac.FlowSurface.IsValid())
            {
                feedbackString = "The release surface is not valid.";
                return false;
            }

            // The preview label is hidden before the temperature check, so it stays hidden if that
            // check fails and false is returned.
            hvac.PreviewLabel.Visible = false;

            // A custom temperature is applied only to an ActiveInlet whose temperature combo box
            // is at index 1; any other index leaves TemperatureType as it was.
            if (hvac.Type == HVACType.ActiveInlet && addHVACUserControl.cboxTemperature.SelectedIndex == 1)
            {
                // A null or negative temperature is rejected; zero is accepted.
                if (addHVACUserControl.Temperature == null || addHVACUserControl.Temperature.Value < 0)
                {
                    feedbackString = "The selected HVAC temperature is not valid.";
                    return false;
                }

                hvac.TemperatureType = TemperatureOptions.SetValue;
                // A new Temperature is built from the control's value and assigned to the HVAC
                // item.
                hvac.Temperature = new Temperature(addHVACUserControl.Temperature);
            }

            Project.Current.HVAC.Add(hvac);
            // Raises the change notification for "HVAC" so bindings to the HVAC list refresh.
            Project.Current.NotifyPropertyChanged("HVAC");
            if (visibility)
            {
                foreach (Entity entity in hvac.Entities)
                {
                    entity.LayerIndex = EyeshotViewport.Layers.IndexOf(hvac.Layer);
                    entity.Color = hvac.EntityColor;
                }
            }

            // Regenerates the HVAC geometry immediately, whether or not the layer and colour were
            // reassigned above.
            hvac.Regen(true);

            feedbackString = hvac.Name + " successfully added to the project.";

            addHVACUserControl.SetTemplate(hvac);

            addHVACUserControl.CreateNewDataContext();

            addHVACUserControl.NotifyChanged();

            return true;
        }

        /// <summary>
        /// Shared add path for plane-based CFD visuals, used by both AddContour and AddVectors.
        /// Failures are shown through IssueError dialogs and leave feedbackString empty. On success
        /// the visual is added to its container and regenerated if needed, and it may become the
        /// legend's linked visual.
        /// </summary>
        private bool AddPlaneVisual(bool visibility, CFDPlaneVisual entity, out string feedbackString)
        {
            feedbackString = "";

            // The null test short-circuits before Simulation is dereferenced. A wrapper whose
            // simulation status lacks the Initialized flag is treated like no simulation at all.
            if (entity.SimulationWrapper == null || 
                !entity.SimulationWrapper.Simulation.Status.HasFlag(SimulationStatus.Initialized))
            {
                InsightApp.IssueError("A simulation has not been selected for this contour. Please select one from the " +
                    "drop-down box. If no simulations have been defined, go to Project > Add Item and select a " +
                    "simulation", "Null Simulation Error", true);
                return false;
            }

            // WithinLimits must hold, meaning the plane lies inside the simulation domain;
            // otherwise the user is sent back to Preview.
            if (!entity.WithinLimits)
            {
                InsightApp.IssueError("The contour plane is outside the bounds of the simulation's domain. Please use" +
                    " the Preview feature to check the placement of the contour before adding the item.", 
                    "Contour Bounds Error", true);
                return false;
            }

            // The visual is added to its container before AutoRegen is turned on.
            entity.AddToContainer();

            entity.PreviewLabel.Visible = false;
            feedbackString = entity.Name + "' successfully added to project items.";

            entity.AutoRegen = true;

            // If the visual is shown and already up to date, only its non-null entities are moved
            // to its layer. In every other case, including visibility being false, it is
            // regenerated in the background.
            if (visibility && entity.IsUpToDate)
            {
                foreach (Entity ent in entity.Entities)
                {
                    if (ent != null)
                    {
                        ent.LayerIndex = EyeshotViewport.Layers.IndexOf(entity.Layer);
                    }
                }
            }
            else
            {
                entity.RegenInBackground(null);
            }

            // When AllCFDVisuals holds exactly one visual, that visual becomes the legend's
            // associated visual. Otherwise, with AutoUpdateLinkedVisual on, the legend is told
            // about this visual only when exactly one CFD visual is visible. For example, with
            // three visuals and one visible, the notify call runs; with two visible, it does not.
            if (Project.Current.AllCFDVisuals.Count == 1)
            {
                Project.Current.Legend.AssociatedVisual = entity;
            }
            else if (Project.Current.Legend.AutoUpdateLinkedVisual)
            {
                if (Project.Current.AllCFDVisuals.Count(v => v.Visible) == 1)
                {
                    Project.Current.Legend.NotifyOfVisualVisibilityChange(entity);
                }
            }

            return true;
        }

        /// <summary>
        /// Delegates all checks and the add to AddPlaneVisual, then resets the control and expands
        /// the contours tree node only on success.
        /// </summary>
        private bool AddContour(bool visibility, out string feedbackString)
        {
            feedbackString = "";

            var contour = addContourUserControl.Contour;

            // The out argument replaces the empty string set above with whatever AddPlaneVisual
            // produced, which is also empty on failure.
            if (AddPlaneVisual(visibility, contour, out feedbackString))
            {
                addContourUserControl.CreateNewDataContext();

                treeViewItemContours.IsExpanded = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same add path as AddPlaneVisual for a risk contour, but checks the risk
        /// analysis instead of a simulation. It also refuses data types that do not match the kind
        /// of simulations the analysis includes.
        /// </summary>
        private bool AddRiskContour(bool visibility, out string feedbackString)
        {
            feedbackString = "";

            var contour = addRiskContourUserControl.RiskContour;

            feedbackString = "";

            // Without an analysis there is no domain or data type to check, so this runs before
            // every other check.
            if (contour.Analysis == null)
            {
                InsightApp.IssueError("A data set has not been selected for this risk contour. Please select " +
                    "one from the drop-down box. If no risk data sets have been defined, go to Project > Add Item" +
                    " and select a Risk Data", "Null Data Error", true);
                return false;
            }

            if (!contour.WithinLimits)
            {
                InsightApp.IssueError("The risk contour plane is outside the bounds of the risk data's domain. Please use" +
                    " the Preview feature to check the placement of the contour before adding the item.",
                    "Contour Bounds Error", true);
                return false;
            }

            // The analysis counts as ventilation mode when IncludedSimulations is non-null and
            // every entry is a VentilationSimulation or WindSimulation. A null list gives false.
            // An empty list gives true, because All over no elements is true.
            var ventModeSelected = contour.Analysis.IncludedSimulations != null &&
                                   contour.Analysis.IncludedSimulations.All(w => w is VentilationSimulation ||
                                                                                 w is WindSimulation);

            // Probability needs ventilation mode, while Frequency and Risk need a mode that is not
            // ventilation-only. Any other data type passes through.
            if (contour.DataType == RiskDataType.Probability && !ventModeSelected)
            {
                InsightApp.IssueError("Probability data is not available for risk analyses that contain dispersion" +
                    " simulations.", "Contour Type Error", true);
                return false;
            }
            else if (contour.DataType == RiskDataType.Frequency && ventModeSelected)
            {
                InsightApp.IssueError("Frequency data is not available for risk analyses that only contain ventilation" +
                    " simulations.", "Contour Type Error", true);
                return false;
            }
            else if (contour.DataType == RiskDataType.Risk && ventModeSelected)
            {
                InsightApp.IssueError("Risk data is not available for risk analyses that only contain ventilation" +
                    " simulations.", "Contour Type Error", true);
                return false;
            }

            // With AutoLimit set, the colour map range is set from the contour before it is added.
            if (contour.Map.AutoLimit)
                contour.Map.SetVariableRange(contour);
            
            contour.AddToContainer();

            contour.PreviewLabel.Visible = false;
            feedbackString = contour.Name + "' successfully added to project items.";

            contour.AutoRegen = true;

            // As in AddPlaneVisual, only the layer is reassigned when the contour is visible and
            // up to date; otherwise it regenerates in the background.
            if (visibility && contour.IsUpToDate)
            {
                foreach (Entity entity in contour.Entities)
                {
                    if (entity != null)
                    {
                        entity.LayerIndex = EyeshotViewport.Layers.IndexOf(contour.Layer);
                    }
                }
            }
            else
            {
                contour.RegenInBackground(null);
            }

            // The legend-linking rule is the same as for plane visuals: link this contour when it
            // is the only CFD visual, or notify the legend when exactly one visual is visible.
            if (Project.Current.AllCFDVisuals.Count == 1)
            {
                Project.Current.Legend.AssociatedVisual = contour;
            }
            else if (Project.Current.Legend.AutoUpdateLinkedVisual)
            {
                if (Project.Current.AllCFDVisuals.Count(v => v.Visible) == 1)
                {
                    Project.Current.Legend.NotifyOfVisualVisibilityChange(contour);
                }
            }

            // The control is reset only after the contour has been added and linked.
            addRiskContourUserControl.CreateNewDataContext(true);

            // Both the parent risk node and the risk-contours node are expanded so the new item
            // can be seen.
            treeViewItemAllRisk.IsExpanded = true;
            treeViewItemRiskContours.IsExpanded = true;
            return true;
        }

        /// <summary>
        /// Adds a risk isosurface using the same analysis and data-type rules as AddRiskContour,
        /// but with no domain-limits check and no colour-map range step. An optional constant
        /// colour is applied from the control.
        /// </summary>
        private bool AddRiskIsosurface(bool visibility, out string feedbackString)
        {
            feedbackString = "";

            var iso = addRiskIsosurfaceUserControl.RiskIsosurface;

            feedbackString = "";

            if (iso.Analysis == null)
            {
                InsightApp.IssueError("A data set has not been selected for this risk isosurface. Please select " +
                    "one from the drop-down box. If no risk data sets have been defined, go to Project > Add Item" +
                    " and select a Risk Data", "Null Data Error", true);
                return false;
            }

            // Same ventilation-mode test as for risk contours; an empty simulation list counts as
            // ventilation mode.
            var ventModeSelected = iso.Analysis.IncludedSimulations != null &&
                                   iso.Analysis.IncludedSimulations.All(w => w is VentilationSimulation ||
                                                                             w is WindSimulation);

            if (iso.DataType == RiskDataType.Probability && !ventModeSelected)
            {
                InsightApp.IssueError("Probability data is not available for risk analyses that contain dispersion" +
                    " simulations.", "Isosurface Type Error", true);
                return false;
            }
            else if (iso.DataType == RiskDataType.Frequency && ventModeSelected)
            {
                InsightApp.IssueError("Frequency data is not available for risk analyses that only contain ventilation" +
                    " simulations.", "Isosurface Type Error", true);
                return false;
            }
            else if (iso.DataType == RiskDataType.Risk && ventModeSelected)
            {
                InsightApp.IssueError("Risk data is not available for risk analyses that only contain ventilation" +
                    " simulations.", "Isosurface Type Error", true);
                return false;
            }

            iso.AddToContainer();

            iso.PreviewLabel.Visible = false;
            feedbackString = iso.Name + "' successfully added to project items.";

            iso.AutoRegen = true;

            // When AutoColor is off, the picked colour is converted and the colouring switches to
            // a single constant colour. This happens after AddToContainer but before any
            // regeneration.
            if (!addRiskIsosurfaceUserControl.AutoColor)
            {
                iso.Color = addRiskIsosurfaceUserControl.Color.ColorConversion();
                iso.ColorMethod = ColorStyle.Constant;
            }

            // The isosurface skips null entities when reassigning layers, as the contour path
            // does.
            if (visibility && iso.IsUpToDate)
            {
                foreach (Entity entity in iso.Entities)
                {
                    if (entity != null)
                    {
                        entity.LayerIndex = EyeshotViewport.Layers.IndexOf(iso.Layer);
                    }
                }
            }
            else
            {
                iso.RegenInBackground(null);
            }

            // Same legend-linking rule as the other CFD visuals.
            if (Project.Current.AllCFDVisuals.Count == 1)
            {
                Project.Current.Legend.AssociatedVisual = iso;
            }
            else if (Project.Current.Legend.AutoUpdateLinkedVisual)
            {
                if (Project.Current.AllCFDVisuals.Count(v => v.Visible) == 1)
                {
                    Project.Current.Legend.NotifyOfVisualVisibilityChange(iso);
                }
            }

            addRiskIsosurfaceUserControl.CreateNewDataContext(true);

            treeViewItemAllRisk.IsExpanded = true;
            treeViewItemRiskIsosurfaces.IsExpanded = true;
            return true;
        }

        private bool AddVectors(bool visibility, out string feedbackString)
        {
            feedbackString = "";

            var vector = addVectorsUserControl.Vector;

            if (AddPlaneVisual(visibility, vector, out feedbackString))
            {
                addVectorsUserControl.CreateNewDataContext();

                treeViewItemVectors.IsExpanded = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a CFD isosurface. This checks only that a simulation wrapper is set; it does not
        /// look at the Initialized status or at domain limits. It does not update the legend.
        /// </summary>
        private bool AddIsosurface(bool visibility, out string feedbackString)
        {
            feedbackString = "";

            // The check reads the control's Isosurface directly, before the local variable is
            // taken.
            if (addIsosurfaceUserControl.Isosurface.SimulationWrapper == null)
            {
                InsightApp.IssueError("A simulation has not been selected for this contour. Please select one from the " +
                    "drop-down box. If no simulations have been defined, go to Project > Add Item and select a" +
                    " simulation", "Null Simulation Error", true);
                return false;
            }

            var iso = addIsosurfaceUserControl.Isosurface;

            iso.AddToContainer();

            iso.PreviewLabel.Visible = false;
            feedbackString = iso.Name + "' successfully added to project items.";

            iso.AutoRegen = true;

            // When AutoColor is off, a constant colour from the control replaces automatic
            // colouring before the isosurface is drawn or regenerated.
            if (!addIsosurfaceUserControl.AutoColor)
            {
                iso.Color = addIsosurfaceUserControl.Color.ColorConversion();
                iso.ColorMethod = ColorStyle.Constant;
            }

            // Unlike the other visuals, this loop does not skip null entities.
            if (visibility && iso.IsUpToDate)
            {
                foreach (var entity in iso.Entities)
                {
                    entity.LayerIndex = EyeshotViewport.Layers.IndexOf(iso.Layer);
                }
            }
            else
            {
                iso.RegenInBackground(null);
            }

            addIsosurfaceUserControl.CreateNewDataContext();

            treeViewItemIsosurfaces.IsExpanded = true;
            return true;
        }

        /// <summary>
        /// Adds streamlines with the same simulation check as AddIsosurface. In the up-to-date
        /// case, both the entities and any Curves are moved to the streamlines' layer. The legend
        /// is updated after the control is reset.
        /// </summary>
        private bool AddStreamlines(bool visibility, out string feedbackString)
        {
            feedbackString = "";

            if (addStreamlinesUserControl.Streamlines.SimulationWrapper == null)
            {
                InsightApp.IssueError("A simulation has not been selected for this contour. Please select one from the " +
                    "drop-down box. If no simulations have been defined, go to Project > Add Item and select a simulation",
                    "Null Simulation Error", true);
                return false;
            }

            var lines = addStreamlinesUserControl.Streamlines;

            lines.AddToContainer();
            lines.PreviewLabel.Visible = false;
            feedbackString = lines.Name + "' successfully added to project items.";

            lines.AutoRegen = true;

            if (visibility && lines.IsUpToDate)
            {
                foreach (var entity in lines.Entities)
                {
                    entity.LayerIndex = EyeshotViewport.Layers.IndexOf(lines.Layer);
                }

                // Curves is checked for null, so streamlines without curves only have their
                // entities moved.
                if (lines.Curves != null)
                {
                    foreach (var curves in lines.Curves)
                    {
                        curves.LayerIndex = EyeshotViewport.Layers.IndexOf(lines.Layer);
                    }
                }
            }
            else
            {
                lines.RegenInBackground(null);
            }

            addStreamlinesUserControl.CreateNewDataContext();

            treeViewItemStreamlines.IsExpanded = true;

            // Same legend-linking rule as the other CFD visuals, run here after the tree node is
            // expanded.
            if (Project.Current.AllCFDVisuals.Count == 1)
            {
                Project.Current.Legend.AssociatedVisual = lines;
            }
            else if (Project.Current.Legend.AutoUpdateLinkedVisual)
            {
                if (Project.Current.AllCFDVisuals.Count(v => v.Visible) == 1)
                {
                    Project.Current.Legend.NotifyOfVisualVisibilityChange(lines);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds monitor points in one of two modes. Single mode builds one point from the control's
        /// fields and adds it through AddToContainer. Multi mode builds many points and gives each
        /// a generated unique name. Their entities go into the viewport in one batch, and then the
        /// points are added to the project, stored and evaluated together.
        /// </summary>
        private bool AddMonitorPoint(bool visibility, out string feedbackString)
        {
            // This check runs before the mode is known, so an empty selection fails in both modes.
            // It also assigns feedbackString on this early path.
            if (addMonitorPointUserControl.SelectedMonitorPoints.Count < 1)
            {
                feedbackString = "A location could not be added to project items. Please check input values.";
                return false;
            }

            if (addMonitorPointUserControl.InSingleMode)
            {
                // The single point takes its position from SelectedPoint and its name, group and
                // purpose from the control.
                var monPoint = new MonitorPoint(addMonitorPointUserControl.SelectedPoint)
                {
                    Name = addMonitorPointUserControl.MonitorName, Group = addMonitorPointUserControl.Group,
                    Purpose = addMonitorPointUserControl.Purpose
                };
                // An invalid point position adds nothing and returns the input-error message.
                if (monPoint.Point.IsValid())
                {
                    if (monPoint.PreviewLabel != null)
                        monPoint.PreviewLabel.Visible = false;
                    // The point is added before its status is evaluated and before the control is
                    // reset with the point's name.
                    monPoint.AddToContainer();
                    Monitor.EvaluateAllStatus(monPoint);
                    addMonitorPointUserControl.CreateNewDataContext(monPoint.Name);

                    feedbackString = "Monitor Point '" + monPoint.Name + "' successfully added to project items.";

                    // Colour is set after the point is added, then the point is regenerated and
                    // made visible.
                    monPoint.Color = addMonitorPointUserControl.Color.ColorConversion();
                    monPoint.Regen(null);

                    monPoint.Visible = true;

                    monitorExpander.IsExpanded = true;
                    treeViewItemMonitorPoints.IsExpanded = true;

                    // Group listeners and active windows are told about the new point once it is
                    // fully set up.
                    MonitorGroup.NotifyGroupChanged();
                    Monitor.UpdateActiveWindows(monPoint, true);

                    return true;
                }
                else
                {
                    feedbackString = "Monitor Point '" + monPoint.Name +
                        "' could not be added to project items. Please check input values.";
                    return false;
                }
            }
            else
            {
                // The cap counts every selected point, including invalid ones, so 10,000
                // selections are rejected even if some would be filtered out. 9,999 are allowed
                // through.
                if (addMonitorPointUserControl.SelectedMonitorPoints.Count >= 10000)
                {
                    feedbackString = "The maximum number of monitor points is limited to 10,000";
                    return false;
                }

                // Invalid positions are dropped quietly; the add fails only if none are left.
                var points = addMonitorPointUserControl.SelectedMonitorPoints.Where(
                    mp => mp.Point.IsValid()).ToList();

                if (points.Count == 0)
                {
                    feedbackString = "A location could not be added to project items. Please check input values.";
                    return false;
                }

                // i counts the points created in this loop and ends equal to points.Count; it is
                // used in the success message.
                var added = new MonitorPoint[points.Count];
                var group = addMonitorPointUserControl.Group;
                var purpose = addMonitorPointUserControl.Purpose;
                var i = 0;
                foreach (var mp in points)
                {
                    // Only the position is copied into a new LengthPoint3D; each new point gets
                    // its name, group, purpose and colour below.
                    var monPoint = new MonitorPoint {Point = new LengthPoint3D(mp.Point)};

                    if (monPoint.PreviewLabel != null)
                        monPoint.PreviewLabel.Visible = false;
                    added[i] = monPoint;
                    i++;
                }

                var names = new string[added.Length];
                var init_name = addMonitorPointUserControl.MonitorName;
                // The first name is made unique against every existing monitor point name.
                string first_found_name =
                    Insight.Common.Utilities.MakeNameUnique(
                        init_name, Project.Current.MonitorPoints.Select(mp => mp.Name).ToList(), true);

                // candidate_names holds existing names that start with the base name, plus the
                // first new name. It is used to keep the second name from clashing with them.
                List<string> candidate_names =
                    Project.Current.MonitorPoints.Where(mp => mp.Name.StartsWith(init_name)).Select(mp => mp.Name).ToList();
                names[0] = first_found_name;
                candidate_names.Add(first_found_name);

                // Checks whether the first name already ends in digits, which decides how the
                // second name is formed.
                bool starts_with_number = Insight.Common.Utilities.StringHasNumbersAtEnd(first_found_name);

                // Each name after the first comes from the previous one. For example, with four
                // points and a first name without trailing digits, names[1] comes from
                // MakeNameUnique over the candidates, and names[2] and names[3] come from
                // AutoIncrementNumberedString. If the first name ends in digits, all three are
                // incremented.
                for (int j = 1; j < added.Length; j++)
                {
                    if (j == 1 && !starts_with_number)
                    {
                        names[j] = Insight.Common.Utilities.MakeNameUnique(names[j - 1], candidate_names, true);
                    }
                    else
                    {
                        names[j] = Insight.Common.Utilities.AutoIncrementNumberedString(names[j - 1]);
                    }
                }

                // Every point receives its final name before InstantiateLabels is called on it.
                for (int j = 0; j < added.Length; j++)
                {
                    added[j].SetName(names[j]);
                    added[j].InstantiateLabels();
                }

                List<Entity> entities = new List<Entity>();

                var list = added.ToList();
                foreach (var mp in list)
                {
                    // The lower-case color and visible members are set here, whereas single mode
                    // uses Color and Visible.
                    mp.color = addMonitorPointUserControl.Color.ColorConversion();
                    mp.visible = true;
                    mp.Group = group;
                    mp.Purpose = purpose;

                    // Entities are generated with each point's EntityColor and collected, so they
                    // can be added to the viewport in one call.
                    mp.Entities = mp.GenerateEntities(mp.EntityColor);
                    entities.AddRange(mp.Entities);

                    if (mp.PreviewLabel != null)
                        mp.PreviewLabel.Visible = false;
                }

                // All new entities go onto the viewport's MonitorsLayer in a single
                // AddRemoveEntities call, which is skipped when none were produced.
                if (entities.Count > 0)
                {
                    AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.MonitorsLayer, true, true);
                }

                // Points are added straight to the CFD project's MonitorPoints list in bulk,
                // rather than one by one through AddToContainer as in single mode.
                CFDProject.CurrentCFDProject.MonitorPoints.AddRange(list);

                // Storage, status evaluation, group notification and window updates each run once
                // for the whole batch.
                Monitor.AddToDb(list);
                Monitor.EvaluateAllStatus(list.ToList<Monitor>());

                MonitorGroup.NotifyGroupChanged();
                Monitor.UpdateActiveWindows(list.ToList<Monitor>(), true);

                // The tree node is expanded only when fewer than 100 points were added; 100 or
                // more leave it collapsed.
                treeViewItemMonitorPoints.IsExpanded = list.Count < 100;

                // The control is reset using the first generated name.
                addMonitorPointUserControl.CreateNewDataContext(first_found_name);

                // i matches the number of valid points that were added.
                feedbackString = i.ToString() + " monitor points successfully added to project items.";

                return true;
            }
        }
        #endregion
    }
}
