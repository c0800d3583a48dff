/*
 * A WPF control that builds a table of risk scenarios and lets the user turn them into CFD
 * simulations. Each scenario is a leak-type inflow paired with a wind direction and speed or with
 * an HVAC ventilation case, or a ventilation case alone, or a simulation taken from an existing
 * risk analysis. The control is its own DataContext. GenerateData rebuilds or merges AllScenarios
 * and then calls CalcOverallStats, which stores the totals and raises change notifications.
 * Changes to the grid selection only re-raise the "selected" statistics. The add, set-consequence,
 * export and copy buttons all read the same AllScenarios and SelectedScenarios.
 */
using Insight.Export;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Common.Units;
using Insight.Risk;
using InFlux.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Insight.UserInterface.RiskAnalysis
{
	///<summary>
	/// Interaction logic for SimulationSummary.xaml
	///</summary>
	public partial class SimulationSummary : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Maps each analysis type to its display label and is exposed through AnalysisTypeDict for
		/// binding. The capacity of 3 matches the three entries.
		/// </summary>
		private Dictionary<AnalysisType, string> analysisTypeDict = new Dictionary<AnalysisType, string>(3) { { AnalysisType.Ventilation, "Ventilation" }, { AnalysisType.Dispersion, "Dispersion" }, { AnalysisType.Fire, "Fire" } };

		/// <summary>
		/// When this is non-null, GenerateData builds scenarios from this analysis's simulations
		/// instead of from the project's inflows. Export and copy also work from it.
		/// </summary>
		internal static readonly DependencyProperty RiskAnalysisProperty = DependencyProperty.Register("RiskAnalysis", typeof(Risk.RiskAnalysis), typeof(SimulationSummary));

		public Risk.RiskAnalysis RiskAnalysis
		{
			get { return (Risk.RiskAnalysis)GetValue(RiskAnalysisProperty); }
			set { SetValue(RiskAnalysisProperty, value); }
		}

		/// <summary>
		/// ShowInProjectElements combines this flag with HasRiskData.
		/// </summary>
		internal static readonly DependencyProperty AttachedToRiskManagerProperty =
			DependencyProperty.Register("AttachedToRiskManager", typeof(bool), typeof(SimulationSummary));

		public bool AttachedToRiskManager
		{
			get { return (bool)GetValue(AttachedToRiskManagerProperty); }
			set { SetValue(AttachedToRiskManagerProperty, value); }
		}

		/// <summary>
		/// Number of decimal places used when rounding scaled consequence weightings.
		/// </summary>
		private const int dp = 3;
		/// <summary>
		/// Starts as Dispersion until uc_IsVisibleChanged chooses a type from the project's
		/// contents.
		/// </summary>
		private AnalysisType simulationType = AnalysisType.Dispersion;

		public Dictionary<AnalysisType, string> AnalysisTypeDict
		{
			get
			{
				return analysisTypeDict;
			}

			set
			{
				analysisTypeDict = value;
			}
		}

		public AnalysisType SimulationType
		{
			get
			{
				return simulationType;
			}

			set
			{
				// Every *Type flag below is computed from this field, so all of them are raised
				// together to keep bindings in step.
				simulationType = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SimulationType");
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VentilationType");
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "InternalVentilationType");
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ExternalVentilationType");
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DispersionType");
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FireType");
			}
		}

		public bool VentilationType
		{
			get
			{
				return SimulationType == AnalysisType.Ventilation;
			}
		}

		/// <summary>
		/// Ventilation mode when no internal (HVAC) ventilation simulations are involved, so
		/// wind-rose cases are used.
		/// </summary>
		public bool ExternalVentilationType
		{
			get
			{
				return VentilationType && !IsInternalVentilation;
			}
		}

		public bool InternalVentilationType
		{
			get
			{
				return VentilationType && IsInternalVentilation;
			}
		}

		public bool DispersionType
		{
			get
			{
				return SimulationType == AnalysisType.Dispersion;
			}
		}

		public bool FireType
		{
			get
			{
				return SimulationType == AnalysisType.Fire;
			}
		}

		private bool selectAll;

		/// <summary>
		/// When true, SelectedScenarios returns every scenario whatever the grid selection is. The
		/// selection statistics are therefore re-raised as well.
		/// </summary>
		public bool SelectAll
		{
			get
			{
				return selectAll;
			}

			set
			{
				selectAll = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectAll");
				NotifySelectionChanged();
			}
		}

		/// <summary>
		/// Returns null when there is no current CFD project. GetWindScenarios and GetScenarios
		/// enumerate it without checking.
		/// </summary>
		public WindRose CurrentWindRose
		{
			get
			{
				if (CFDProject.CurrentCFDProject == null)
				{
					return null;
				}

				return CFDProject.CurrentCFDProject.WindRose;
			}
		}

		/// <summary>
		/// Returns a list of selected scenario options from the UI list.
		/// </summary>
		internal List<ScenarioDefinition> SelectedScenarios
		{
			get
			{
				// A new list is built on each read, so callers can add or remove items without
				// touching the grid. It stays empty until the control is loaded and the grid
				// exists.
				List<ScenarioDefinition> selectedScenarios = new List<ScenarioDefinition>();

				if (dataGrid != null && dataGrid.Items != null && IsLoaded)
				{
					if (SelectAll)
					{
						selectedScenarios = AllScenarios.ToList();
					}
					else
					{
						// Only ScenarioDefinition items are kept. Other row objects in
						// SelectedItems are skipped.
						foreach (object item in dataGrid.SelectedItems)
						{
							if (item is ScenarioDefinition)
							{
								selectedScenarios.Add(item as ScenarioDefinition);
							}
						}
					}
				}

				return selectedScenarios;
			}
		}

		public string HVACText { get; set; }

		/// <summary>
		/// Inflow items currently chosen in the HVAC list box. Each new wind simulation receives
		/// this list.
		/// </summary>
		public List<Inflow> SelectedHVAC
		{
			get
			{
				List<Inflow> selectedHVAC = new List<Inflow>();

				foreach (object item in listBoxHVAC.SelectedItems)
				{
					if (item is Inflow)
					{
						selectedHVAC.Add(item as Inflow);
					}
				}

				return selectedHVAC;
			}
		}

		public ObservableCollection<ScenarioDefinition> AllScenarios { get; set; }

		/// <summary>
		/// Transient settings are applied to new inflow simulations only when this item exists and
		/// is selected.
		/// </summary>
		internal bool IsTransient
		{
			get
			{
				return itemTransient != null && itemTransient.IsSelected;
			}
		}

		/// <summary>
		/// Default simulation time of 60. It is used only when IsTransient is true and the value is
		/// positive.
		/// </summary>
		private Time simulationTime = new Time(60);
		public Time SimulationTime
		{
			get
			{
				return simulationTime;
			}

			set
			{
				simulationTime = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SimulationTime");
			}
		}

		internal float SaveTimeIncrement
		{
			// Maps the output-scheme combo index to a save interval in seconds. Indexes 0 and 1
			// both give 1 s, and index 0 also saves every step through SaveStepIncrement. With no
			// combo or an unlisted index such as -1, float.MaxValue is returned.
			get
			{
				if (comboBoxOutputScheme != null)
				{
					switch (comboBoxOutputScheme.SelectedIndex)
					{
						case 0:
							return 1f; // seconds
						case 1:
							return 1f; // seconds
						case 2:
							return 2f; // seconds
						case 3:
							return 5f; // seconds
						case 4:
							return 10f; // seconds
						case 5:
							return 30f; // seconds
						case 6:
							return 60f; // seconds
						default:
							return float.MaxValue;
					}
				}
				else
				{
					return float.MaxValue;
				}
			}
		}

		internal float SaveStepIncrement
		{
			// Returns 1 only for scheme index 0 (every time step). Every other case gives
			// float.MaxValue, so saving is left to SaveTimeIncrement.
			get
			{
				if (comboBoxOutputScheme != null)
				{
					if (comboBoxOutputScheme.SelectedIndex == 0) // save every time step, otherwise save on time increment
					{
						return 1f;
					}
					else
					{
						return float.MaxValue;
					}
				}
				else
				{
					return float.MaxValue;
				}
			}
		}

		/// <summary>
		/// These totals are assigned by CalcOverallStats and raise no notification on set.
		/// CalcOverallStats raises the change events for them.
		/// </summary>
		public Frequency TotalFrequency { get; set; }
		public Frequency TotalFrequencyInProject { get; set; }
		public Frequency TotalFrequencySelected
		{
			// Recomputed on every read by summing ScenarioFrequency over SelectedScenarios.
			get
			{
				return new Frequency(SelectedScenarios.Sum(s => { return s.ScenarioFrequency.Value; }));
			}
		}

		public double TotalRisk { get; set; }
		public double TotalRiskInProject { get; set; }
		public double TotalRiskSelected
		{
			get
			{
				return SelectedScenarios.Sum(s => { return s.Risk.Value; });
			}
		}

		/// <summary>
		/// Counts scenarios whose InProject flag is set. Returns 0 before any scenarios are built.
		/// </summary>
		public int TotalInProject
		{
			get
			{
				if (AllScenarios != null)
				{
					return AllScenarios.Count(s => { return s.InProject; });
				}
				else
				{
					return 0;
				}
			}
		}

		public int TotalScenarios
		{
			get
			{
				if (AllScenarios != null)
				{
					return AllScenarios.Count();
				}
				else
				{
					return 0;
				}
			}
		}

		public int TotalScenariosSelected
		{
			get
			{
				if (dataGrid != null)
				{
					return SelectedScenarios.Count;
				}
				else
				{
					return 0;
				}
			}
		}

		public double PercentScenarios
		{
			// Not rounded, unlike the frequency and risk percentages. For example, 5 of 20
			// scenarios in the project gives 25.
			get
			{
				if (AllScenarios != null && TotalScenarios != 0)
				{
					return 100d * TotalInProject / TotalScenarios;
				}
				else
				{
					return 0;
				}
			}
		}

		public double PercentScenariosSelected
		{
			get
			{
				if (AllScenarios != null && TotalScenarios != 0)
				{
					return 100d * TotalScenariosSelected / TotalScenarios;
				}
				else
				{
					return 0;
				}
			}
		}

		public double PercentFrequency
		{
			// Rounded to a whole percent. For example, 0.003 in the project out of 0.008 in total
			// gives 37.5, and Math.Round returns 38. Null totals or a zero total give 0.
			get
			{
				if (TotalFrequency != null && TotalFrequencyInProject != null && TotalFrequency.Value > 0)
				{
					return Math.Round(100 * TotalFrequencyInProject.Value / TotalFrequency.Value);
				}
				else
				{
					return 0;
				}
			}
		}

		public double PercentFrequencySelected
		{
			get
			{
				// Uses the same guards as PercentFrequency, but the numerator is the live selected
				// frequency.
				if (TotalFrequency != null && TotalFrequencyInProject != null && TotalFrequency.Value > 0)
				{
					return Math.Round(100 * TotalFrequencySelected.Value / TotalFrequency.Value);
				}
				else
				{
					return 0;
				}
			}
		}

		public double PercentRisk
		{
			// Returns 0 unless the total risk is positive, which avoids a division by zero.
			get
			{
				if (TotalRisk > 0)
				{
					return Math.Round(100 * TotalRiskInProject / TotalRisk);
				}
				else
				{
					return 0;
				}
			}
		}

		public double PercentRiskSelected
		{
			get
			{
				if (TotalRisk > 0)
				{
					return Math.Round(100 * TotalRiskSelected / TotalRisk);
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Weighting applied to every target scenario when consequence method index 0 (direct
		/// value) is chosen.
		/// </summary>
		private double consequence = 1;

		public double Consequence
		{
			get
			{
				return consequence;
			}

			set
			{
				consequence = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Consequence");
			}
		}

		/// <summary>
		/// Monitor region whose dispersion data drives the consequence value for method indexes
		/// other than 0. The constructor sets it to the project's first region.
		/// </summary>
		private MonitorRegion selectedRegion;

		public MonitorRegion SelectedRegion
		{
			get
			{
				return selectedRegion;
			}

			set
			{
				selectedRegion = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedRegion");
			}
		}

		/// <summary>
		/// Threshold for scaling index 6: scaled values above it become 1 and all others become 0.
		/// </summary>
		private double cutOffValue = 1;

		public double CutOffValue
		{
			get
			{
				return cutOffValue;
			}

			set
			{
				cutOffValue = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CutOffValue");
			}
		}

		/// <summary>
		/// Divisor for the directional scaling methods (indexes 1 and 4). It is passed through the
		/// same scaling function first.
		/// </summary>
		private double scalingReference = 1;

		public double ScalingReference
		{
			get
			{
				return scalingReference;
			}

			set
			{
				scalingReference = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ScalingReference");
			}
		}

		public bool HasRiskData
		{
			// True if any scenario carries a leak-type inflow. It also reports true before
			// AllScenarios has been built.
			get
			{
				if (AllScenarios != null)
				{
					return AllScenarios.Any(s => { return s.Inflow is HighPressureLeak || s.Inflow is GenericEmission || s.Inflow is InflowGroup; });
				}
				else
				{
					return true;
				}
			}
		}

		public bool ShowInProjectElements
		{
			get
			{
				return AttachedToRiskManager && HasRiskData;
			}
		}

		public bool IsInternalVentilation
		{
			// When a risk analysis is set, the answer is read from the first scenario's
			// HVACProbability. Otherwise it is true if the project has any VentilationSimulation.
			get
			{
				if (RiskAnalysis != null)
				{
					return AllScenarios[0].HVACProbability != null;
				}
				else
				{
					return CFDProject.CurrentCFDProject.VentilationSimulations.Any(sim => { return sim is VentilationSimulation; });
				}
			}
		}

		/// <summary>
		/// Makes the control its own binding source. With no monitor regions, SelectedRegion stays
		/// null and the consequence method is forced to index 0, because buttonSetProperty_Click
		/// rejects the other methods without a region. The visibility handler resets the
		/// scheduler's ManualDependency flag.
		/// </summary>
		public SimulationSummary()
		{
			InitializeComponent();
			DataContext = this;

			if (CFDProject.CurrentCFDProject.MonitorRegions.Count > 0)
			{
				SelectedRegion = CFDProject.CurrentCFDProject.MonitorRegions[0];
			}
			if (SelectedRegion == null)
			{
				cboxConsequenceValueMethod.SelectedIndex = 0;
			}
			IsVisibleChanged += new DependencyPropertyChangedEventHandler(SimulationSummary_IsVisibleChanged);
		}

		/// <summary>
		/// Rebuilds the scenario list and merges it into AllScenarios, then computes frequencies
		/// and totals.
		/// </summary>
		internal void GenerateData()
		{
			
			// The computed count is only a capacity hint. For example, 2 leaks and 4 directions
			// with 3 speeds each give 2×4×12 = 96, while GetScenarios yields 24 plus an optional
			// calm case.
			List<ScenarioDefinition> scenarios = new List<ScenarioDefinition>(CFDProject.CurrentCFDProject.Inflows.Count(inf => { return inf is HighPressureLeak || inf is GenericEmission || inf is InflowGroup; }) * CFDProject.CurrentCFDProject.WindRose.Count * CFDProject.CurrentCFDProject.WindRose.Sum(wr => { return wr.WindSpeedProbability.Count; }));

			if (RiskAnalysis == null)
			{
				foreach (Inflow leak in CFDProject.CurrentCFDProject.Inflows.Where(inf => { return inf is HighPressureLeak || inf is GenericEmission || inf is InflowGroup; }))
				{
					scenarios.AddRange(GetScenarios(leak));
				}
				// If the project has no leak-type inflows, the table falls back to
				// ventilation-only scenarios.
				if (scenarios.Count == 0)
				{
					scenarios.AddRange(GetVentilationScenarios());
				}
			}
			else
			{
				// Each simulation wrapper becomes a scenario through the explicit conversion in
				// GetScenarios(List).
				scenarios.AddRange(GetScenarios(RiskAnalysis.AllSimulations));
			}

			// Existing scenario objects that still have an equivalent are kept, so values such as
			// Consequence set on them survive. Scenarios with no match are dropped, and new ones
			// are appended at the end. The collection is replaced rather than changed in place, so
			// bindings rely on the "AllScenarios" notification raised in CalcOverallStats.
			if (AllScenarios != null)
			{
				var newLeaks = scenarios.Where(s => { return !AllScenarios.Any(e => { return s.IsEquivalentTo(e); }); }).ToList();
				var missingLeaks = AllScenarios.Where(s => { return !scenarios.Any(e => { return s.IsEquivalentTo(e); }); }).ToList();
				AllScenarios = new ObservableCollection<ScenarioDefinition>(AllScenarios.Except(missingLeaks).Concat(newLeaks));
			}
			else
			{
				AllScenarios = new ObservableCollection<ScenarioDefinition>(scenarios);
			}

			// This must run before CalcOverallStats, which sums ScenarioFrequency and Risk.
			AllScenarios.ToList().ForEach(s => { s.CalculateFrequencies(); });
			CalcOverallStats();
		}

		/// <summary>
		/// Recomputes the totals and raises the summary notifications. Enumerable.All is true for
		/// an empty list, so an empty or ventilation-only table zeroes every total.
		/// </summary>
		private void CalcOverallStats()
		{
			List<ScenarioDefinition> scenarios = AllScenarios == null ? new List<ScenarioDefinition>() : new List<ScenarioDefinition>(AllScenarios);

			if (scenarios.All(s => s.Type == AnalysisType.Ventilation))
			{
				TotalFrequency = new Frequency();
				TotalFrequencyInProject = new Frequency();
				TotalRisk = 0;
				TotalRiskInProject = 0;
			}
			else
			{
				// In-project totals come from the project's dispersion or fire simulations linked
				// to a WindSimulation, chosen by DispersionType. They do not come from the
				// scenarios' InProject flags.
				var addedSims = (DispersionType ? CFDProject.CurrentCFDProject.InflowSimulations.ToList<InflowSimulation>() : CFDProject.CurrentCFDProject.FireSimulations.ToList<InflowSimulation>()).Where(inf => { return inf.AssociatedVentilationSimulation is WindSimulation; }).ToList();

				TotalFrequency = new Frequency(scenarios.Sum(s => { return s.ScenarioFrequency.Value; }));
				TotalFrequencyInProject = new Frequency(addedSims.Sum(inf => { return inf.ScenarioFrequency.Value; }));
				TotalRisk = scenarios.Sum(s => { return s.Risk.Value; });
				TotalRiskInProject = addedSims.Sum(inf => { return inf.Risk.Value; });
			}	

			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "HasRiskData");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "VentilationOnly");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AllScenarios");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalFrequency");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalFrequencyInProject");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalRisk");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalRiskInProject");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalInProject");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalScenarios");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentScenarios");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentFrequency");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentRisk");
		}

		/// <summary>
		/// HVAC-based ventilation cases take precedence whenever any VentilationSimulation exists.
		/// Otherwise the wind rose is used.
		/// </summary>
		private List<ScenarioDefinition> GetVentilationScenarios()
		{
			if (CFDProject.CurrentCFDProject.VentilationSimulations.Any(s => s is VentilationSimulation))
			{
				return GetInternalVentilationScenarios();
			}
			else
			{
				return GetWindScenarios();
			}
		}

		/// <summary>
		/// Creates one scenario per VentilationSimulation, carrying its HVACProbability and name
		/// but no inflow.
		/// </summary>
		private List<ScenarioDefinition> GetInternalVentilationScenarios()
		{
			List<ScenarioDefinition> scenarios = new List<ScenarioDefinition>();
			if (CFDProject.CurrentCFDProject.VentilationSimulations.Any(s => s is VentilationSimulation))
			{				
				foreach (VentilationSimulation sim in CFDProject.CurrentCFDProject.VentilationSimulations.Where(s => s is VentilationSimulation))
				{
					scenarios.Add(new ScenarioDefinition(sim.HVACProbability, null, SimulationType, sim.SimulationName));
				}
			}
			return scenarios;			
		}

		/// <summary>
		/// Creates one scenario per direction and speed pair, plus a calm case when CalmProbability
		/// is positive. For example, 12 directions with 5 speeds each and calm give 61 scenarios.
		/// The calm case borrows the first direction's angle.
		/// </summary>
		private List<ScenarioDefinition> GetWindScenarios()
		{
			List<ScenarioDefinition> scenarios = new List<ScenarioDefinition>();
			foreach (WindProbability windPrbability in CurrentWindRose)
			{
				foreach (WindSpeedProbability windSpeedProbability in windPrbability.WindSpeedProbability)
				{
					scenarios.Add(new ScenarioDefinition(windPrbability.Angle, windSpeedProbability.ReferenceSpeed, null, AnalysisType.Ventilation));
				}
			}

			if (CurrentWindRose.CalmProbability > 0)
			{
				scenarios.Add(new ScenarioDefinition(CurrentWindRose[0].Angle, CurrentWindRose.CalmProbability.ReferenceSpeed, null, AnalysisType.Ventilation));
			}

			return scenarios;
		}

		/// <summary>
		/// Follows the same rules as the ventilation builders but attaches the leak and the current
		/// SimulationType. Internal ventilation cases again take precedence over the wind rose.
		/// </summary>
		private List<ScenarioDefinition> GetScenarios(Inflow leak)
		{
			List<ScenarioDefinition> scenarios = new List<ScenarioDefinition>();

			if (CFDProject.CurrentCFDProject.VentilationSimulations.Any(s => s is VentilationSimulation))
			{
				foreach (VentilationSimulation sim in CFDProject.CurrentCFDProject.VentilationSimulations.Where(s => s is VentilationSimulation))
				{
					scenarios.Add(new ScenarioDefinition(sim.HVACProbability, leak, SimulationType, sim.SimulationName));
				}
			}
			else
			{
				foreach (WindProbability windPrbability in CurrentWindRose)
				{
					foreach (WindSpeedProbability windSpeedProbability in windPrbability.WindSpeedProbability)
					{
						scenarios.Add(new ScenarioDefinition(windPrbability.Angle, windSpeedProbability.ReferenceSpeed, leak, SimulationType));
					}
				}

				if (CurrentWindRose.CalmProbability > 0)
				{
					scenarios.Add(new ScenarioDefinition(CurrentWindRose[0].Angle, CurrentWindRose.CalmProbability.ReferenceSpeed, leak, SimulationType));
				}
			}

			return scenarios;
		}

		/// <summary>
		/// Relies on the explicit conversion from CFDSimulationWrapper to ScenarioDefinition.
		/// </summary>
		private List<ScenarioDefinition> GetScenarios(List<CFDSimulationWrapper> wrappers)
		{
			return wrappers.Select(w => (ScenarioDefinition)w).ToList();
		}

		/// <summary>
		/// Runs on both show and hide. It sets SimulationType first because scenario construction
		/// reads it, then regenerates only when the control becomes visible.
		/// </summary>
		private void uc_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (CFDProject.CurrentCFDProject.AllInflows.Count == 0) // there are no inflows
			{
				SimulationType = AnalysisType.Ventilation;
			}
			else
			{
				// Fire is chosen only when there are strictly more fire simulations than
				// dispersion simulations, so a tie gives Dispersion.
				SimulationType = CFDProject.CurrentCFDProject.FireSimulations.Count > CFDProject.CurrentCFDProject.InflowSimulations.Count ? AnalysisType.Fire : AnalysisType.Dispersion;
			}			
			if ((Boolean)e.NewValue == true)
			{				
				GenerateData();
			}
		}

		/// <summary>
		/// Validates the project, filters the chosen scenarios and asks for confirmation. It then
		/// creates wind simulations followed by dispersion or fire simulations, registers them,
		/// optionally starts them and refreshes the table.
		/// </summary>
		private void buttonAddToProject_Click(object sender, RoutedEventArgs e)
		{
			if (Project.Current.Geometry.Count == 0) // no geometry in the project
			{
				InsightApp.IssueInfo("Simulations cannot be added when there is no geometry in the project.", "Geometry Error");
				
				return;
			}

			// Without a confirmed ground level, the host window is minimized and the selector
			// opens. GroundLevelSelector_Closed calls this method again once the level is
			// confirmed.
			if (!CFDProject.CurrentCFDProject.SiteConditions.GroundLevelConfirmed)
			{
				MessageBox.Show("Please set the ground level before adding simulations.", "Set Ground Level", MessageBoxButton.OK, MessageBoxImage.Information);
				Window.GetWindow(this).WindowState = WindowState.Minimized;

				SiteGroundLevelSelector groundLevelSelector = new SiteGroundLevelSelector();
				groundLevelSelector.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				groundLevelSelector.Closed += GroundLevelSelector_Closed;
				groundLevelSelector.Show();

				return;
			}

			List<ScenarioDefinition> selectedScenarios = SelectedScenarios;
			// An empty selection means every scenario is used.
			if (selectedScenarios.Count == 0)
			{
				selectedScenarios = AllScenarios.ToList();
			}

			if (SimulationType == AnalysisType.Fire)
			{
				// Fire simulations only accept inflows whose fluid is a hydrocarbon. The others
				// are removed after the user is told.
				if (selectedScenarios.Any(s => { return !s.Inflow.Fluid.IsHydrocarbon; }))
				{
					InsightApp.IssueInfo("Only inflows with hydrocarbon fluids can be used for fire simulations.\n\nInflows not containing hydrocarbons will be removed from the simulation list.", "Fire Hydrocarbons");
					selectedScenarios = selectedScenarios.Where(s => { return s.Inflow.Fluid.IsHydrocarbon; }).ToList();
				}
			}

			// Set when the user chooses wind simulations only. That path adds wind-rose scenarios
			// and skips the zero-frequency and count prompts.
			bool ventOnly = false;

			if (selectedScenarios.Count == 0)
			{
				ventOnly = InsightApp.IssueYesNoQuestion("There are no scenarios selected to add to the project.\n\nWould you like to run the wind simulations only?", "Scenario Definition") == MessageBoxResult.Yes;

				if (!ventOnly)
				{
					return;
				}
				else
				{
					selectedScenarios.AddRange(GetWindScenarios());
				}
			}

			// Scenarios already in the project are dropped before anything is counted or created.
			selectedScenarios.RemoveAll(s => { return s.InProject; });			
			
			if (selectedScenarios.Count == 0 && !ventOnly)
			{				
				InsightApp.IssueInfo("All selected scenarios are already in the project.", "Scenario Definition");
				return;
			}

			if (!ventOnly)
			{
				if (selectedScenarios.Any(s => { return s.Inflow != null && s.ScenarioFrequency.Value == 0; }))
				{
					// Yes keeps the zero-frequency scenarios, No removes them, and None or Cancel
					// aborts the whole add.
					MessageBoxResult exclude = InsightApp.IssueYesNoQuestion("There are some scenarios with zero frequency value.\n\nDo you want to include these simulations?", "Zero Frequency Detected");
					if (exclude == MessageBoxResult.None || exclude == MessageBoxResult.Cancel)
					{
						return;
					}
					else if (exclude == MessageBoxResult.No)
					{
						selectedScenarios.RemoveAll(s => { return s.Inflow != null && s.ScenarioFrequency.Value == 0; });
						if (selectedScenarios.Count == 0)
						{
							InsightApp.IssueInfo("There were no scenarios remaining after those with zero frequency were removed.", "Scenario Definition");
							return;
						}
					}
				}
			}

			// remove any duplicate ventilation scenarios
			List<ScenarioDefinition> ventSimulations = selectedScenarios.GroupBy(s => new { WindAngle = s.WindAngle, WindSpeed = s.WindSpeed.Value }).Select(g => g.First()).ToList();

			// ventSimulations holds one scenario per distinct wind angle and speed, because
			// several leaks share each wind case. For example, 3 leaks over 8 wind cases give 24
			// scenarios but 8 wind simulations.
			if (!ventOnly)
			{
				// New ventilation cases are counted from the deduplicated list, so the message
				// reports how many wind simulations will actually be created.
				int numNewVentScenarios = ventSimulations.Count(s => { return !s.VentilationInProject; });
				int numNewScenarios = selectedScenarios.Count(s => { return s.Inflow != null && !s.InProject; });

				string messageText;
				if (numNewVentScenarios == 0)
				{
					messageText = numNewScenarios.ToString() + (SimulationType == AnalysisType.Dispersion ? " dispersion " : " fire ") + "simulations will be added to the project.";
				}
				else if (numNewScenarios == 0)
				{
					messageText = numNewVentScenarios.ToString() + " ventilation simulations will be added to the project.";
				}
				else
				{
					messageText = numNewVentScenarios.ToString() + " ventilation simulations and " + numNewScenarios.ToString() + (SimulationType == AnalysisType.Dispersion ? " dispersion " : " fire ") + "simulations will be added to the project.";
				}

				if (InsightApp.IssueYesNoQuestion(messageText + "\n\nContinue?", "Scenario Definition") != MessageBoxResult.Yes)
				{
					return;
				}
			}

			// Set before any simulation is added. SimulationSummary_IsVisibleChanged sets it back
			// to false.
			CFDProject.CurrentCFDProject.Scheduler.ManualDependency = true;

			// Wind simulations are created only for wind cases not yet in the project, each with
			// the selected HVAC inflows, then ordered by direction and then speed.
			List<WindSimulation> windSimulations = ventSimulations.Where(s => { return !s.VentilationInProject; }).Select(s => s.GetNewWindSimulation(SelectedHVAC)).ToList();
			windSimulations = windSimulations.OrderBy(s => s.WindDirection).ThenBy(s => s.WindSpeed.Value).ToList();
			
			windSimulations.ForEach(s => s.Visible = false);
			if (SimulationType == AnalysisType.Ventilation)
			{
				// Purpose index 1 tunes the settings for ventilation only and index 2 for
				// helidecks. Any other index keeps the defaults.
				if (purposeCombobox.SelectedIndex == 1)
				{
					windSimulations.ForEach(w => w.AdjustSettingsForVentilationOnly());
				}
				else if (purposeCombobox.SelectedIndex == 2)
				{
					windSimulations.ForEach(w => w.AdjustSettingsForHelideck());
				}
			}

			// For each batch the order is: add to the project list, write to the database, set
			// observable variables, then start if scheduling is checked.
			CFDProject.CurrentCFDProject.VentilationSimulations.AddRange(windSimulations);

			CFDSimulationWrapper.AddToDb(windSimulations.ToList<CFDSimulationWrapper>(), null);
			windSimulations.ForEach(s => s.SetObservableVariables());
			if (checkBoxSchedule.IsChecked == true)
			{
				windSimulations.ForEach(s => s.Start(null));
			}

			// Creates one dispersion or fire simulation per remaining scenario that has an inflow
			// and is not in the project.
			List<InflowSimulation> inflowSimulations = selectedScenarios.Where(s => { return !s.InProject && s.Inflow != null; }).Select(s => SimulationType == AnalysisType.Dispersion ? s.GetNewDispersionSimulation() : s.GetNewFireSimulation()).ToList();

			inflowSimulations.ForEach(s => s.SetDefaultName("", ""));
			inflowSimulations.ForEach(s => s.Visible = false);

			if (IsTransient && SimulationTime != null && SimulationTime.Value > 0)
			{
				foreach (InflowSimulation simulation in inflowSimulations)
				{
					simulation.Settings.TemporalDiscretization = TemporalDiscretization.SecondOrderImplicit;
					simulation.Settings.MaxTime = (float)SimulationTime.Value;
					// The maximum step is about one thirtieth of the run time, kept between 1 and
					// 60. For example, 600 gives 20, 10 gives 1 and 3600 gives 60.
					simulation.Settings.MaxTimeStep = Math.Min(Math.Max(0.0333333351f * simulation.Settings.MaxTime, 1f), 60f);
					simulation.Settings.SaveTimeIncrement = SaveTimeIncrement;
					simulation.Settings.SaveStepIncrement = SaveStepIncrement;
				}
			}

			if (SimulationType == AnalysisType.Dispersion)
			{
				CFDProject.CurrentCFDProject.InflowSimulations.AddRange(inflowSimulations);
			}
			else if (SimulationType == AnalysisType.Fire)
			{
				CFDProject.CurrentCFDProject.FireSimulations.AddRange(inflowSimulations.Select(w => w as FireSimulation));
			}

			CFDSimulationWrapper.AddToDb(inflowSimulations.ToList<CFDSimulationWrapper>(), null);
			if (checkBoxSchedule.IsChecked == true)
			{
				inflowSimulations.ForEach(s => s.Start(null));
			}

			// The reported count includes both the wind and the inflow simulations. Regenerating
			// at the end makes the new simulations show as in-project.
			InsightApp.NewPunchyNotificationWindow("Simulations Added", (windSimulations.Count + inflowSimulations.Count).ToString() + " simulations added to the project.", 2);
			Project.Current.NotifyDisplayObjectsChanged(true);

			inflowSimulations.ForEach(s => s.SetObservableVariables());

			Risk.RiskAnalysis.UpdateSimulationLists();

			GenerateData();
		}

		/// <summary>
		/// Unsubscribes so the selector cannot trigger another retry, restores the window, and
		/// repeats the add only if the level is now confirmed. The click handler does not read the
		/// null arguments.
		/// </summary>
		private void GroundLevelSelector_Closed(object sender, EventArgs e)
		{
			SiteGroundLevelSelector groundLevelSelector = sender as SiteGroundLevelSelector;
			groundLevelSelector.Closed -= GroundLevelSelector_Closed;

			Window.GetWindow(this).WindowState = WindowState.Normal;
			if (CFDProject.CurrentCFDProject.SiteConditions.GroundLevelConfirmed)
			{
				buttonAddToProject_Click(null, null);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void SimulationSummary_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Clears the flag set by the add action on every show or hide.
			CFDProject.CurrentCFDProject.Scheduler.ManualDependency = false;
		}

		/// <summary>
		/// Recomputes the totals and then raises the selection-dependent statistics.
		/// </summary>
		private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CalcOverallStats();
			NotifySelectionChanged();
		}

		private void NotifySelectionChanged()
		{
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalFrequencySelected");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalScenariosSelected");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentScenariosSelected");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentFrequencySelected");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TotalRiskSelected");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PercentRiskSelected");
		}

		/// <summary>
		/// Sets consequence weightings on the selected scenarios, or on all of them after
		/// confirmation. Method index 0 applies Consequence directly. Other indexes derive the
		/// value from each in-project dispersion simulation's maximum monitor value in
		/// SelectedRegion.
		/// </summary>
		private void buttonSetProperty_Click(object sender, RoutedEventArgs e)
		{
			if (AllScenarios == null || AllScenarios.Count == 0)
			{
				return;
			}
			else if (cboxConsequenceValueMethod.SelectedIndex != 0 && SelectedRegion == null)
			{
				InsightApp.IssueInfo("The selected method cannot be used as the project does not contain any monitor regions.", "Invalid Method");
				return;
			}

			List<ScenarioDefinition> selectedScenarios = SelectedScenarios;
			if (selectedScenarios.Count == 0)
			{
				if (InsightApp.IssueYesNoQuestion("No scenarios have been selected.\n\nApply property to all scenarios?", "Scenarios Editor") == MessageBoxResult.Yes)
				{
					selectedScenarios = AllScenarios.ToList();
				}
				else
				{
					return;
				}
			}

			if (cboxConsequenceValueMethod.SelectedIndex == 0)
			{
				selectedScenarios.ForEach(leak => { leak.Consequence = new ConsequenceWeighting(Consequence); });
			}
			else if (SelectedRegion != null)
			{
				Func<double, double> ScalingFunc = GetScalingFunc(cboxScalingMethod.SelectedIndex);

				bool meanScaledSelected = cboxScalingMethod.SelectedIndex == 0 || cboxScalingMethod.SelectedIndex == 3;
				bool dirScaledSelected = cboxScalingMethod.SelectedIndex == 1 || cboxScalingMethod.SelectedIndex == 4;

				// This list lines up index for index with selectedScenarios and holds nulls for
				// scenarios without a dispersion simulation.
				List<CFDSimulationWrapper> addedWrappers = selectedScenarios.Select(s => s.DispersionSimulationInProject).ToList<CFDSimulationWrapper>();

				// The method index minus one selects which dispersion data column is read.
				float?[] monitorMax = CFDSimulationWrapper.GetMonitorDataMax(addedWrappers.Where(w => w != null).ToList(), SelectedRegion, null, MonitorRegion.GetDispersionDataDbColumn(cboxConsequenceValueMethod.SelectedIndex - 1));

				// Only non-null wrappers were queried, so monitorIndex advances just for them. For
				// example, wrappers [A, null, B] give maxima [a, b], so scenario 0 gets a and
				// scenario 2 gets b. A missing maximum counts as 0.
				int monitorIndex = 0;
				for (int i = 0; i < addedWrappers.Count; i++)
				{
					if (addedWrappers[i] != null)
					{
						selectedScenarios[i].Consequence = new ConsequenceWeighting(ScalingFunc(monitorMax[monitorIndex].HasValue ? monitorMax[monitorIndex].Value : 0));
						monitorIndex++;
					}
				}
				// Scenarios not in the project have no data and are set to 0.
				selectedScenarios.Where(s => { return !s.InProject; }).ToList().ForEach(s => s.Consequence = new ConsequenceWeighting(0));

				if (meanScaledSelected)
				{
					// For the mean-scaled methods, the average is taken over in-project scenarios
					// that did not crash. For example, values 2, 4 and 6 average 4 and become 0.5,
					// 1 and 1.5 after rounding to dp.
					double avgScaledValue = selectedScenarios.Any(s => { return s.InProject && !s.SimulationCrashed; }) ? selectedScenarios.Where(s => { return s.InProject && !s.SimulationCrashed; }).Average(s => { return s.Consequence.Value; }) : 0;
					if (avgScaledValue > 0)
					{
						selectedScenarios.Where(s => { return s.InProject; }).ToList().ForEach(s => s.Consequence = new ConsequenceWeighting(Math.Round(s.Consequence.Value / avgScaledValue, dp)));
					}
				}
				else if (dirScaledSelected && ScalingReference > 0)
				{
					// For example, with cube-root scaling a reference of 8 becomes 2, so a maximum
					// of 27 scales to 3 and then to 1.5.
					double scalingReference = ScalingFunc(ScalingReference);
					selectedScenarios.Where(s => { return s.InProject; }).ToList().ForEach(s => s.Consequence = new ConsequenceWeighting(Math.Round(s.Consequence.Value / scalingReference, dp)));
				}
				
				// Applied last, so crashed in-project simulations end with weight 1 after any
				// normalization.
				selectedScenarios.Where(s => s.InProject && s.SimulationCrashed).ToList().ForEach(s => s.Consequence = new ConsequenceWeighting(1));
			}

			CalcOverallStats();
			NotifySelectionChanged();
			InsightApp.NewPunchyNotificationWindow("Risk Manager", "Consequence values set.", 2);
			// The totals are refreshed before the project is told that risk changed.
			CFDProject.CurrentCFDProject.HandleRiskChanged();
		}

		/// <summary>
		/// Indexes 0 and 1 take the cube root, and index 2 takes the cube root rounded to dp.
		/// Indexes 3 and 4 pass the value through, index 5 rounds it, and index 6 applies the
		/// cut-off. Any other index throws. For example, 27 becomes 3 under index 0. Indexes 2, 5
		/// and 6 get no mean or directional normalization.
		/// </summary>
		private Func<double, double> GetScalingFunc(int index)
		{			
			if (index == 0 || index == 1)
			{
				return v => Math.Pow(v, 1 / 3.0);
			}
			else if (index == 2)
			{
				return v => Math.Round(Math.Pow(v, 1 / 3.0), dp);	
			}
			else if (index == 3 || index == 4)
			{
				return v => v;
			}
			else if (index == 5)
			{
				return v => Math.Round(v, dp);
			}
			else if (index == 6)
			{
				return v => v > CutOffValue ? 1 : 0;
			}
			else
			{
				throw new NotImplementedException(index + " scaling function not recognized");
			}
		}

		/// <summary>
		/// Blocked when there are no scenarios or in demo mode. A null path from the dialog ends
		/// without exporting.
		/// </summary>
		private void buttonExport_Click(object sender, RoutedEventArgs e)
		{
			if (AllScenarios == null || AllScenarios.Count == 0)
			{
				InsightApp.IssueInfo("There are no scenarios to export.", "Export Information");
				return;
			}
			else if (AppViewModel.Current.InDemoMode)
			{
				InsightApp.IssueInfo("Data cannot be exported in demo mode.", "Demo Feature Limitation");
				return;
			}

			string filePath = Export.Export.ExportDialog(ExportFileTypes.Excel);

			if (filePath != null)
			{
				// With a risk analysis its summary is exported. Otherwise the current scenario
				// list is exported.
				if (RiskAnalysis != null)
				{
					CFDExport.ExportRiskSummary(filePath, RiskAnalysis, IsInternalVentilation);
				}
				else
				{
					CFDExport.ExportRiskScenarios(filePath, AllScenarios.ToList(), IsInternalVentilation);
				}
			}
		}

		/// <summary>
		/// Copies the selected scenarios, converted to simulation wrappers, into a new risk
		/// analysis. Its name is made unique against the project's existing analysis names.
		/// </summary>
		private void buttonCopy_Click(object sender, RoutedEventArgs e)
		{
			List<ScenarioDefinition> selectedScenarios = SelectedScenarios;
			if (AllScenarios == null || AllScenarios.Count == 0 || selectedScenarios.Count == 0)
			{
				InsightApp.IssueInfo("There are no scenarios selected to copy.", "Copy Information");
				return;
			}
			else if (AppViewModel.Current.InDemoMode)
			{
				InsightApp.IssueInfo("Data cannot be copied in demo mode.", "Demo Feature Limitation");
				return;
			}

			if (InsightApp.IssueYesNoQuestion("A copy of the risk data set will be made containing only the selected scenarios.\n\nContinue?", "Copy Risk Data") == MessageBoxResult.Yes)
			{
				List<CFDSimulationWrapper> newList = SelectedScenarios.Select(s => (CFDSimulationWrapper)s).ToList();
				string copyName = Utilities.MakeNameUnique(RiskAnalysis.Name + " Copy 01", CFDProject.CurrentCFDProject.RiskAnalyses.Select(r => r.Name).ToList(), true);
				
				RiskAnalysis.Copy(newList, copyName);
			}
		}

		/// <summary>
		/// Opens the HVAC popup and highlights the selected items. When the popup closes, the
		/// toggle button is unchecked and the highlights are cleared.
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
		/// Clears the highlight on every HVAC item in the project, not only on the selected ones.
		/// </summary>
		private void ClearHVACHighlights()
		{
			CFDProject.CurrentCFDProject.HVAC.ToList().ForEach(h => h.Highlighted = false);
		}

		/// <summary>
		/// Starts by clearing all highlights, so only the current selection stays highlighted.
		/// </summary>
		private void HighlightSelectedHVAC()
		{
			ClearHVACHighlights();

			if (listBoxHVAC.SelectedItems != null)
			{
				foreach (HVAC h in listBoxHVAC.SelectedItems)
				{
					h.Highlighted = true;
				}
			}
		}

		/// <summary>
		/// Builds the HVAC summary text and the button colour from the list selection.
		/// </summary>
		private void UpdateHVACText()
		{
			var listHVAC = listBoxHVAC;

			if (listHVAC != null && listHVAC.SelectedItems != null && listHVAC.SelectedItems.Count > 0)
			{
				if (listHVAC.SelectedItems.Count == listHVAC.Items.Count)
				{
					HVACText = "All HVAC";
				}
				else
				{
					StringBuilder sb = new StringBuilder();

					foreach (Inflow inf in listHVAC.SelectedItems)
					{
						sb.AppendFormat("{0}, ", inf.Name);
					}

					// For example, "A, B, " is trimmed to "A, B," and then TrimEnd removes the
					// comma, giving "A, B".
					HVACText = sb.ToString().Trim().TrimEnd(',');
				}

				buttonHVAC.Foreground = new SolidColorBrush(Colors.Black);

			}
			else
			{
				HVACText = "None";
				buttonHVAC.Foreground = new SolidColorBrush(Colors.Gray);
			}

			// Keeps the scene highlights in step with the selection while the popup is open.
			if (popupHVAC.IsOpen)
			{
				HighlightSelectedHVAC();
			}

			NotifyPropertyChanged.Raise(PropertyChanged, this, "HVACText");
		}

		/// <summary>
		/// Unselecting raises ListHVAC_SelectionChanged, which resets the text to "None".
		/// </summary>
		private void btnClearHVAC_Click(object sender, RoutedEventArgs e)
		{
			listBoxHVAC.UnselectAll();			
		}

		/// <summary>
		/// Closes the sender only when it is a Popup. Any other sender is ignored.
		/// </summary>
		private void popup_Click(object sender, RoutedEventArgs e)
		{
			var popup = sender as System.Windows.Controls.Primitives.Popup;
			if (popup != null)
			{
				popup.IsOpen = false;
			}
		}		
	}
}
