/*
 * Code-behind for a WPF control that edits the leak sources of the current CFD project in bulk.
 * High pressure leaks sit in one tab's grid and custom gas emissions in another. A combo box picks
 * one property; the matching *Visibility property shows that property's editor, and SetProperty
 * writes the value either onto the selected leaks in place or onto deep clones made by AddClones.
 * Grid selection sets the temporary visibility of leaks in the viewport, and hiding the control
 * restores it. Pick tool events from the coordinate and vector inputs are raised again as
 * PickToolStarted and PickToolComplete.
 */
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Common.Units;
using Insight.Export;
using Insight.Maths;
using Insight.Risk;
using Insight.ViewModels;
using devDept.Eyeshot;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Pressure = Insight.Common.Units.Pressure;

namespace Insight.UserInterface.RiskAnalysis
{
	/// <summary>
	/// Interaction logic for LeakFrequencyManager.xaml
	/// </summary>
	public partial class LeakFrequencyManager : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Leaks that edits apply to. The list is empty, never null, before the control is loaded.
        /// With SelectAll it holds every row of the active tab. Otherwise it holds that tab's grid
        /// selection, keeping only items of the tab's own leak type.
        /// </summary>
        internal List<Inflow> SelectedLeaks
        {
            get
            {
                List<Inflow> leaks = new List<Inflow>();

                if(this.IsLoaded)
                {
                    // SelectAll overrides whatever is highlighted in the grid.
                    if (SelectAll)
                    {
                        leaks = HighPressureLeaksSelected ? AllHighPressureLeaks.ToList<Inflow>() : AllCustomLeaks.ToList<Inflow>();
                    }
                    else
                    {
                        if (HighPressureLeaksSelected)
                        {
                            foreach(object o in dataGridHPLeaks.SelectedItems)
                                if (o is HighPressureLeak)
                                    leaks.Add(o as HighPressureLeak);
                        }
                        else
                        {
                            // Any row in the custom grid that is not a GenericEmission is skipped,
                            // so only emissions ever reach an edit.
                            foreach (object o in dataGridCustom.SelectedItems)
                                if (o is GenericEmission)
                                    leaks.Add(o as GenericEmission);
                        }
                    }
                }

                return leaks;
            }
        }

        /// <summary>
        /// Before the control is loaded HighPressureLeaksSelected is false, so this returns the
        /// custom grid.
        /// </summary>
        internal DataGrid ActiveDataGrid
        {
            get
            {
                return HighPressureLeaksSelected ? dataGridHPLeaks : dataGridCustom;
            }
        }

        /// <summary>
        /// Row under the last mouse-up in a grid, set by DataGrid_MouseUp and cleared on tab
        /// change. Context menu actions prefer it over SelectedItem. It is only ever set to a
        /// HighPressureLeak, so clicks on custom rows leave it null.
        /// </summary>
        Inflow lastClicked;

        /// <summary>
        /// Both flags stay false until the control has loaded, and at most one is true, because
        /// only one tab can be selected.
        /// </summary>
        internal bool HighPressureLeaksSelected => IsLoaded && this.highPressureLeakTab.IsSelected;
        internal bool CustomLeaksSelected => IsLoaded && this.customGasEmissionTab.IsSelected;

        /// <summary>
        /// Every row of the active tab, whether selected or not. SetProperty uses it as the
        /// fallback target set, and the add and copy actions use it as the name pool when making
        /// names unique.
        /// </summary>
        internal List<Inflow> AllVisibleLeaks
        {
            get
            {
                return HighPressureLeaksSelected ? AllHighPressureLeaks.ToList<Inflow>() : AllCustomLeaks.ToList<Inflow>();
            }
        }

        /// <summary>
        /// Reads the grid's Items, which is the view the grid shows rather than the project's full
        /// inflow list. The null checks let the getter run before InitializeComponent has created
        /// the grid.
        /// </summary>
        internal List<HighPressureLeak> AllHighPressureLeaks
        {
            get
            {
                List<HighPressureLeak> leaks = new List<HighPressureLeak>();
                if (dataGridHPLeaks != null && dataGridHPLeaks.Items != null)
                    foreach (object o in dataGridHPLeaks.Items)
                        if (o is HighPressureLeak)
                            leaks.Add(o as HighPressureLeak);
                return leaks;
            }
        }

        /// <summary>
        /// Same as AllHighPressureLeaks but for the custom grid, keeping only GenericEmission rows.
        /// </summary>
        internal List<GenericEmission> AllCustomLeaks
        {
            get
            {
                List<GenericEmission> leaks = new List<GenericEmission>();
                if (dataGridCustom != null && dataGridCustom.Items != null)
                    foreach (object o in dataGridCustom.Items)
                        if (o is GenericEmission)
                            leaks.Add(o as GenericEmission);
                return leaks;
            }
        }

        private bool selectAll = false;
        /// <summary>
        /// The setter also raises SelectedLeaks, because that getter's result depends on this flag.
        /// </summary>
        public bool SelectAll
        {
            get { return selectAll; }

            set
            {
                selectAll = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(SelectAll));
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(SelectedLeaks));
            }
        }

        /// <summary>
        /// Editor value applied by the "Hole Size" property type. SetProperty rejects a value that
        /// is null or not above zero.
        /// </summary>
        private LengthPoint holeSize = new LengthPoint(0.01, LengthUnit.mm);
        public LengthPoint HoleSize
        {
            get { return holeSize; }

            set 
            {
                holeSize = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "HoleSize");
            }
        }

        /// <summary>
        /// Editor value for "Flow Rate". It must be above zero to be applied.
        /// </summary>
        private MassFlowRate massFlowRate = new MassFlowRate(1);
        public MassFlowRate MassFlowRate
        {
            get { return massFlowRate; }

            set 
            {
                massFlowRate = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "MassFlowRate");
            }
        }

        /// <summary>
        /// Defaults to positive infinity, which passes the above-zero check in SetProperty, so it
        /// can be applied unchanged.
        /// </summary>
        private Volume inventory = new Volume(double.PositiveInfinity);
        public Volume Inventory
        {
            get { return inventory; }

            set 
            {
                inventory = value;


                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "Inventory");
            }
        }

        /// <summary>
        /// Editor value for "Shutdown Time". Like Inventory, it defaults to infinity and must be
        /// above zero.
        /// </summary>
        private Time shutdownTime = new Time(double.PositiveInfinity);
        public Time ShutdownTime
        {
            get { return shutdownTime; }

            set 
            { 
                shutdownTime = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "ShutdownTime");
            }
        }

        /// <summary>
        /// Editor value for "Blowdown Time". It defaults to infinity and must be above zero.
        /// </summary>
        private Time blowdownTime = new Time(double.PositiveInfinity);
        public Time BlowdownTime
        {
            get { return blowdownTime; }

            set
            {
                blowdownTime = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "BlowdownTime");
            }
        }

        /// <summary>
        /// Editor value for "BD Valve Diameter". It must be above zero.
        /// </summary>
        LengthPoint blowdownValveSize = new LengthPoint(0.01, LengthUnit.mm);
        public LengthPoint BlowdownValveSize
        {
            get { return blowdownValveSize; }

            set
            {
                blowdownValveSize = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "BlowdownValveSize");
            }
        }

        /// <summary>
        /// Offset used by the "Position" property type. It must be non-null and pass IsValid before
        /// any leak is translated.
        /// </summary>
        private LengthVector3D translateVector = new LengthVector3D(1, 0, 0);
        public LengthVector3D TranslateVector
        {
            get { return translateVector; }

            set 
            {
                translateVector = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(TranslateVector));
            }
        }

        /// <summary>
        /// Same default as the leak built by MenuAddNew_Click. SetProperty rejects a Value below
        /// 101325, and this default passes that check.
        /// </summary>
        private Pressure pressure = new Pressure(1101325, PressureUnit.barg, 2);
        public Pressure Pressure
        {
            get { return pressure; }

            set 
            {
                pressure = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "Pressure");
            }
        }

        /// <summary>
        /// Same default as new leaks. SetProperty rejects a Value at or below zero.
        /// </summary>
        private Temperature temperature = new Temperature(283.15, TemperatureUnit.centigrade, 2);
        public Temperature Temperature
        {
            get { return temperature; }

            set 
            {
                temperature = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "Temperature");
            }
        }
        
        /// <summary>
        /// Starts null, and SetProperty refuses to apply a null fluid, so one must be chosen first.
        /// </summary>
        private CFD.Fluid fluid;
        public CFD.Fluid Fluid
        {
            get { return fluid; }

            set
            {
                fluid = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "Fluid");
            }
        }

        /// <summary>
        /// Applied unchanged to each target leak. Zero is accepted; only negative values are
        /// rejected.
        /// </summary>
        private Frequency frequency = new Frequency(0.0001);
         public Frequency Frequency
         {
             get { return frequency; }

             set
             {
                 frequency = value;

                 NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(Frequency));
             }
         }

        
        /// <summary>
        /// A total that SetProperty splits evenly across the target leaks, rather than giving each
        /// leak the full value.
        /// </summary>
        private Frequency cumulativeFrequency = new Frequency(0.0001);
        public Frequency CumulativeFrequency
        {
            get { return cumulativeFrequency; }

            set
            {
                cumulativeFrequency = value;

                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(CumulativeFrequency));
            }
        }

        /// <summary>
        /// Group applied by the "Group" property type. No check is made, so whatever is held here,
        /// including null, is written to each leak.
        /// </summary>
        private LeakGroup group = new LeakGroup();
        public LeakGroup Group
        {
            get { return group; }

            set
            {
                group = value;
                NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(Group));
            }
        }

        /// <summary>
        /// Text of the chosen combo item, which the *Visibility getters compare against fixed
        /// strings. It returns an empty string only before the combo exists. After that, the
        /// selected item must be a ComboBoxItem.
        /// </summary>
        internal string SelectedText
		{
			get
			{
                if (cboxPropertyType == null)
                    return "";
                else
                    return (cboxPropertyType.SelectedItem as ComboBoxItem).Content.ToString();
			}
		}

		public LeakFrequencyManager()
		{
			this.InitializeComponent();

            // Hooked here so that hiding the control undoes the highlighting done on grid
            // selection.
            this.IsVisibleChanged += LeakFrequencyManager_IsVisibleChanged;
        }

        /// <summary>
        /// When the control becomes hidden, every high pressure leak in the project is returned
        /// from temporary visibility. The project list is used, not just the grid rows.
        /// </summary>
        private void LeakFrequencyManager_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
                CFDProject.CurrentCFDProject.AllInflows.Where(i => i is HighPressureLeak).ToList().ForEach(i=>i.ReturnFromTemporaryVisibility());
        }

        private void MenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the current target set; with SelectAll on, that is every row in the active
            // tab.
            AddClones(SelectedLeaks);
        }

        /// <summary>
        /// Deep-clones each original and rebuilds the clone's entities and shape-changed hook, the
        /// same steps applied after deserialization. It then gives each clone a unique name and the
        /// original's group, applies cloneAction, adds the clones to the project and refreshes the
        /// active grid. The returned clones match the originals by index.
        /// </summary>
        List<Inflow> AddClones(List<Inflow> originals, Action<Inflow> cloneAction = null)
        {
            var newObjects = originals.Select(leak => leak.DeepClone()).ToList();

            newObjects.ForEach(hp => hp.AddEntitiesAfterDeserialization());
            newObjects.ForEach(hp => hp.HookUpShapeChangedEvent());
            // The name pool is the visible rows plus all new clones. Clones keep their original
            // names until the loop renames them.
            var allCurrentObjects = AllVisibleLeaks.Concat(newObjects).ToList();

            for (int i = 0; i < originals.Count; i++)
            {
                var originalLeak = originals[i];
                var newLeak = newObjects[i];
                // The names list is rebuilt on every pass, so a clone renamed earlier counts when
                // the next one is named. Two copies of "A" therefore cannot end up with the same
                // new name.
                newLeak.Name = newLeak.Name.MakeNameUnique(allCurrentObjects.Select(hp => hp.Name).ToList(), true);
                // The clone is given the same group instance as its original.
                newLeak.Group = originalLeak.Group;
            }

            // The action runs after naming but before the clones join the project. SetProperty's
            // edit therefore lands only on the copies and is already in place when the display is
            // notified.
            if (cloneAction != null)
                newObjects.ForEach(c => cloneAction(c));

            CFDProject.CurrentCFDProject.Inflows.AddRange(newObjects);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            ActiveDataGrid.Items.Refresh();

            return newObjects;
        }

        /// <summary>
        /// With nothing selected this builds a default high pressure leak with METHANE from the
        /// standard fluid database. Otherwise it clones the last selected leak, keeping its group.
        /// In both cases the name is made unique against the active tab's rows.
        /// </summary>
        private void MenuAddNew_Click(object sender, RoutedEventArgs e)
        {
            var targetLeaks = SelectedLeaks;

            Inflow newLeak;
            if (targetLeaks.Count == 0)
                newLeak = new HighPressureLeak("HP Release 01", new LengthPoint3D(), new Vector3D(1, 0, 0), FluidDatabase.StandardFluids.Fluids.First(f => f.Name == "METHANE"), new Pressure(1101325, PressureUnit.barg, 2), new Temperature(283.15, TemperatureUnit.centigrade, 2), new LengthPoint(0.01, LengthUnit.mm), null, 0.8);
            else
            {
                // A clone of the last selected item needs the same entity rebuild and event hookup
                // as in AddClones before it can be shown.
                newLeak = targetLeaks.Last().DeepClone();
                newLeak.Group = targetLeaks.Last().Group;
                newLeak.AddEntitiesAfterDeserialization();
                newLeak.HookUpShapeChangedEvent();
            }

            newLeak.Name = newLeak.Name.MakeNameUnique(AllVisibleLeaks.Select(hp => hp.Name).ToList(), true);

            CFDProject.CurrentCFDProject.Inflows.Add(newLeak);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            // Only the high pressure grid is refreshed here, whichever tab is active.
            dataGridHPLeaks.Items.Refresh();
        }

        private void MenuItemRemove_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot of the current target set before anything is removed.
            Inflow.Remove(SelectedLeaks.ToList(), false);
            ActiveDataGrid.Items.Refresh();
        }

        /// <summary>
        /// Raises every *Visibility property, plus CopyVisibility, so bindings read SelectedText
        /// again after the combo changes. A new property type needs an entry here, a Visibility
        /// getter and a branch in SetProperty.
        /// </summary>
        void NotifyChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "HoleSizeVisibility");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "FlowRateVisibility");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(InventoryVisibility));
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(ShutdownVisibility));
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "PressureVisibility");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "TemperatureVisibility");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "FluidVisibility");
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(FrequencyVisibility));
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(CumulativeFrequencyVisibility));
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(GroupVisibility));
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(PositionVisibility));
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(BlowdownTimeVisibility));
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(BDValveDiameterVisibility));

            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, nameof(CopyVisibility));
        }

        /// <summary>
        /// Each of these getters compares SelectedText with one fixed item text, which must match
        /// the combo item's content exactly. Because the texts are distinct, at most one editor is
        /// Visible at a time.
        /// </summary>
        public Visibility HoleSizeVisibility
        {
            get
            {
                if (SelectedText == "Hole Size")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility FlowRateVisibility
        {
            get
            {
                if (SelectedText == "Flow Rate")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility InventoryVisibility
        {
            get
            {
                if (SelectedText == "Inventory")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility ShutdownVisibility
        {
            get
            {
                if (SelectedText == "Shutdown Time")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility PressureVisibility
        {
            get
            {
                if (SelectedText == "Pressure")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility TemperatureVisibility
        {
            get
            {
                if (SelectedText == "Temperature")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility FluidVisibility
        {
            get
            {
                if (SelectedText == "Fluid")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility FrequencyVisibility
        {
            get
            {
                if (SelectedText == "Frequency")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility CumulativeFrequencyVisibility
        {
            get
            {
                if (SelectedText == "Cumulative Frequency")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility BlowdownTimeVisibility
        {
            get
            {
                if (SelectedText == "Blowdown Time")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility BDValveDiameterVisibility
        {
            get
            {
                if (SelectedText == "BD Valve Diameter")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility GroupVisibility
        {
            get
            {
                if (SelectedText == "Group")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility PositionVisibility
        {
            get
            {
                if (SelectedText == "Position")
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hides the copy action only for "Frequency" and "Group". "Cumulative Frequency" and every
        /// other type keep it visible.
        /// </summary>
        public Visibility CopyVisibility
        {
            get
            {
                if (SelectedText == "Frequency" || SelectedText == "Group")
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
        }

		#region Public Events

		/// <summary>
		/// Raised from the UI through NotifyPropertyChanged.RaiseFromUI for every bindable property
		/// above.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion // Public Events

        /// <summary>
        /// Collection view filter that keeps only high pressure leaks.
        /// </summary>
        private void hpLeakCollectionFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = e.Item is HighPressureLeak;
        }

        /// <summary>
        /// Also admits InflowGroup items. The typed getters above drop them again, so they never
        /// become edit targets.
        /// </summary>
        private void customEmissionCollectionFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = e.Item is GenericEmission || e.Item is InflowGroup;
        }

        /// <summary>
        /// Applies the combo's chosen property to the target leaks. The targets are the selection,
        /// or every row of the active tab after the user confirms. The method checks use in
        /// simulations, validates the editor value, then applies the change in place with a Regen
        /// or on fresh clones. Any failed check or declined prompt returns before anything is
        /// written.
        /// </summary>
        void SetProperty(bool createCopies)
        {
            var targetLeaks = SelectedLeaks;

            // True only for an in-place edit of one of the first five combo entries, counted in
            // combo order. Only those edits go through the simulation-use checks below. Copies
            // skip them because the originals stay untouched.
            bool directChangeToFaithful = !createCopies && cboxPropertyType.SelectedIndex <= 4;

            // Declining this prompt aborts the edit. If the user accepts and the tab has no rows,
            // the list stays empty.
            if (targetLeaks.Count == 0)
            {
                //if there are none selected (highlighted) default back to all
                if (InsightApp.IssueYesNoQuestion("No leaks have been selected.\n\nApply property to all leaks?", "Leak Editor") == MessageBoxResult.Yes)
                    targetLeaks = AllVisibleLeaks;
                else
                    return;
            }

            // Hole size exists only on HighPressureLeak, so a target set that mixes in other
            // inflow types is refused before anything changes.
            if (HoleSizeVisibility == Visibility.Visible && targetLeaks.Any(leak => !(leak is HighPressureLeak)))
            {
                InsightApp.IssueError("The hole size can only be set on high pressure leaks.", "Invalid Data");
                return;
            }

            if (directChangeToFaithful)
            {
                // A leak in use on an active simulation blocks the whole edit outright. There is
                // no prompt.
                if (targetLeaks.Any(leak => leak.InActiveUse))
                {
                    InsightApp.IssueInfo("The leaks cannot be edited as some are in use on active simulations.", "Leak Editor");
                    return;
                }

                // Completed simulations linked to any target leak are reset, but only if the user
                // agrees. Declining leaves every leak unchanged.
                if (targetLeaks.Any(leak => leak.InUse && leak.LinkedSimulations.Any(s => s.IsComplete)))
                {
                    if (InsightApp.IssueYesNoWarning("Some leaks have already been used for completed dispersion simulations.\n\nEditing their properties will reset these simulations.\n\nContinue anyway?", "Leak Editor") != MessageBoxResult.Yes)
                        return;
                    else
                        foreach (Inflow leak in targetLeaks)
                            if (leak.InUse)
                                CFDSimulationWrapper.GetCompletedSimulations(leak.LinkedSimulations).ForEach(s => s.Reset(true));
                }
            }
            // Each branch below validates its editor value and stores the write as a closure. The
            // closure reads the editor property when it runs and builds a new unit object for
            // every leak. If no editor is visible, change stays null and nothing is written.
            Action<Inflow> change = null;
            if (HoleSizeVisibility == Visibility.Visible)
            {
                if (HoleSize == null || HoleSize.Value <= 0)
                {
                    InsightApp.IssueError("The hole size is not valid.", "Invalid Data");
                    return;
                }

                // The cast is safe here because the check above already refused any target that is
                // not a high pressure leak.
                change = leak => (leak as HighPressureLeak).HoleSurface.Diameter = new LengthPoint(HoleSize);
            }
            else if (FlowRateVisibility == Visibility.Visible)
            {
                if (MassFlowRate == null || MassFlowRate.Value <= 0)
                {
                    InsightApp.IssueError("The mass flow rate is not valid.", "Invalid Data");
                    return;
                }

                change = leak => leak.MassFlowRate = new MassFlowRate(MassFlowRate); 
            }
            else if(InventoryVisibility == Visibility.Visible)
            {
                if (Inventory == null || Inventory.Value <= 0)
                {
                    InsightApp.IssueError("The inventory is not valid.", "Invalid Data");
                    return;
                }

                change = leak => (leak as HighPressureLeak).Inventory = new Volume(Inventory);
            }
            else if (ShutdownVisibility == Visibility.Visible)
            {
                if (ShutdownTime == null || ShutdownTime.Value <= 0)
                {
                    InsightApp.IssueError("The shutdown time is not valid.", "Invalid Data");
                    return;
                }

                change = leak => leak.ShutdownTime = new Time(ShutdownTime);
            }
            else if (BlowdownTimeVisibility == Visibility.Visible)
            {
                if (BlowdownTime == null || BlowdownTime.Value <= 0)
                {
                    InsightApp.IssueError("The blowdown time is not valid.", "Invalid Data");
                    return;
                }

                change = leak => (leak as HighPressureLeak).BlowdownTime = new Time(BlowdownTime);
            }
            else if (BDValveDiameterVisibility == Visibility.Visible)
            {
                if (BlowdownValveSize == null || BlowdownValveSize.Value <= 0)
                {
                    InsightApp.IssueError("The blowdown valve size is not valid.", "Invalid Data");
                    return;
                }

                change = leak => (leak as HighPressureLeak).BlowdownValveSize = new LengthPoint(BlowdownValveSize);
            }
            else if (PressureVisibility == Visibility.Visible)
            {
                // The lower bound is 101325 in the pressure's stored value. For example, the
                // default 1101325 is accepted, while 100000 is rejected.
                if (Pressure == null || Pressure.Value < 101325)
                {
                    InsightApp.IssueError("The pressure value is not valid.", "Invalid Data");
                    return;
                }
                change = leak => (leak as HighPressureLeak).UpstreamPressure = new Pressure(Pressure);
            }
            else if (TemperatureVisibility == Visibility.Visible)
            {
                if (Temperature == null || Temperature.Value <= 0)
                {
                    InsightApp.IssueError("The temperature value is not valid.", "Invalid Data");
                    return;
                }
                change = leak => (leak as HighPressureLeak).UpstreamTemperature = new Temperature(Temperature);
            }
            else if (FluidVisibility == Visibility.Visible)
            {
                if (Fluid == null)
                {
                    InsightApp.IssueError("The selected fluid is not valid.", "Invalid Data");
                    return;
                }
                change = leak => leak.Fluid = Fluid;
            }
            else if (FrequencyVisibility == Visibility.Visible)
            {
                // Zero is a valid frequency; only a negative value is refused.
                if (Frequency == null || Frequency.Value < 0)
                {
                    InsightApp.IssueError("The frequency value is not valid.", "Invalid Data");
                    return;
                }

                change = leak => leak.LeakFrequency = new Frequency(Frequency); 
            }
            else if (CumulativeFrequencyVisibility == Visibility.Visible)
            {
                if (CumulativeFrequency == null || CumulativeFrequency.Value < 0)
                {
                    InsightApp.IssueError("The frequency value is not valid.", "Invalid Data");
                    return;
                }

                // This can only trigger when the user accepted "apply to all" on a tab with no
                // rows. It also keeps the division below from dividing by zero.
                if (targetLeaks.Count == 0)
                {
                    InsightApp.IssueError("There are no leaks selected.", "Invalid Data");
                    return;
                }

                // The total is split evenly among the targets. For example, 0.0001 over 4 leaks
                // gives each leak 0.000025. When copying, there are as many clones as targets, so
                // each clone gets the same share.
                double numSelected = targetLeaks.Count;
                change = leak => leak.LeakFrequency = new Frequency(CumulativeFrequency.Value / numSelected); 
            }
            else if (GroupVisibility == Visibility.Visible)
            {
                // The group is written with no validation, so the current Group value, even null,
                // goes onto every target.
                change = leak => leak.Group = Group;
            }
            else if (PositionVisibility == Visibility.Visible)
            {
                if (TranslateVector == null || !TranslateVector.IsValid())
                {
                    InsightApp.IssueError("The translation vector is not valid.", "Invalid Data");
                    return;
                }
                change = leak => leak.Translate(TranslateVector.X, TranslateVector.Y, TranslateVector.Z, false);
            }

            if (change != null)
            {
                if (!createCopies)
                {
                    // Every change is applied before any Regen, so each leak is regenerated once
                    // with its final value.
                    targetLeaks.ForEach(leak => change(leak));
                    targetLeaks.ForEach(leak => leak.Regen());
                }
                else
                    AddClones(targetLeaks, change);

                // Risk is recomputed only for the two frequency edits. Other property types leave
                // risk results alone.
                if (FrequencyVisibility == Visibility.Visible || CumulativeFrequencyVisibility  == Visibility.Visible)
                    CFDProject.CurrentCFDProject.HandleRiskChanged();

                ActiveDataGrid.Items.Refresh();
            }
               
        }

        private void buttonSetPropertyAndCopy_Click(object sender, RoutedEventArgs e)
        {
            SetProperty(true);
        }

        private void buttonSetProperty_Click(object sender, RoutedEventArgs e)
        {
            SetProperty(false);
        }
     
		private void cboxPropertyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			NotifyChanged();
		}

        /// <summary>
        /// Runs when a coordinate input's pick ends. The leak is taken from the sender's Tag. If a
        /// triangle was picked with at least one point, the triangle's normal is turned to face the
        /// camera, snapped to 45 degree steps and stored as the hole normal. PickToolComplete is
        /// raised whether or not anything was picked.
        /// </summary>
        private void CoordinateInputGroup_PickToolComplete(object sender, EventArgs e)
        {
            HighPressureLeak leak = ((sender as CoordinateInputGroup).Tag as HighPressureLeak);
            var pickTool = (sender as CoordinateInputGroup).pickTool;
            var triangle = pickTool.PickedEntity as InsightTriangle;
            if (triangle != null && pickTool.Points.Count > 0)
            {
                var normal = triangle.GetNormal(true);

                // The view direction runs from the camera location to its target. A positive dot
                // product means the normal points away from the viewer, so it is reversed.
                var viewDirection = new Vector3D(AppViewModel.Viewport.Camera.Location, AppViewModel.Viewport.Camera.Target);

                if(Vector3D.Dot(normal, viewDirection) > 0)
                    normal.Reverse();

                leak.HoleSurface.Normal = CalcRoundedNormal(normal);
                leak.Regen();
            }

            PickToolComplete?.Invoke(this, null);
        }

        /// <summary>
        /// Converts the direction to spherical angles, rounds them to whole degrees, and snaps 90
        /// minus each angle to a multiple of 45. It then rebuilds a unit vector. The first angle
        /// passed to sph2cartV is derived from az and the second from elev. For example, az 30 and
        /// elev 50 give 90−50=40 and 90−30=60; both snap to 45, and 90−45 makes both output angles
        /// 45 degrees.
        /// </summary>
        Vector3D CalcRoundedNormal(Vector3D direction)
        {
            Utilities.cart2sph(direction.X, direction.Y, direction.Z, out double az, out double elev, out double r);

            double degElev = System.Math.Round(Utilities.rad2deg(elev));
            double degAz = System.Math.Round(Utilities.rad2deg(az));

            double roundedDegElev = RoundAngle(90 - degElev, 45); // default to increments of 45 degrees
            double roundedDegAz = RoundAngle(90 - degAz, 45); // default to increments of 45 degrees

            // Subtracting from 90 reverses the offset applied above, so the result is the snapped
            // angle in the original frame.
            double roundedShamAz = Utilities.deg2rad(-roundedDegElev + 90);

            double roundedElev = Utilities.deg2rad(-roundedDegAz + 90);
            double roundedAz = roundedShamAz;

            return Utilities.sph2cartV(roundedElev,roundedAz, 1);
        }

        /// <summary>
        /// Snaps an angle to the nearest multiple of rounding, and leaves it as is when rounding is
        /// zero. Math.Round rounds ties to even. For example, 22.5/45=0.5 rounds to 0, giving 0,
        /// while 67.5/45=1.5 rounds to 2, giving 90.
        /// </summary>
        double RoundAngle(double angle, double rounding)
        {
            return rounding == 0 ? angle : System.Math.Round(angle / rounding, 0) * rounding;
        }

        /// <summary>
        /// Makes the selected leaks temporarily visible and dims every other project inflow of the
        /// active tab's type, including ones that are not grid rows. It reads SelectedLeaks, so
        /// with SelectAll on, the whole tab is highlighted.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var highlightLeaks = SelectedLeaks;
            List<Inflow> dimLeaks;

            if (HighPressureLeaksSelected)
                dimLeaks = CFDProject.CurrentCFDProject.AllInflows.Where(i => i is HighPressureLeak).Except(highlightLeaks).ToList();
            else
                dimLeaks = CFDProject.CurrentCFDProject.AllInflows.Where(i => i is GenericEmission).Except(highlightLeaks).ToList();

            highlightLeaks.ForEach(i => i.SetTemporaryVisibility(true));
            dimLeaks.ForEach(i => i.SetTemporaryVisibility(false));
        }

        private void DataGrid_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            lastClicked = null;

            // The visual tree is walked up from the element under the mouse to its DataGridCell. A
            // click on a header or empty space finds no cell, and lastClicked stays null.
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while (dep != null && !(dep is System.Windows.Controls.DataGridCell))
                dep = VisualTreeHelper.GetParent(dep);

            if (dep == null)
                return;

            if (dep is System.Windows.Controls.DataGridCell)
                lastClicked = (dep as System.Windows.Controls.DataGridCell).DataContext as HighPressureLeak;
        }
        
        private void MenuLookAt_Click(object sender, RoutedEventArgs e)
        {
            // Uses the row under the last click if there was one, otherwise the active grid's
            // selected item. If neither is an Inflow, nothing happens.
            Inflow leak = lastClicked != null ? lastClicked : ActiveDataGrid.SelectedItem as Inflow;
            if (leak != null)
                leak.LookAt(null);
        }

        private void MenuViewTransient_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to the high pressure grid's selected item, whichever tab is active.
            HighPressureLeak hpLeak = lastClicked != null && lastClicked is HighPressureLeak ? lastClicked as HighPressureLeak : dataGridHPLeaks.SelectedItem as HighPressureLeak;
            if (hpLeak != null)
            {
                // A leak with no transient profile gets an info message instead of the viewer.
                if (!hpLeak.IsTransient)
                {
                    InsightApp.IssueInfo("The leak has no transient profile.", "Leak Transient");
                    return;
                }

                hpLeak.ViewTransientProfile(null);
            }
        }

        private void MenuItemClearGroup_Click(object sender, RoutedEventArgs e)
        {
            // Sets each target's group to null. No grid refresh or project notification happens
            // here.
            SelectedLeaks.ForEach(leak=> leak.Group = null);
        }

        /// <summary>
        /// Both popup handlers close the popup only when the sender is itself a Popup.
        /// </summary>
        private void popup_Click(object sender, RoutedEventArgs e)
        {
            Popup popup = sender as Popup;

            if (popup != null)
                popup.IsOpen = false;
        }

        private void popup_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Popup popup = sender as Popup;
            if (popup != null)
                popup.IsOpen = false;
        }

        /// <summary>
        /// Adds a project group from the textbox text. The name must be non-empty and must not
        /// exactly match an existing name; the comparison is case-sensitive. A name made only of
        /// spaces passes. The new group then becomes the editor's Group, ready for the "Group"
        /// property type.
        /// </summary>
        private void buttonAddGroup_Click(object sender, RoutedEventArgs e)
        {
            string groupName = textboxGroupName.Text;

            if (string.IsNullOrEmpty(groupName))
            {
                InsightApp.IssueInfo("Please enter a valid name for the group.", "Group Name");
                return;
            }

            if (CFDProject.CurrentCFDProject.LeakGroups.Any(g => g.Name == groupName))
            {
                InsightApp.IssueInfo("A group with this name has already been added to the project.", "Group Name");
                return;
            }

            var newGroup = new LeakGroup(groupName);
            CFDProject.CurrentCFDProject.LeakGroups.Add(newGroup);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);

            Group = newGroup;
        }

        private void buttonNewGroup_Click(object sender, RoutedEventArgs e)
        {
            popupAddGroup.IsOpen = true;
            // When the popup closes, the toggle button is unchecked.
            popupAddGroup.Closed += (senderClosed, eClosed) => buttonAddGroup.IsChecked = false;
        }

        private void DataGrid_AccessKeyPressed(object sender, System.Windows.Input.AccessKeyPressedEventArgs e)
        {
           
        }

        #region picking

        /// <summary>
        /// The pick handlers in this region raise the control's own events with this control as
        /// sender and null arguments.
        /// </summary>
        private void CoordinateInputGroup_PickToolStart(object sender, EventArgs e)
        {
            PickToolStarted?.Invoke(this, null);
        }

        private void VectorInputGroup_PickToolStart(object sender, EventArgs e)
        {
            PickToolStarted?.Invoke(this, null);
        }

        private void VectorInputGroup_PickToolComplete(object sender, EventArgs e)
        {
            PickToolComplete?.Invoke(this, null);
        }

        /// <summary>
        /// Regenerates the high pressure leak in the sender's Tag after one of its editors changes.
        /// Changes before load, or from editors whose Tag is not a high pressure leak, are ignored.
        /// </summary>
        private void leakChanged(object sender, EventArgs e)
        {
            if (this.IsLoaded && sender is FrameworkElement)
            {
                HighPressureLeak leak = (sender as FrameworkElement).Tag as HighPressureLeak;
                if (leak != null)
                    leak.Regen();
            }
        }

        private void NumericTextBox_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsLoaded && sender is FrameworkElement)
            {
                HighPressureLeak leak = (sender as FrameworkElement).Tag as HighPressureLeak;
                if (leak != null)
                    leak.Regen();
            }
        }

        public event EventHandler PickToolStarted;
        public event EventHandler PickToolComplete;

        #endregion

        /// <summary>
        /// SelectionChanged is a routed event that also bubbles up from the grids and combo inside
        /// the tabs. The OriginalSource check limits this reset to real tab switches.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                if (e.OriginalSource is TabControl)
                {
                    // On each tab switch, the property editor returns to frequencyItem and any
                    // running pick tool is reset. The clicked row is cleared because it may belong
                    // to the other grid.
                    frequencyItem.IsSelected = true;
                    AppViewModel.Viewport.ResetAllPickTools();
                    lastClicked = null;

                    // Tells bindings that the target set now comes from the new tab's grid.
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(SelectedLeaks));
                }
            }
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            // A null path from the dialog means no file was chosen, so nothing is exported.
            string filepath = Export.Export.ExportDialog(ExportFileTypes.Excel);
            if (filepath != null)
                CFDExport.InflowsData(filepath);
        }
    }
}
