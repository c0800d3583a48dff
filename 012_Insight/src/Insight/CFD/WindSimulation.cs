/*
 * Sets up a steady external-wind CFD case. Wind speed, direction, reference height and surface
 * roughness drive the inlet, the ground wall and the initial fields, and static factories supply
 * the standard solver and meshing settings. Constructors assign the wind values through the
 * notifying properties, build a CFDSimulation around the object, and finish with UpdateRisk.
 * UpdateRisk reads probabilities from the project's wind rose and then updates the fire and inflow
 * simulations linked to this one. Boundary and initial conditions put the inlet on the -i face
 * with velocity along +i, while DomainAngleFromX turns the domain from the wind angle.
 * Uninitialize rebuilds settings from the factories and reapplies the helideck or ventilation-only
 * adjustments recorded by two flags that are also serialized.
 */
using devDept.Geometry;
using Insight.CFD.FlowProfiles;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.UserInterface;
using Insight.Common.Units;
using Insight.UserInterface.Custom_Editors;
using Insight.Risk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Insight.Common;
using System.Runtime.Serialization;

namespace Insight.CFD
{
	/// <summary> 
	/// This is a wrapper class for a CFD simulation that includes wind at a particular direction and speed.
	/// It adds the properties and logic required for 'External Ventilation' simulations, i.e. wind only.
	/// </summary>
	[Serializable]
	[DisplayName("External Ventilation Simulation")]
	public class WindSimulation : CFDSimulationWrapper, INotifyPropertyChanged, ISerializable
	{

		#region Fields

		/// <summary>
		/// Defaults are 1 m/s wind, a reference height of 10 and a roughness of 0.01. Constructors
		/// and deserialization fall back to the same 10 and 0.01 when no value is given.
		/// </summary>
		private Speed windSpeed = new Speed(1, VelocityUnit.metersPerSecond, 2);
		private LengthPoint referenceHeight = new LengthPoint(10);
		private LengthPoint surfaceRoughness = new LengthPoint(0.01);

		/// <summary> True if any solver settings were adjusted for helideck analysis. </summary>
		internal bool helideckSettings;

		/// <summary> True if order solver settings were adjusted for ventilation-only analysis. </summary>
		internal bool ventilationOnlySettings;

		/// <summary>
		/// Angle counter-clockwise from +X. It stays 0 until a constructor or deserialization
		/// assigns it.
		/// </summary>
		private double windDirection;

		/// <summary>
		/// Only the main constructor sets this. GetObjectData does not write it, so a deserialized
		/// instance keeps this ABL initializer. It selects the inlet profile and which U and
		/// turbulence initial conditions are added.
		/// </summary>
		InletProfile inletProfile = InletProfile.ABL;

		/// <summary>
		/// Each call to the factory returns a new object, so each instance owns its settings and
		/// the AdjustSettingsFor methods can change them in place.
		/// </summary>
		private CFDSettings settings = StandardWindSimulationSettings();
		
		private CFDOctreeSettings octreeSettings = StandardWindSimulationOctreeSettings();
		
		/// <summary>
		/// These three values are computed only in UpdateRisk; the Risk Analysis properties expose
		/// them read-only.
		/// </summary>
		private Probability probability;

		private WindProbability windDirectionProbability;

		public Probability windSpeedProbability;

		#endregion

		#region Properties

		/// <summary>
		/// The setter discards its value, so the name always comes from SimulationName through
		/// ToString.
		/// </summary>
		[Browsable(false)]
		public string Name { get { return ToString(); } set { } }


		/// <summary> Sets/gets the wind speed. </summary>
		[Category("Wind Conditions")]
		[DisplayName("Wind Speed"), Description("The wind speed.")]
		[ReadOnly(true)]
		public virtual Speed WindSpeed
		{
			get { return windSpeed; }
			set
			{
				// Also raises WindSimulationName, although SimulationName itself is recomputed
				// only by SetDefaultName.
				windSpeed = value;
				NotifyChanged("WindSpeed");
				NotifyChanged("WindSimulationName");
				IsUpToDate = false;
			}
		}

		/// <summary> Sets/gets the reference height at which WindSpeed was measured. </summary>
		[Category("Wind Conditions")]
		[DisplayName("Reference Height"), Description("The height of the reference wind speed.")]
		[ReadOnly(true)]
		public virtual LengthPoint ReferenceHeight
		{
			get { return referenceHeight; }
			set
			{
				referenceHeight = value;
				NotifyChanged("ReferenceHeight");
				IsUpToDate = false;
			}
		}


		/// <summary> Sets/gets the surface roughness for the terrain.  This is usually denoted by 'z0' in the ABL literature. </summary>
		[Category("Wind Conditions")]
		[DisplayName("Surface Roughness"), Description("The surface roughness, usually denoted by 'z0' in the ABL literature.")]
		[ReadOnly(true)]
		public virtual LengthPoint SurfaceRoughness
		{
			get { return surfaceRoughness; }
			set
			{
				surfaceRoughness = value;
				NotifyChanged("SurfaceRoughness");
				IsUpToDate = false;
			}
		}

		/// <summary> 
		/// Sets/gets the wind direction, measured positive counter-clockwise from +X, 
		/// so that a positive direction indicates wind BLOWING from the +X boundary to the -X boundary of the CFD domain.
		/// </summary>
		[Browsable(false)]
		public double WindDirection
		{
			get { return windDirection; }
			set
			{
				// Besides marking the solution stale, a new angle sets RequiresResizing because
				// DomainAngleFromX depends on it. CompassWindDirection gets no notification of its
				// own.
				windDirection = value;
				NotifyChanged("WindDirection");
				NotifyChanged("WindSimulationName");
				IsUpToDate = false;
				RequiresResizing = true;
			}
		}

		/// <summary> 
		/// Sets/gets the wind direction compass angle, measured in degrees clockwise from Magnetic North,
		/// so that a direction of 180 degrees indicates wind BLOWING from the -Y boundary to the +Y boundary of the CFD domain.
		/// </summary>

		[Category("Wind Conditions")]
		[DisplayName("Wind Direction, degrees"), Description("The wind direction, in degrees clockwise from Magnetic North.")]
		public double CompassWindDirection
		{
			get
			{
				// Derived on every read and has no setter, so the direction can only change
				// through WindDirection.
				return CFDUtilities.FromWindToCompassDirection(WindDirection);
			}

		}

		[Category("Risk Analysis")]
		[DisplayName("Probability"), Description("The probability value used for risk analysis.")]
		[Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(0)]
		public Probability Probability { get { return probability; } }

		[Category("Risk Analysis")]
		[DisplayName("Wind Direction Probability"), Description("The probability of the wind direction.")]
		[Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
		public WindProbability WindDirectionProbability { get { return windDirectionProbability; } }

		[Category("Risk Analysis")]
		[DisplayName("Wind Speed Probability"), Description("The probability of the wind speed.")]
		[Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
		public Probability WindSpeedProbability { get { return windSpeedProbability; } }

		/// <summary> A list of HVAC inflows that affect the solution. </summary>
		[Category("Information")]
		[DisplayName("HVAC"), Description("The HVAC used in this simulation.")]
		[Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
		[Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(7)]
		[ReadOnly(true)]
		public override List<Inflow> Inflows
		{
			// A plain assignment with no notification or IsUpToDate change. The constructor copies
			// the list into OctreeSettings.Inflows, but a later replacement here does not.
			get { return inflows; }
			set { inflows = value; }
		}
		
		[Browsable(false)]
		internal override double DomainAngleFromX
		{
			get
			{
				// Turns the wind angle into the domain rotation: direction 0 gives 90, direction
				// 90 gives 0, and direction 180 gives -90.
				return -WindDirection + 90;
			}
		}

		/// <summary> Contains all user-adjustable CFD settings.  Setting this value triggers property updates. </summary>
		[Browsable(false)]
		public override CFDSettings Settings
		{
			get { return settings; }
			// Unlike the wind properties, replacing the settings does not mark the simulation out
			// of date. TurbulenceModel is raised as well for bindings that show it.
			set { settings = value; NotifyChanged("Settings"); NotifyChanged("TurbulenceModel"); }
		}

		/// <summary> Contains all user-adjustable meshing settings.  Setting this value triggers property updates. </summary>
		[Browsable(false)]
		public override CFDOctreeSettings OctreeSettings
		{
			get { return octreeSettings; }
			set { octreeSettings = value; NotifyChanged("OctreeSettings"); }
		}

		[Browsable(false)]
		public override VolumeFraction ExpansionConcentration { get; set; }

		[Browsable(false)]
		public override Fluid ExpansionFluid { get; set; }

		[Browsable(false)]
		internal override List<Scalar> MinimumScalarInfo
		{
			// Transport-equation scalars plus d, P and AgeOfAir. Concat does not remove
			// duplicates, so P appears twice if it is already a key. Simulation must be non-null.
			get { return Simulation.TransportEquations.Keys.Concat(new List<Scalar> { Scalar.d, Scalar.P, Scalar.AgeOfAir }).ToList(); }
		}

		[Browsable(false)]
		internal override IEnumerable<CFDSimulationWrapper> Container
		{
			// Sibling simulations are the current project's ventilation simulations.
			get { return CFDProject.CurrentCFDProject.VentilationSimulations; }
		}

		[Browsable(false)]
		public override string ToolTipSummary
		{
			// Settings with a Reynolds stress model are labelled helideck and all others external
			// wind. SolverNotes follows after a newline.
			get { return (Settings.HasReynoldsStressModel() ? "Helideck Turbulence" : "External Wind") + " Simulation\n" + SolverNotes; }
		}

		#endregion

		#region	Constructors	
	
		/// <summary>
		/// Speed 1 and standard direction W, with no domain corners, inflows, geometry or porous
		/// regions.
		/// </summary>
		internal WindSimulation() : this(1, Insight.CFD.WindDirection.W, new Temperature(283.15, TemperatureUnit.centigrade, 2), null, null, null, null, null) { }

		/// <summary>
		/// Translates the standard direction to an angle through CFDUtilities.WindDirectionAngles.
		/// Reference height, roughness and settings stay null, so the main constructor applies its
		/// defaults.
		/// </summary>
		internal WindSimulation(double speed, WindDirection standardDirection, Temperature airTemperature, Point3D minPoint = null, Point3D maxPoint = null, List<Inflow> forceHVACInflows = null, List<Geometry.Geometry> geometries = null, List<PorousRegion> porousRegions = null) : this(new Speed(speed), CFDUtilities.WindDirectionAngles[standardDirection], airTemperature, null, null, minPoint, maxPoint, null, null, InletProfile.ABL, forceHVACInflows, geometries, porousRegions) { }

		internal WindSimulation(Speed speed, WindDirection standardDirection, Temperature airTemperature, Point3D minPoint = null, Point3D maxPoint = null) : this(speed, CFDUtilities.WindDirectionAngles[standardDirection], airTemperature, null, null, minPoint, maxPoint, null, null, InletProfile.ABL, null, null, null) { }

		internal WindSimulation(double speed, double direction, Temperature airTemperature, Point3D minPoint = null, Point3D maxPoint = null) : this(new Speed(speed), direction, airTemperature, null, null, minPoint, maxPoint, null, null, InletProfile.ABL, null, null, null) { }

		internal WindSimulation(Speed speed, WindDirection standardDirection, Temperature airTemperature, LengthPoint zref = null, LengthPoint z0 = null, Point3D minPoint = null, Point3D maxPoint = null, CFDOctreeSettings octreeSettings = null, CFDSettings cfdSettings = null, InletProfile velocityProfile = InletProfile.ABL, List<Inflow> forceHVACInflows = null, List<Geometry.Geometry> geometries = null, List<PorousRegion> porousRegions = null) : this(speed, CFDUtilities.WindDirectionAngles[standardDirection], airTemperature, zref, z0, minPoint, maxPoint, octreeSettings, cfdSettings, velocityProfile, forceHVACInflows, geometries, porousRegions) { }

		/// <summary>
		/// Temperature, reference height and roughness come from windRose; everything else takes
		/// its default.
		/// </summary>
		internal WindSimulation(Speed speed, double direction, WindRose windRose, List<Inflow> forceHVACInflows = null) : this(speed, direction, windRose.AmbientTemperature, windRose.ReferenceHeight, windRose.SurfaceRoughness, forceHVACInflows: forceHVACInflows) { }

		internal WindSimulation(Speed speed, double direction, Temperature airTemperature, LengthPoint zref = null, LengthPoint z0 = null, Point3D minPoint = null, Point3D maxPoint = null, CFDOctreeSettings octreeSettings = null, CFDSettings cfdSettings = null, InletProfile velocityProfile = InletProfile.ABL, List<Inflow> forceHVACInflows = null, List<Geometry.Geometry> geometries = null, List<PorousRegion> porousRegions = null)
		{
			// Assigning through the properties rather than the fields raises notifications and
			// marks the solution stale. WindDirection also sets RequiresResizing.
			WindSpeed = new Speed(speed);
			WindDirection = direction;

			// A null zref or z0 becomes 10 or 0.01; otherwise a copy is stored.
			ReferenceHeight = zref == null ? new LengthPoint(10) : new LengthPoint(zref);
			SurfaceRoughness = z0 == null ? new LengthPoint(0.01) : new LengthPoint(z0);
			AmbientTemperature = new Temperature(airTemperature);

			if (forceHVACInflows != null)
			{
				Inflows = forceHVACInflows;
			}

			// The domain is fixed and frozen only when both corners are given. A single corner is
			// ignored.
			if (minPoint != null && maxPoint != null)
			{
				Domain = new BoundingBox(minPoint, maxPoint);
				DomainFrozen = true;
			}

			if (octreeSettings != null) { OctreeSettings = octreeSettings; }
			// Runs after the optional OctreeSettings replacement, so supplied settings also
			// receive the inflow list.
			if (Inflows != null) OctreeSettings.Inflows = Inflows;

			if (cfdSettings != null) { Settings = cfdSettings; }
			if (geometries != null) { IncludedGeometry = geometries; }
			if (porousRegions != null) { IncludedPorousRegions = porousRegions; }

			this.inletProfile = velocityProfile;

			// Runs before Simulation is built and uses the speed and direction already assigned.
			SetDefaultName();
			Simulation = new CFDSimulation(this);

			// A wrapper recreated while it is queued in the project's scheduler shows Scheduled
			// status at once.
			if (CFDProject.CurrentCFDProject.Scheduler.IsInQueue(this))
			{
				Simulation.SetStatus(SimulationStatus.Scheduled, true);
			}

			// Runs last because it reads the compass direction and speed and updates linked
			// simulations in the current project.
			UpdateRisk();
		}

		/// <summary> A CFD simulation containing wind (external ventilation). </summary>
		internal WindSimulation(SerializationInfo info, StreamingContext context)
		{
			// Field initializers have already run, so settings hold factory defaults.
			// DeserializeWrapper writes the wind fields directly, without notifications.
			DeserializeWrapper(info);
		}

		#endregion

		#region	Events

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region	Methods

		#region Serialization

		/// <summary>
		/// Declared with new, so it hides the base method. The keys written here must match those
		/// read in DeserializeWrapper. PostGetObjectData runs after all values are added.
		/// </summary>
		public new void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("WindSpeed", WindSpeed);
			info.AddValue("WindDirection", WindDirection);
			info.AddValue("ReferenceHeight", ReferenceHeight);
			info.AddValue("SurfaceRoughness", SurfaceRoughness);
			info.AddValue("helideckSettings", helideckSettings);
			info.AddValue("ventilationOnlySettings", ventilationOnlySettings);
			PostGetObjectData();
		}

		internal override void DeserializeWrapper(SerializationInfo info)
		{
			base.DeserializeWrapper(info);
			// Speed and direction have no fallback. GetValue and GetDouble throw
			// SerializationException when the key is absent.
			windSpeed = (Speed)info.GetValue("WindSpeed", typeof(Speed));
			windDirection = info.GetDouble("WindDirection");

			// We try to read info from this file as specified in 69, if an exception is thrown, we use the default values instead.
			try
			{
				// Both reads share one try block, so if only roughness is missing, both values
				// revert to 10 and 0.01.
				referenceHeight = (LengthPoint)info.GetValue("ReferenceHeight", typeof(LengthPoint));
				surfaceRoughness = (LengthPoint)info.GetValue("SurfaceRoughness", typeof(LengthPoint));
			}
			catch (Exception)
			{
				referenceHeight = new LengthPoint(10);
				surfaceRoughness = new LengthPoint(0.01);
			}

			// We try to read info from this file as specified after 20160607, if an exception is thrown, we use the default values instead.
			try
			{
				// A stream without these keys reads as having neither adjustment, so Uninitialize
				// rebuilds the plain standard settings.
				helideckSettings = info.GetBoolean("helideckSettings");
				ventilationOnlySettings = info.GetBoolean("ventilationOnlySettings");
			}
			catch (Exception)
			{
				helideckSettings = false;
				ventilationOnlySettings = false;
			}
		}

		internal override void Uninitialize()
		{
			// A BSL turbulence model also counts as helideck even when the flag was false, so that
			// choice survives the reset below.
			helideckSettings = helideckSettings || Settings.TurbulenceModel == TurbulenceModels.BSL;
			// Settings are replaced before the Adjust calls because those methods change the
			// settings and octreeSettings fields in place. Helideck wins when both flags are set.
			Settings = StandardWindSimulationSettings();
			OctreeSettings = StandardWindSimulationOctreeSettings();

			if (helideckSettings)
			{
				AdjustSettingsForHelideck();
			}
			else if (ventilationOnlySettings)
			{
				AdjustSettingsForVentilationOnly();
			}

			if (Inflows != null) { OctreeSettings.Inflows = Inflows; }

			// Pushes the rebuilt octree settings into an existing octree.
			if (Simulation != null && Simulation.Octree != null) { Simulation.Octree.Settings = OctreeSettings; }

			// Once frozen, the domain stays frozen; a wrapper with no included geometry is also
			// frozen.
			DomainFrozen = DomainFrozen || !IncludedGeometry.Any();

			base.Uninitialize();
		}

		#endregion

		#region CFD

		internal override void UpdateRisk()
		{
			// Picks the first wind-rose entry whose ContainsAngle accepts the compass direction,
			// or null if none does.
			this.windDirectionProbability = CFDProject.CurrentCFDProject.WindRose.FirstOrDefault(wp => wp.ContainsAngle(CompassWindDirection));
			// The speed probability is looked up only when a direction probability was found;
			// otherwise it is null.
			windSpeedProbability = WindDirectionProbability == null ? null : WindDirectionProbability.GetWindSpeedProbability(WindSpeed);
			this.probability = this.WindDirectionProbability * this.windSpeedProbability;

			NotifyChanged("Probability");
			NotifyChanged("WindDirectionProbability");
			NotifyChanged("WindSpeedProbability");

			// The filtered list is materialized with ToList before ForEach, and each fire or
			// inflow simulation linked to this one recomputes its own risk.
			CFDProject.CurrentCFDProject.FireAndInflowSimulations.Where(w => w.AssociatedVentilationSimulation == this).ToList().ForEach(w =>
				{
					w.UpdateRisk();
				});
		}

		/// <summary> Sets a default simulation name. </summary>
		internal override void SetDefaultName(string prefix = "", string suffix = "")
		{
			// The compass angle is shifted by 180 before LimitAngleToPositiveSingleCycle, so
			// compass 90 becomes 270. The result is matched against WindDirectionAngles values by
			// exact double equality.
			double adjustedWindAngle = Insight.Common.Utilities.LimitAngleToPositiveSingleCycle(CompassWindDirection + 180);
			
			bool isStandard = CFDUtilities.WindDirectionAngles.Values.Contains(adjustedWindAngle);

			string directionString = "";

			if (isStandard)
			{
				// Uses the first key with the matching value; its WindDirectionStrings label is
				// followed by a comma.
				WindDirection wind = CFDUtilities.WindDirectionAngles.First(kvp => kvp.Value == adjustedWindAngle).Key;
				directionString = CFDUtilities.WindDirectionStrings[wind] + ", ";
			}
			else
			{
				// A non-standard name shows the unshifted compass angle with default number
				// formatting.
				directionString = "Wind " + CompassWindDirection.ToString() + "°, ";
			}

			// An empty prefix or suffix adds no space. For example, prefix "A" with a standard
			// direction gives "A " + label + ", " + speed text.
			SimulationName = (string.IsNullOrEmpty(prefix) ? "" : prefix + " ") + directionString + WindSpeed.ToStringWithoutBrackets() + (string.IsNullOrEmpty(suffix) ? "" : " " + suffix);
		}   

		/// <summary> Returns a string representation of the simulation. </summary>
		/// <returns> A string representation of this filter. </returns>
		public override string ToString()
		{
			return SimulationName;
		}

		internal override void NotifyChanged(string propertyName)
		{
			// The event is NonSerialized, so a deserialized instance has no handlers until
			// subscribers attach again.
			NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
		}

		#endregion

		#region Default CFD Settings

		internal static List<PostVariable> StandardWindSimulationPostVariables()
		{
			// The base output list; GetSteadyVariables copies it and may append temperature and
			// stress entries.
			return new List<PostVariable>
			{
				new PostVariable(Scalar.U, 1, 0, 1),
				new PostVariable(Scalar.V, 1, 0, 1),
				new PostVariable(Scalar.W, 1, 0, 1),
				new PostVariable(Scalar.UMag, 1, 0, 1),
				new PostVariable(Scalar.AgeOfAir, 1, 0, 1),
				new WindChillTemperaturePostVariable()
			};
		}
 
		internal static CFDSettings StandardWindSimulationSettings()
		{
			CFDSettings result = new CFDSettings
			{
				TemporalDiscretization = TemporalDiscretization.Steady,
				NumTimeSteps = 1,
				ConvergenceResidual = 0.00001f,
				TurbulenceModel = TurbulenceModels.SST,
				BuoyancyOption = BuoyancyTurbulence.None,
				SmoothInitialConditions = true,
				CalcAgeOfAir = true,
				AdaptOnHVAC = true,
				DivideFactor = 0.125f
			};

			// The merge factor copies the divide factor of 0.125, and turbulence relaxation copies
			// 0.5. A later change to one does not follow to the other.
			result.MergeFactor = result.DivideFactor;
			result.LengthNormalizationFactor = 0.59f;
			// The UMag criterion receives result after DivideFactor and MergeFactor are set. The
			// Passive criterion uses its own explicit values.
			result.AdaptionCriteria = new List<AdaptionCriterion>
			{ 
				new GradientAdaptionCriterion(Scalar.UMag, result),
			};

			result.AdaptionCriteria.Add(new GradientAdaptionCriterion(Scalar.Passive, 0.075f, 0.075f, 0.5f));
			result.AdaptionType = AdaptionType.DivideAndMerge;

			// Adaption runs from iteration 75 to 200 every 25. A minimum of 225 outer iterations
			// leaves at least 25 after the last adaption, with a maximum of 250.
			result.AdaptionFrequency = 25;
			result.FirstAdaption = 75;
			result.LastAdaption = 200;

			result.MinOuterIterations = 225;
			result.MaxOuterIterations = 250;
			result.UnderRelaxationFactor = 0.5f;
			result.UnderRelaxationFactorPressure = 0.5f;
			result.UnderRelaxationFactorTurbulence = result.UnderRelaxationFactor;

			return result;
		}

		internal static CFDOctreeSettings StandardWindSimulationOctreeSettings()
		{
			var settings = new CFDOctreeSettings()
			{
				VoxelMaxSize = 16,
				AutoAdjustVoxelMaxSize = true,
				AutoAdjustVoxelMinSize = true,
				MinimumInitialEdgeLength = 2f,
				MinimumEdgeLength = 0.5f,
			};

			// 2 becomes 1.999 and 0.5 becomes 0.499. NeckTolerance is copied after the
			// subtraction, so it is 0.499.
			settings.MinimumInitialEdgeLength -= 0.001f;
			settings.MinimumEdgeLength -= 0.001f;
			settings.NeckTolerance = settings.MinimumEdgeLength;

			settings.BoundaryLayerGrading = true;
			settings.BoundaryLayerInitialSize = 1.0;
			settings.BoundaryLayerExpansionRatio = 1.25;

			settings.MaxLevel = 8;

			return settings;
		}
		#endregion

		/// <summary> Sets solver settings for helideck simulations. </summary>
		internal void AdjustSettingsForHelideck()
		{
			// Changes the owned settings in place without NotifyChanged. Uninitialize recognizes
			// BSL as helideck and reapplies this after a reset. Edge lengths end at 0.999 and
			// 0.249, with minimum voxel auto-adjust off.
			settings.TurbulenceModel = TurbulenceModels.BSL;
			settings.SetAdaptionFactors(0.1f, settings.MergeFactor, true);
			octreeSettings.AutoAdjustVoxelMaxSize = true;
			octreeSettings.AutoAdjustVoxelMinSize = false;
			octreeSettings.MinimumInitialEdgeLength = 1;
			octreeSettings.MinimumEdgeLength = 0.25f;
			octreeSettings.MinimumInitialEdgeLength -= 0.001f;
			octreeSettings.MinimumEdgeLength -= 0.001f;
			helideckSettings = true;
		}

		/// <summary> Sets solver settings for ventilation-only simulations (wind only). </summary>
		internal void AdjustSettingsForVentilationOnly()
		{
			// Uses the same edge lengths as the helideck case, but with SST and minimum voxel
			// auto-adjust on. The flag lets Uninitialize reapply it.
			settings.TurbulenceModel = TurbulenceModels.SST;
			settings.SetAdaptionFactors(0.1f, settings.MergeFactor, true);
			octreeSettings.AutoAdjustVoxelMaxSize = true;
			octreeSettings.AutoAdjustVoxelMinSize = true;
			octreeSettings.MinimumInitialEdgeLength = 1;
			octreeSettings.MinimumEdgeLength = 0.25f;
			octreeSettings.MinimumInitialEdgeLength -= 0.001f;
			octreeSettings.MinimumEdgeLength -= 0.001f;
			ventilationOnlySettings = true;
		}

		internal override void SetBoundaryConditions()
		{
			CFDSimulation sim = Simulation;

			List<BoundaryCondition> bcs = new List<BoundaryCondition>();
			
			// The inlet on -i blows along +i with speed WindSpeed and gets the profile plus
			// reference height and roughness. The outlet is a pressure boundary on +i.
			bcs.Add(new Inlet(simulation, OctreeBoundary.MinusI, "Inlet", new Vector3F((float)WindSpeed.Value, 0, 0), inletProfile, new object[] { (float)ReferenceHeight.Value, (float)SurfaceRoughness.Value }));
			bcs.Add(new Pressure(simulation, OctreeBoundary.PlusI, "Outlet"));
			
			sim.BoundaryConditions = bcs;
			
			// 20160204: Treat 2D sims as symmetric
			if (OctreeSettings.Is2D && OctreeSettings.TwoDimType == TwoDimensionalType.XY)
			{
				// An XY 2D case uses symmetry on both k faces, with no ground wall or top pressure
				// boundary.
				Simulation.BoundaryConditions.Add(new Symmetry(simulation, OctreeBoundary.MinusK, "-k Symmetry"));
				Simulation.BoundaryConditions.Add(new Symmetry(simulation, OctreeBoundary.PlusK, "+k Symmetry"));

			}
			else
            {
				// 3D and XZ cases get a pressure top and a rough ground wall. Its roughness is z0,
				// and its friction velocity comes from GetUStar using speed, reference height and
				// roughness.
				Simulation.BoundaryConditions.Add(new Pressure(simulation, OctreeBoundary.PlusK, "+k Pressure"));
				Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.MinusK, "Bottom Wall", (float)SurfaceRoughness.Value, setUstar: RichardsHoxeyABL.GetUStar((float)WindSpeed.Value, (float)ReferenceHeight.Value, (float)SurfaceRoughness.Value)));
			}
			// 20160204: Treat 2D sims as symmetric
			if (OctreeSettings.Is2D && OctreeSettings.TwoDimType == TwoDimensionalType.XZ)
			{
				// An XZ 2D case uses symmetry on both j faces; every other case has open pressure
				// sides.
				Simulation.BoundaryConditions.Add(new Symmetry(simulation, OctreeBoundary.MinusJ, "-j Symmetry"));
				Simulation.BoundaryConditions.Add(new Symmetry(simulation, OctreeBoundary.PlusJ, "+j Symmetry"));
			}
			else
			{
				Simulation.BoundaryConditions.Add(new Pressure(simulation, OctreeBoundary.MinusJ, "-j Pressure"));
				Simulation.BoundaryConditions.Add(new Pressure(simulation, OctreeBoundary.PlusJ, "+j Pressure"));
			}

			// Geometry surfaces are walls with roughness 0.
			Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.Geometry, "Inner Geometry", 0f));
			
			// The base method runs only after all wind boundaries are added.
			base.SetBoundaryConditions();
		}

		internal override void SetInitialConditions()
		{
			// The domain floor zMin, with zref and z0, is passed to every profile-based initial
			// condition.
			float refVelocity = (float)WindSpeed.Value;
			float zMin = (float)Simulation.Domain.MinPoint.Z;
			float zref = (float)ReferenceHeight.Value;
			float z0 = (float)SurfaceRoughness.Value;

			// A fresh dictionary on each call keeps Add from throwing on keys left from an earlier
			// call.
			Simulation.InitialConditions = new Dictionary<Scalar, InitialCondition>();

			// Add 20160128
			// If power law was used instead, we'd still solve with Richards-Hoxey - this is just to manage the boundary initial condition.
			if (inletProfile == InletProfile.ABL)
			{
				// ABL uses the profile for U and Standard uses a uniform speed; any other profile
				// adds no U condition.
				Simulation.InitialConditions.Add(Scalar.U, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyU, refVelocity, zMin, zref, z0));
			}
			// Add 20160224
            else if(inletProfile == InletProfile.Standard)
            {
				Simulation.InitialConditions.Add(Scalar.U, new InitialCondition(this.Simulation, InitialConditionType.ConstantValue, (float)WindSpeed.Value));
			}
			Simulation.InitialConditions.Add(Scalar.V, new InitialCondition(this.Simulation, InitialConditionType.ConstantValue, 0f));
			Simulation.InitialConditions.Add(Scalar.W, new InitialCondition(this.Simulation, InitialConditionType.ConstantValue, 0f));
			Simulation.InitialConditions.Add(Scalar.P, new InitialCondition(this.Simulation, InitialConditionType.ConstantValue, 0f));

			if (inletProfile == InletProfile.ABL)
			{
				// Checked in order: k-epsilon, SST, then Reynolds stress. Each branch pairs its
				// turbulence quantities with the matching length-scale field.
				if (Simulation.Settings.TurbulenceModel == TurbulenceModels.StandardKEpsilon)
				{
					Simulation.InitialConditions.Add(Scalar.k, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyTKE, refVelocity, zMin, zref, z0));
					Simulation.InitialConditions.Add(Scalar.epsilon, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyTED, refVelocity, zMin, zref, z0));
				}
				else if (Simulation.Settings.TurbulenceModel == TurbulenceModels.SST)
				{
					Simulation.InitialConditions.Add(Scalar.k, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyTKE, refVelocity, zMin, zref, z0));
					Simulation.InitialConditions.Add(Scalar.omega, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyTWD, refVelocity, zMin, zref, z0));
				}
				else if (Simulation.Settings.HasReynoldsStressModel())
				{
					Simulation.InitialConditions.Add(Scalar.uu, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyUU, refVelocity, zMin, zref, z0));
					Simulation.InitialConditions.Add(Scalar.vv, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyVV, refVelocity, zMin, zref, z0));
					Simulation.InitialConditions.Add(Scalar.ww, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyWW, refVelocity, zMin, zref, z0));
					Simulation.InitialConditions.Add(Scalar.uv, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyUV, refVelocity, zMin, zref, z0));
					Simulation.InitialConditions.Add(Scalar.vw, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyVW, refVelocity, zMin, zref, z0));
					Simulation.InitialConditions.Add(Scalar.wu, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyWU, refVelocity, zMin, zref, z0));

					// Under a Reynolds stress model, BSL gets omega and every other model gets
					// epsilon.
					if (Simulation.Settings.TurbulenceModel == TurbulenceModels.BSL)
					{
						Simulation.InitialConditions.Add(Scalar.omega, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyTWD, refVelocity, zMin, zref, z0));
					}
					else
					{
						Simulation.InitialConditions.Add(Scalar.epsilon, new InitialCondition(this.Simulation, InitialConditionType.RichardsHoxeyTED, refVelocity, zMin, zref, z0));
					}
				}
			}
			else if (Simulation.TurbulenceModel != null)
			{
				// Non-ABL profiles use the turbulence model's defaults for refVelocity.
				// Dictionary.Add throws if these repeat U, V, W or P, and nothing is added when
				// TurbulenceModel is null.
				foreach (var kvp in Simulation.TurbulenceModel.StandardInitialConditions(refVelocity))
				{
					Simulation.InitialConditions.Add(kvp.Key, kvp.Value);
				}
			}
			Simulation.InitialConditions.Add(Scalar.Passive, new InitialCondition(this.Simulation, InitialConditionType.ConstantValue, 0f));

			// Fires only after every condition, including Passive, is in place.
			FireInitialConditionsSet();
		}

		internal override List<PostVariable> GetSteadyVariables()
		{
			// Copies the list so appends leave the standard list unchanged.
			List<PostVariable> result = new List<PostVariable>(StandardWindSimulationPostVariables());
			if (Simulation.EnergyEquationIsRequired(this))
			{
				result.Add(new PostVariable(Scalar.T, 1, 0, 1));
				// Temperature is listed twice: raw, and again with a -273.15 offset labelled °C.
				result.Add(new PostVariable(Scalar.T, 1, -273.15f, 1, "", "°C"));
			}

			if (Settings.HasReynoldsStressModel())
			{
				// Added only with a Reynolds stress model, the case ToolTipSummary labels
				// helideck.
				result.Add(new PostVariable(Scalar.ww, 1, 0, 0.5f, "Vertical Fluctuating Velocity", "m/s"));
			}

			return result;
		}

		internal override List<PostVariable> GetTransientVariables()
		{
			// This type offers no transient outputs, whatever the settings.
			return new List<PostVariable>();
		}

		#endregion
	}
}
