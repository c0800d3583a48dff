using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MoreLinq;

namespace Insight.CFD
{
    /// <summary>
    /// Settings for a CFD calculation. Use this class to specify solver settings and HVAC building parameters.
    /// </summary>
    [Serializable]
    public class CFDSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The class is [Serializable], so every field without NonSerialized is saved under its
        /// field name. Renaming a field, including adpationType, stops data saved under the old
        /// name from loading. Fields with no initializer, like this one, start at the enum's zero
        /// value.
        /// </summary>
        private LinearSolver solver;

        private LinearSolver pressureLinearSolver = LinearSolver.SIP;

        /// <summary>
        /// The solver to use when solving linear simultaneous equations which the CFD solver produces.
        /// </summary>
        [Category("Solution")]
        [DisplayName(@"Linear Solver")]
        public LinearSolver Solver
        {
            get { return solver; }
            // Like most settings here, this setter raises no change notification. Only the
            // transient, saving and adaption-factor setters do.
            set { solver = value; }
        }

        /// <summary>
        /// The solver to use when solving the linear simultaneous equations which the pressure correction method produces.
        /// </summary>
        [Category("Solution")]
        [DisplayName(@"Linear Solver (Pressure)")]
        public LinearSolver PressureLinearSolver
        {
            get { return pressureLinearSolver; }
            set { pressureLinearSolver = value; }
        }

        private TemporalDiscretization temporalDiscretization = TemporalDiscretization.FirstOrderImplicit;

        /// <summary>
        /// The time integration scheme to use when performing transient calculations.
        /// </summary>
        [Category("Solution")]
        [DisplayName(@"Temporal Discretization")]
        public TemporalDiscretization TemporalDiscretization
        {
            get { return temporalDiscretization; }
            set { temporalDiscretization = value; }
        }

        private ConvectionScheme convectionScheme = ConvectionScheme.UMIST;

        /// <summary>
        /// The convection scheme to use.
        /// </summary>
        [Category("Solution")]
        [DisplayName(@"Convection Scheme")]
        public ConvectionScheme ConvectionScheme
        {
            get { return convectionScheme; }
            set { convectionScheme = value; }
        }

        private BuoyancyModel buoyancyModel;

        /// <summary>
        /// The type of buoyancy model to use.
        /// </summary>
        [Category("Solution")]
        [DisplayName(@"Buoyancy Model")]
        public BuoyancyModel BuoyancyModel
        {
            get { return buoyancyModel; }
            set { buoyancyModel = value; }
        }

        private CombustionModels combustionModel;

        /// <summary>
        /// The type of combustion model to use.
        /// </summary>
        [Category("Physical Models")]
        [DisplayName(@"Combustion")]
        public CombustionModels CombustionModel
        {
            get { return combustionModel; }
            set { combustionModel = value; }
        }

        private RadiationModels radiationModel;

        /// <summary>
        /// The type of radiation model to use.
        /// </summary>
        [Category("Physical Models")]
        [DisplayName(@"Radiation")]
        public RadiationModels RadiationModel
        {
            get { return radiationModel; }
            set { radiationModel = value; }
        }

        private SpectralModels spectralModel;

        /// <summary>
        /// The spectral model to use when calculating thermal radiation.
        /// </summary>
        [Category("Physical Models")]
        [DisplayName(@"Spectral")]
        public SpectralModels SpectralModel
        {
            get { return spectralModel; }
            set { spectralModel = value; }
        }

        private SootModels sootModel;

        /// <summary>
        /// The type of soot production model to use.
        /// </summary>
        [Category("Physical Models")]
        [DisplayName(@"Soot")]
        public SootModels SootModel
        {
            get { return sootModel; }
            set { sootModel = value; }
        }

        /// <summary>
        /// No setter in this group checks the 0 to 1 range stated in the summaries; values outside
        /// it are stored as given.
        /// </summary>
        private float underRelaxationFactor = 0.6f;

        /// <summary>
        /// Under-relaxation for field values (velocity, energy) which have a large magnitude. This should be in the
        /// range of 0.0 to 1.0, where 0.7 to 1.0 is no relaxation and small values mean strong relaxation required for
        /// convergence.
        /// </summary>
        [Category("Under-Relaxation Factors")]
        [DisplayName(@"General")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        public float UnderRelaxationFactor
        {
            get { return underRelaxationFactor; }
            set { underRelaxationFactor = value; }
        }

        private float underRelaxationFactorTurbulence = 0.4f;

        /// <summary>
        /// Under-relaxation for field values (turbulence) which have a large magnitude. This should be in the
        /// range of 0.0 to 1.0, where 0.7-1.0 is no relaxation and small values mean strong relaxation required for
        /// convergence.
        /// </summary>
        [Category("Under-Relaxation Factors")]
        [DisplayName("Turbulence")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(3)]
        public float UnderRelaxationFactorTurbulence
        {
            get { return underRelaxationFactorTurbulence; }
            set { underRelaxationFactorTurbulence = value; }
        }

        /// <summary>
        /// PropertyOrder 2 places Pressure second in the grid, between General (1) and Turbulence
        /// (3), regardless of declaration order.
        /// </summary>
        private float underRelaxationFactorPressure = 0.2f;

        /// <summary>
        /// Under-relaxation for field values (pressure) which have a large magnitude. This should be in the
        /// range of 0.0 to 1.0, where 0.7 to 1.0 is no relaxation and small values mean strong relaxation required for
        /// convergence.
        /// </summary>
        [Category("Under-Relaxation Factors")]
        [DisplayName("Pressure")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
        public float UnderRelaxationFactorPressure
        {
            get { return underRelaxationFactorPressure; }
            set { underRelaxationFactorPressure = value; }
        }

        private float underRelaxationFactorSoot = 0.5f;

        /// <summary>
        /// Under-relaxation for field values (soot) which have a large magnitude. This should be in the
        /// range of 0.0 to 1.0, where 0.7 to 1.0 is no relaxation and small values mean strong relaxation required for
        /// convergence.
        /// </summary>
        [Category("Under-Relaxation Factors")]
        [DisplayName("Soot")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        public float UnderRelaxationFactorSoot
        {
            get { return underRelaxationFactorSoot; }
            set { underRelaxationFactorSoot = value; }
        }

        private float underRelaxationFactorEnthalpy = 0.25f;

        /// <summary>
        /// Under-relaxation for field values (combustion, soot production sources) which have a large magnitude. This
        /// should be in the range of 0.0 to 1.0, where 0.7 to 1.0 is no relaxation and small values mean strong
        /// relaxation required for convergence.
        /// </summary>
        [Category("Under-Relaxation Factors")]
        [DisplayName("Enthalpy (for Combustion)")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(5)]
        public float UnderRelaxationFactorEnthalpy
        {
            get { return underRelaxationFactorEnthalpy; }
            set { underRelaxationFactorEnthalpy = value; }
        }

        /// <summary>
        /// Grid groups are matched by exact category text, so this property and BuoyancyOption form
        /// a group of their own, apart from "Physical Models".
        /// </summary>
        private TurbulenceModels turbulenceModel = TurbulenceModels.SST;

        /// <summary>
        /// The turbulence model to use.
        /// </summary>
        [Category("Phsycial Models")]
        [DisplayName(@"Turbulence")]
        public TurbulenceModels TurbulenceModel
        {
            get { return turbulenceModel; }
            set { turbulenceModel = value; }
        }

        private BuoyancyTurbulence buoyancyOption;

        /// <summary>
        /// The method for calculating turbulence production from gravity and density gradients.
        /// </summary>
        [Category("Phsycial Models")]
        [DisplayName(@"Buoyancy Turbulence Production")]
        public BuoyancyTurbulence BuoyancyOption
        {
            get { return buoyancyOption; }
            set { buoyancyOption = value; }
        }

        /// <summary>
        /// Min defaults to 0 and max to 1. Nothing here keeps the minimum at or below the maximum.
        /// </summary>
        private int minOuterIterations;

        /// <summary>
        /// The minimum number of iterations per time step (if solving a transient simulation). Set to 1 for steady-state
        /// calculations.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Min Outer Iterations")]
        public int MinOuterIterations
        {
            get { return minOuterIterations; }
            set { minOuterIterations = value; }
        }

        private int maxOuterIterations = 1;

        /// <summary>
        /// The maximum number of iterations per time step (if solving a transient simulation). Set to 1 for steady-state
        /// calculations.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Max Outer Iterations")]
        public int MaxOuterIterations
        {
            get { return maxOuterIterations; }
            set { maxOuterIterations = value; }
        }

        private int maxLinearSolverIterations = 1;

        /// <summary>
        /// The maximum number of iterations to allow the linear solver to perform per general solver iteration. Set to 1 for an
        /// uncoupled segregated method or larger for a coupled method.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Max Linear Solver Iterations")]
        public int MaxLinearSolverIterations
        {
            get { return maxLinearSolverIterations; }
            set { maxLinearSolverIterations = value; }
        }

        private int maxLinearSolverIterationsPressure = 3;

        /// <summary>
        /// The maximum number of iterations to allow the linear solver to perform per general solver iteration for the pressure correction
        /// linear equations specifically (typically higher than for other quantities).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Max Linear Solver Iterations (Pressure)")]
        public int MaxLinearSolverIterationsPressure
        {
            get { return maxLinearSolverIterationsPressure; }
            set { maxLinearSolverIterationsPressure = value; }
        }

        private int pressureCorrectionLoops = 1;

        /// <summary>
        /// The number of times the pressure correction equation should be solved per iteration. Set to 1
        /// to enable the Pressure Implicit with Splitting of Operators (PISO) method, or a larger
        /// number to allow the pressure field to equilibrate within a single iteration.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Pressure Correction Loops")]
        public int PressureCorrectionLoops
        {
            get
            {
                // Values below 1 are raised to 1 here on read and written back to the field, so a
                // stored 0 or negative count reads as 1 from then on. The setter stores whatever
                // it is given, so the clamp only takes effect once the value is read.
                if (pressureCorrectionLoops < 1)
                {
                    pressureCorrectionLoops = 1;
                }
                return pressureCorrectionLoops;
            }
            set { pressureCorrectionLoops = value; }
        }

        private bool solveMomentum = true;

        /// <summary>
        /// Choose whether to solve momentum equations (i.e. velocity U, V and W).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solve Momentum")]
        public bool SolveMomentum
        {
            get { return solveMomentum; }
            set { solveMomentum = value; }
        }

        private bool solveContinuity = true;

        /// <summary>
        /// Choose whether to solve continuity equation (i.e. pressure field P).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solve Continuity")]
        public bool SolveContinuity
        {
            get { return solveContinuity; }
            set { solveContinuity = value; }
        }

        private bool solveTurbulence = true;

        /// <summary>
        /// Choose whether to solve turbulent fluid flow equations (i.e. dissipation, turbulent 
        /// kinetic energy and fluid viscosity).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solve Turbulence")]
        public bool SolveTurbulence
        {
            get { return solveTurbulence; }
            set { solveTurbulence = value; }
        }

        private bool solveEnergy = true;

        /// <summary>
        /// Choose whether to solve energy equation (i.e. fluid enthalpy).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solve Energy")]
        public bool SolveEnergy
        {
            get { return solveEnergy; }
            set { solveEnergy = value; }
        }

        private bool solveMassfraction = true;

        /// <summary>
        /// Choose whether to solve species mass fraction equations. These are required even if no combustion
        /// is taking place in simulation as they continue to model concentrations of species in space.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solve Mass Fraction")]
        public bool SolveMassfraction
        {
            get { return solveMassfraction; }
            set { solveMassfraction = value; }
        }

        private int massFractionIterationExtension;

        /// <summary>
        /// Allows the simulation to continue solving for extra iterations after other fields have
        /// converged. This can be useful if fluid species concentration contours are "square" for example.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Mass Fraction Iteration Extension")]
        public int MassFractionIterationExtension
        {
            get { return massFractionIterationExtension; }
            set { massFractionIterationExtension = value; }
        }

        private bool solveCombustion;

        /// <summary>
        /// Choose whether to solve combustion (can only be chosen if a reaction is specified).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solve Combustion")]
        public bool SolveCombustion
        {
            get { return solveCombustion; }
            set { solveCombustion = value; }
        }

        private bool solveRadiation;

        /// <summary>
        /// Choose whether to solve thermal radiation (not applicable if a radiation model is not supplied).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solve Radiation")]
        public bool SolveRadiation
        {
            get { return solveRadiation; }
            set { solveRadiation = value; }
        }

        private bool solveSoot;

        /// <summary>
        /// Choose whether to solve soot production (not applicable if a soot model is not supplied).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solve Soot")]
        public bool SolveSoot
        {
            get { return solveSoot; }
            set { solveSoot = value; }
        }

        /// <summary>
        /// The residual value at which the simulation should be regarded as
        /// converged and the solver would terminate. If this is the only condition, a value of 1E-3 or though of as a rule of thumb, but in general smaller
        /// values should give better results (depending on the expect precision of results) but require more iterations to obtain. Set to 0 to never stop.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Convergence Residual")]
        public float ConvergenceResidual
        {
            get { return convergenceResidual; }
            set { convergenceResidual = value; }
        }

        /// <summary>
        /// Default of 1E-4. Per the summary above, 0 means the run never stops on residual alone.
        /// </summary>
        private float convergenceResidual = 0.0001f;
        private float solverRelativeTolerance = 0.01f;

        /// <summary>
        /// The residual value at which the inner iterations of the linear matrix solver 
        /// (1E-1 to 1E-5 is a reasonable range) can terminate.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Solver Relative Tolerance")]
        public float SolverRelativeTolerance
        {
            get { return solverRelativeTolerance; }
            set { solverRelativeTolerance = value; }
        }

        private bool smoothInitialConditions = true;

        /// <summary>
        /// Choose whether to perform an extra smoothing step after fields have been mapped onto the
        /// new CFD topology (e.g. after adaption).
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Smooth Initial Conditions")]
        public bool SmoothInitialConditions
        {
            get { return smoothInitialConditions; }
            set { smoothInitialConditions = value; }
        }

        private Fluid fluid = Fluid.Air;

        /// <summary>
        /// The fluid to use in the simulation.
        /// </summary>
        [Category(@"Physical Models")]
        [DisplayName(@"Fluid")]
        public Fluid Fluid
        {
            get { return fluid; }
            set { fluid = value; }
        }

        private Reaction reaction;

        /// <summary>
        /// The reaction definition to use if the combustion model is activated.
        /// You should also set the species and initial mass fractions of the relevant
        /// fuels/oxidants/products in the definition of your Volumes.
        /// </summary>
        [Category(@"Physical Models")]
        [DisplayName(@"Reaction")]
        public Reaction Reaction
        {
            get { return reaction; }
            set { reaction = value; }
        }

        private GlobalResidualMethod residualMethod = GlobalResidualMethod.L2Norm;

        /// <summary>
        /// Method to calculate the global residual taking the residual from each cell into account. Root mean squared
        /// gives more weight to areas with very high residuals and is the default.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Residual Method")]
        public GlobalResidualMethod ResidualMethod
        {
            get { return residualMethod; }
            set { residualMethod = value; }
        }

        /// <summary>
        /// Not serialized, so a deserialized copy reads null here until the node is set again.
        /// Browsable(false) keeps it out of the property grid.
        /// </summary>
        [NonSerialized]
        private Octrees.CFDNode referencePressureNode = null;

        /// <summary>
        /// The location at which pressure is set to zero. This is only used internally at the moment -
        /// users can set this indirectly by using the 'set a pressure in a cell/volume'.
        /// </summary>
        [Category(@"Setup")]
        [DisplayName(@"Reference Pressure Location")]
        [Browsable(false)]
        internal Octrees.CFDNode ReferencePressureNode
        {
            get { return referencePressureNode; }
            set { referencePressureNode = value; }
        }

        private bool calcAgeOfAir;

        /// <summary>
        /// Determines whether the "age of air" scalar should be calculated.
        /// This flag is set by the AgeOfAir utility if the ventilation
        /// efficiency-related outputs and analysis in the results interface is required.
        /// </summary>
        [Category(@"Solution")]
        [DisplayName(@"Calc Age of Air")]
        public bool CalcAgeOfAir
        {
            get { return calcAgeOfAir; }
            set { calcAgeOfAir = value; }
        }

        #region Time settings

        /// <summary>
        /// Maximum number of time steps to simulate if temporal discretization scheme
        /// is set to a transient setting.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Max Number of Time Steps")]
        public int NumTimeSteps
        {
            // In steady mode this always reads as 1, whatever was stored. The setter still keeps
            // the stored count, so switching back to a transient scheme brings it back.
            get { return temporalDiscretization == TemporalDiscretization.Steady ? 1 : numTimeSteps; }
            set { numTimeSteps = value; }
        }

        private int numTimeSteps = 1000;

        /// <summary>
        /// The time increment size is active if the temporal discretization is set
        /// to a transient setting.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Time Step")]
        public float TimeStep
        {
            // In steady mode the step reads as 0 while the stored step is kept. A float ratio
            // formed with it, such as MaxTime / TimeStep, then gives infinity rather than an
            // exception.
            get { return temporalDiscretization == TemporalDiscretization.Steady ? 0 : timeStep; }
            set
            {
                timeStep = value;
                // Raised after the field is stored so listeners read the new value. In steady mode
                // listeners are told of a change even though the getter still reports 0.
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(TimeStep));
            }
        }

        private float timeStep = 0.01f;

        /// <summary>
        /// Maximum time step size that can be used in an adaptive time stepping
        /// strategy.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Max Time Step")]
        public float MaxTimeStep
        {
            get { return maxTimeStep; }
            set
            {
                maxTimeStep = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(MaxTimeStep));
            }
        }

        private float maxTimeStep = 2f;

        /// <summary>
        /// Ratio by which the time step size may increase in an adaptive time stepping
        /// strategy.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Time Step Increase Ratio")]
        public float TimeStepIncreaseRatio
        {
            get { return timeStepIncreaseRatio; }
            set
            {
                timeStepIncreaseRatio = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(TimeStepIncreaseRatio));
            }
        }

        /// <summary>
        /// From the default 0.01 s, growing by the full 1.15 each step reaches the 2 s cap after
        /// about 38 steps (0.01 * 1.15^38 ≈ 2.0).
        /// </summary>
        private float timeStepIncreaseRatio = 1.15f;

        /// <summary>
        /// Maximum time that the simulation should run for.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Maximum Time")]
        public float MaxTime
        {
            get { return maxTime; }
            set
            {
                maxTime = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(MaxTime));
            }
        }

        /// <summary>
        /// At the default fixed step of 0.01 s, the 1000-step limit covers 10 s. That makes
        /// NumTimeSteps, not MaxTime, the tighter of the two defaults.
        /// </summary>
        private float maxTime = 100f;


        /// <summary>
        /// Enable or disable the saving of transient simulation data after every user-specified
        /// time increment.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Save Transient Data")]
        public bool SaveTransientData
        {
            get { return saveTransientData; }
            set
            {
                saveTransientData = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SaveTransientData));
            }
        }

        private bool saveTransientData = true;

        /// <summary>
        /// Save transient results data after this many seconds of computed time. Only used
        /// by the launcher if the launcher is used to generate the input.xml configuration
        /// file used by the Veloce or Echo backend. Overrides the settings
        /// that are set below.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Save Transient Data Time Increment")]
        public float SaveTimeIncrement
        {
            get { return saveTimeIncrement; }
            set
            {
                saveTimeIncrement = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SaveTimeIncrement));
            }
        }

        /// <summary>
        /// With the default 0.01 s step, saving every 1 s of computed time means one save per 100
        /// steps. A value of 0 hands the choice to SaveStepIncrement.
        /// </summary>
        private float saveTimeIncrement = 1f;

        /// <summary>
        /// Save transient results data after this many time steps. This is used
        /// by the launcher only if the SaveTimeIncrement is set to zero.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Save Transient Data Step Increment")]
        public float SaveStepIncrement
        {
            get { return saveStepIncrement; }
            set
            {
                saveStepIncrement = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SaveStepIncrement));
            }
        }

        /// <summary>
        /// Counts steps although stored as a float. When it applies, the default of 10 means a save
        /// every tenth step.
        /// </summary>
        private float saveStepIncrement = 10f;

        /// <summary>
        /// List of simulation scalars to save transient data of.
        /// </summary>
        [Category(@"Transient Settings")]
        [DisplayName(@"Saved Scalars")]
        public List<Scalar> TransientSaveScalars
        {
            get { return transientSaveScalars; }
            set
            {
                transientSaveScalars = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(TransientSaveScalars));
            }
        }

        /// <summary>
        /// Starts null, unlike AdaptionCriteria, so readers must allow for a missing list;
        /// CopyTransientSettingsFrom checks for it.
        /// </summary>
        private List<Scalar> transientSaveScalars;

        #endregion Time settings

        #region Adaption variables

        /// <summary>
        /// Type of mesh adaption to perform during a simulation.
        /// </summary>
        private AdaptionType adpationType;

        [Category(@"Mesh Adapation")]
        [DisplayName(@"Adaption Type")]
        public AdaptionType AdaptionType
        {
            get { return adpationType; }
            set { adpationType = value; }
        }

        /// <summary>
        /// Number of iterations between adaption steps.
        /// </summary>
        [Category(@"Mesh Adapation")]
        [DisplayName(@"Adaption Frequency")]
        public int AdaptionFrequency
        {
            get { return adpationFrequency; }
            set { adpationFrequency = value; }
        }

        /// <summary>
        /// With the defaults, adaption spans iterations 0 to 200 at 25 iterations apart, which is
        /// about eight passes.
        /// </summary>
        private int adpationFrequency = 25;

        /// <summary>
        /// The iteration number at which adaption should switched on.
        /// </summary>
        [Category(@"Mesh Adapation")]
        [DisplayName(@"First Adpation")]
        public int FirstAdaption
        {
            get { return firstAdaption; }
            set { firstAdaption = value; }
        }

        private int firstAdaption;

        /// <summary>
        /// The iteration number at which adaption should subsequently be switched off.
        /// </summary>
        [Category(@"Mesh Adapation")]
        [DisplayName(@"Last Adpation")]
        public int LastAdaption
        {
            get { return lastAdaption; }
            set { lastAdaption = value; }
        }

        private int lastAdaption = 200;

        /// <summary>
        /// The factor by which cell faces are merged to create coarser cells.
        /// This must be smaller than the DivideFactor. (Normalized with respect to LengthNormalization).
        /// </summary>
        [Category(@"Mesh Adapation")]
        [DisplayName(@"Default Merge Factor")]
        public float MergeFactor
        {
            get { return mergeFactor; }
            set
            {
                mergeFactor = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(MergeFactor));
            }
        }

        /// <summary>
        /// Both factors are scaled by LengthNormalizationFactor, whose default of 1 leaves them
        /// unchanged. The defaults keep merge (0.05) below divide (0.2).
        /// </summary>
        private float mergeFactor = 0.05f;

        /// <summary>
        /// The factor by which cell faces are divided to create more cells.
        /// This must be larger than the MergeFactor  (Normalized with respect to LengthNormalization)..
        /// </summary>
        [Category(@"Mesh Adapation")]
        [DisplayName(@"Default Divide Factor")]
        public float DivideFactor
        {
            get { return divideFactor; }
            set
            {
                divideFactor = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(DivideFactor));
            }
        }

        private float divideFactor = 0.2f;

        /// <summary>
        /// A factor to normalize the merge and divide factors with respect to
        /// the physical size of the room.
        /// </summary>
        [Category(@"Mesh Adapation")]
        [DisplayName(@"Default Length Normalization Factor")]
        public float LengthNormalizationFactor
        {
            get { return lengthNormalizationFactor; }
            set
            {
                lengthNormalizationFactor = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(LengthNormalizationFactor));
            }
        }

        private float lengthNormalizationFactor = 1f;

        /// <summary>
        /// List of gradient adaption criteria specifications enabled for this simulation. The
        /// adaption criteria will further refine the mesh based on  gradients in these
        /// quantities.
        /// </summary>
        [Category(@"Mesh Adapation")]
        [DisplayName(@"Criteria")]
        public List<AdaptionCriterion> AdaptionCriteria
        {
            get { return adaptionCriteria; }
            set { adaptionCriteria = value; }
        }

        /// <summary>
        /// Starts empty so SetAdaptionFactors can enumerate it. The setter accepts null, after
        /// which the overwrite branch of SetAdaptionFactors throws on the null list.
        /// </summary>
        private List<AdaptionCriterion> adaptionCriteria = new List<AdaptionCriterion>();

        /// <summary>
        /// Its category text differs from "Mesh Adapation", so this shows in a separate group from
        /// the other adaption settings.
        /// </summary>
        private bool adaptOnHVAC;

        /// <summary>
        /// Add the HVAC-related scalars (velocity, age of air, scalars) to
        /// the list of quantities which should be refined based on their gradients.
        /// </summary>
        [Category(@"Custom Mesh Adapation")]
        [DisplayName(@"Adaption Scalars (Custom)")]
        public bool AdaptOnHVAC
        {
            get { return adaptOnHVAC; }
            set { adaptOnHVAC = value; }
        }

        /// <summary>
        /// A plain field rather than a property, so the property grid does not list it.
        /// </summary>
        internal List<Scalar> adaptionScalars = new List<Scalar>();

        #endregion //Adaption variables

        #region Archiving variables

        /// <summary>
        /// If a solution archive is in use, this determines (secs) how often should the simulation
        /// be saved and placed into sleep mode.
        /// </summary>
        [Category(@"Simulation Archiving")]
        [DisplayName("Time to Sleep State (secs)")]
        public int TimeToSleep
        {
            get { return timeToSleep; }
            set { timeToSleep = value; }
        }

        /// <summary>
        /// The default of 300 s is five minutes.
        /// </summary>
        private int timeToSleep = 300;

        #endregion //Archiving variables

        #region Helper methods


        /// <summary>
        /// Set the timestep by entering the largest expected velocity (to maintain a reasonable Courant number).
        /// This is the post-CFS-v2017 way of setting a reasonable timestep.
        /// </summary>
        /// <remarks> 
        /// adapted from here https://stackoverflow.com/questions/4370402/calculating-courant-number
        /// </remarks>
        /// <param name="U">Maximum velocity of fluid</param>
        /// <param name="L">Largest expected cell size.</param>
        /// <param name="Co">Courant number, further from 0 tends to increase instability.</param>
        public void SetTimestepFromCourantNumber(double U, double L, double Co = 1.0)
        {
            // Step = Co * L / U, in seconds when U is in m/s and L in m. Example: U = 0.5, L =
            // 0.1, Co = 1 gives 0.2 s, and Co = 0.5 gives 0.1 s. A U of 0 gives infinity (NaN if
            // Co * L is also 0), which Convert.ToSingle keeps. Signs are not checked, so a
            // negative U gives a negative step. The result goes through the TimeStep setter and so
            // raises a change notification.
            TimeStep = Convert.ToSingle(Co * L / U);
        }

        /// <summary>
        /// Copies only the transient and saving settings. Solver, model, relaxation and adaption
        /// settings on this object are left as they are.
        /// </summary>
        internal void CopyTransientSettingsFrom(CFDSettings another)
        {
            TemporalDiscretization = another.TemporalDiscretization;

            // This reads the source through its getter, so a steady source yields 1 here and 0 for
            // TimeStep below. Those values replace this object's stored transient values rather
            // than leaving them untouched.
            NumTimeSteps = another.NumTimeSteps;
            
            // Each setter from here through SaveStepIncrement raises its own change notification,
            // so one copy produces several events.
            TimeStep = another.TimeStep;
            MaxTimeStep = another.MaxTimeStep;
            TimeStepIncreaseRatio = another.TimeStepIncreaseRatio;
            MaxTime = another.MaxTime;

            SaveTransientData = another.SaveTransientData;
            SaveTimeIncrement = another.SaveTimeIncrement;
            SaveStepIncrement = another.SaveStepIncrement;
            // A null source list leaves this object's list as it was instead of clearing it. The
            // copy is a new list, so adding or removing entries on either side does not affect the
            // other, though both hold the same elements.
            if (another.TransientSaveScalars != null)
            {
                TransientSaveScalars = new List<Scalar>(another.TransientSaveScalars);
            }
        }

        /// <summary>
        /// Only these five models count. A newly added model is treated as not being one of them
        /// until it is listed here.
        /// </summary>
        internal bool HasReynoldsStressModel()
        {
            return TurbulenceModel == TurbulenceModels.LRRIP ||
                   TurbulenceModel == TurbulenceModels.LRRIPOmega ||
                   TurbulenceModel == TurbulenceModels.LRRQI ||
                   TurbulenceModel == TurbulenceModels.SSG ||
                   TurbulenceModel == TurbulenceModels.BSL;
        }

        /// <summary>
        /// The two values are applied as given, and keeping MergeFactor below DivideFactor is left
        /// to the caller. The parameters share names with the fields, so the assignments below go
        /// through the properties and raise notifications.
        /// </summary>
        internal void SetAdaptionFactors(float divideFactor, float mergeFactor, bool overwrite)
        {
            DivideFactor = divideFactor;
            MergeFactor = mergeFactor;

            // Without overwrite, only the defaults change and existing criteria keep their own
            // factors. With it, only criteria that are GradientAdaptionCriterion take the new
            // values; other kinds are skipped. The Where filter means the as cast never yields
            // null.
            if (overwrite)
            {
                AdaptionCriteria.Where( c=> c is GradientAdaptionCriterion).Select( c=> c as GradientAdaptionCriterion).ToList().ForEach(
                    c=>
                    {
                        c.DivideFactor = divideFactor;
                        c.MergeFactor = mergeFactor;
                    });
            }
        }

        #endregion //Helper methods
        #region Events
        /// <summary>
        /// The event's backing delegate is kept out of serialization, so subscribers such as
        /// editing views are not written with the settings and need not be serializable. A
        /// deserialized copy starts with no subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion //Events

    }


}
