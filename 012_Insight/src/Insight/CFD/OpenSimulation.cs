/*
 * OpenSimulation sets up a wind simulation over a box domain whose six faces are each treated as
 * an inlet, a wall, a symmetry plane or a far-field pressure opening. The constructor stores the
 * optional domain corners, the settings and the three face lists. CreateOctree builds the octree
 * and then moves the X and Y node positions of the coarsest voxels so that cells grow
 * geometrically away from any symmetry face. SetBoundaryConditions and SetInitialConditions both
 * read the same face lists, so the lists must be filled before either is called. The face lists
 * are written and read by custom serialization, and a missing symmetry list is tolerated when
 * reading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Insight.Octrees;
using devDept.Geometry;
namespace Insight.CFD
{
	[Serializable()]
	internal class OpenSimulation : WindSimulation, INotifyPropertyChanged, System.Runtime.Serialization.ISerializable
	{
		#region Fields and public properties

		/// <summary>
		/// Starts with the standard open-simulation octree settings; the constructor replaces them
		/// only when a non-null value is passed.
		/// </summary>
		private Insight.Octrees.CFDOctreeSettings octreeSettings = StandardOpenSimulationOctreeSettings();
		[Browsable(false)]
		public override Insight.Octrees.CFDOctreeSettings OctreeSettings
		{
			get { return octreeSettings; }
			set
			{
				octreeSettings = value;
				NotifyChanged("OctreeSettings");
			}
		}

		private CFDSettings settings = StandardOpenSimulationSettings();
		[Browsable(false)]
		public override CFDSettings Settings
		{
			get { return settings; }
			set
			{
				settings = value;
				NotifyChanged("Settings");
			}
		}

		[Browsable(false)]
		public override VolumeFraction ExpansionConcentration { get; set; }

		/// <summary>
		/// The getter returns true whatever was assigned; the setter still forwards the value to
		/// the base class.
		/// </summary>
		internal override bool DomainFrozen { get { return true; } set { base.DomainFrozen = value; } }


		/// <summary>
		/// Subscribers are not serialized along with the simulation.
		/// </summary>
		[field: NonSerialized]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Face lists. If a face is in more than one list, SetBoundaryConditions picks inlet first,
		/// then wall, then symmetry. Any face in none of the lists becomes a pressure opening.
		/// </summary>
		private List<Insight.Octrees.OctreeBoundary> inletBoundaries = new List<Insight.Octrees.OctreeBoundary>();
		private List<Insight.Octrees.OctreeBoundary> wallBoundaries = new List<Insight.Octrees.OctreeBoundary>();
		private List<Insight.Octrees.OctreeBoundary> symmetryBoundaries = new List<Insight.Octrees.OctreeBoundary>();

		[Browsable(false)]
		public override Fluid ExpansionFluid { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// The domain is set and frozen only when both corners are given. A null argument keeps the
		/// field's default, and a non-null list is stored as the same object, not as a copy.
		/// </summary>
		internal OpenSimulation(Point3D minPoint = null, Point3D maxPoint = null, Insight.Octrees.CFDOctreeSettings octreeSettings = null, CFDSettings cfdSettings = null, List<Insight.Octrees.OctreeBoundary> inlets = null, List<Insight.Octrees.OctreeBoundary> walls = null, List<Insight.Octrees.OctreeBoundary> symmetry = null)
		{
			if (minPoint != null && maxPoint != null)
			{
				this.Domain = new BoundingBox(minPoint, maxPoint);
				this.DomainFrozen = true;
			}

			if (octreeSettings != null) this.OctreeSettings = octreeSettings;
			if (cfdSettings != null) this.Settings = cfdSettings;
			if (walls != null) wallBoundaries = walls;
			if (inlets != null) inletBoundaries = inlets;
			if (symmetry != null) symmetryBoundaries = symmetry;

			SetDefaultName();
		}

		internal OpenSimulation()
			: base()
		{
		}

		/// <summary>
		/// Deserialization constructor. Field initializers have already run, so any list that
		/// DeserializeWrapper does not overwrite stays empty.
		/// </summary>
		internal OpenSimulation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			DeserializeWrapper(info);
		}
		#endregion

		internal override void SetDefaultName(string prefix = "", string suffix = "")
		{
			SimulationName = "Open Simulation";
		}

		internal override void CreateOctree()
		{
			Simulation.CreateOctree(OctreeSettings, IncludedGeometry, IncludedPorousRegions, null);

			if (symmetryBoundaries != null)
			{
				CFDOctree octree = Simulation.Octree;
				// Node counts are one more than the level-0 cell counts, so for instance 4 cells
				// give 5 edge coordinates along the axis.
				int ni = octree.Levels[0].ni + 1;
				int nj = octree.Levels[0].nj + 1;

				// The first step is one eighth of a level-1 cell. For example, a level-1 full size
				// of 8 gives ichangex = 1.
				double ichangex = 0.5 * 0.25 * octree.Levels[1].StandardFullSize.X;
				double ichangey = 0.5 * 0.25 * octree.Levels[1].StandardFullSize.Y;
				double domainX = DomainSize.X;
				double domainY = DomainSize.Y;

				double[] xvariation = new double[ni];
				double[] yvariation = new double[nj];

				if (symmetryBoundaries.Contains(OctreeBoundary.PlusI) || symmetryBoundaries.Contains(OctreeBoundary.MinusI))
				{
					// Solves for the ratio that lets ni coordinates, starting from ichangex, span
					// domainX. Entry 0 stays 0, and each later step is ichangex·r^i. With ichangex
					// = 1 and r = 1.1, this gives 0, 1.1, 2.31, and so on.
					double commonratio = Utilities.GeometricSeriesFindCommonRatio(ichangex, ni, domainX, 1.10);
					for (int i = 1; i < ni; i++) xvariation[i] = xvariation[i - 1] + ichangex * Math.Pow(commonratio, i);
					// Forces the last coordinate onto the far face, so rounding in the ratio
					// cannot leave a gap or an overshoot.
					xvariation[ni - 1] = domainX;
					if (symmetryBoundaries.Contains(OctreeBoundary.PlusI))
					{
						// Reversing and mirroring moves the fine cells to the plus face. For
						// example, 0, 1.1, 2.31, …, D becomes 0, …, D−2.31, D−1.1, D. When both
						// PlusI and MinusI are symmetry faces, this branch wins.
						Array.Reverse(xvariation);
						for (int i = 0; i < ni; i++) xvariation[i] = domainX - xvariation[i];
					}
				}
				else xvariation = Utilities.linspace(0, domainX, ni, true);

				// Same grading along Y, driven by the J faces.
				if (symmetryBoundaries.Contains(OctreeBoundary.PlusJ) || symmetryBoundaries.Contains(OctreeBoundary.MinusJ))
				{
					double commonratio = Utilities.GeometricSeriesFindCommonRatio(ichangey, nj, domainY, 1.10);
					for (int j = 1; j < nj; j++) yvariation[j] = yvariation[j - 1] + ichangey * Math.Pow(commonratio, j);
					yvariation[nj - 1] = domainY;
					if (symmetryBoundaries.Contains(OctreeBoundary.PlusJ))
					{
						Array.Reverse(yvariation);
						for (int j = 0; j < nj; j++) yvariation[j] = domainY - yvariation[j];
					}
				}
				else yvariation = Utilities.linspace(0, domainY, nj, true);

				double originx = Domain.MinPoint.X;
				double originy = Domain.MinPoint.Y;

				int ind;
				float lowx, highx, lowy, highy;

				// Only the level-0 children are moved, and only in X and Y. Z keeps the positions
				// the octree created.
				for (int k = 0; k < octree.Levels[0].nk; k++)
				{
					for (int j = 0; j < octree.Levels[0].nj; j++)
					{
						// Index j+1 is valid because yvariation holds nj+1 entries, one per node
						// line.
						lowy = (float)(originy + yvariation[j]);
						highy = (float)(originy + yvariation[j + 1]);
						for (int i = 0; i < octree.Levels[0].ni; i++)
						{
							lowx = (float)(originx + xvariation[i]);
							highx = (float)(originx + xvariation[i + 1]);

							// Children are stored with i varying fastest, then j, then k.
							ind = i + j * octree.Levels[0].ni + k * octree.Levels[0].ninj;
							CFDVoxel voxel = octree.Voxel.Children[ind];

							// Odd-numbered nodes sit on the high-X side, and nodes 2, 3, 6 and 7
							// sit on the high-Y side.
							voxel.Nodes[0].Position.X = lowx;
							voxel.Nodes[1].Position.X = highx;
							voxel.Nodes[2].Position.X = lowx;
							voxel.Nodes[3].Position.X = highx;
							voxel.Nodes[4].Position.X = lowx;
							voxel.Nodes[5].Position.X = highx;
							voxel.Nodes[6].Position.X = lowx;
							voxel.Nodes[7].Position.X = highx;

							voxel.Nodes[0].Position.Y = lowy;
							voxel.Nodes[1].Position.Y = lowy;
							voxel.Nodes[2].Position.Y = highy;
							voxel.Nodes[3].Position.Y = highy;
							voxel.Nodes[4].Position.Y = lowy;
							voxel.Nodes[5].Position.Y = lowy;
							voxel.Nodes[6].Position.Y = highy;
							voxel.Nodes[7].Position.Y = highy;
						}
					}
				}
			}
		}

		internal override void SetBoundaryConditions()
		{
			Simulation.BoundaryConditions = new List<BoundaryCondition>(6);
			for (int c = 0; c < 6; c++)
			{
				// Face index c runs over the six domain faces. The order of the list follows c.
				OctreeBoundary boundary = CFDOctree.GetOctreeBoundary(c);
				// The inlet velocity is 0.001 times the face's stored normal, so its sign follows
				// that face's normal.
				if (inletBoundaries != null && inletBoundaries.Contains(boundary)) Simulation.BoundaryConditions.Add(new Inlet(Simulation, boundary, "Inlet", 0.001f * BoundaryCondition.BoundaryNormals[BoundaryCondition.GetDirectionFromOctreeBoundary(boundary)]));
				else if (wallBoundaries != null && wallBoundaries.Contains(boundary)) Simulation.BoundaryConditions.Add(new Wall(Simulation, boundary, "Wall"));
				else if (symmetryBoundaries != null && symmetryBoundaries.Contains(boundary)) Simulation.BoundaryConditions.Add(new Symmetry(Simulation, boundary, "Symmetry"));
				else Simulation.BoundaryConditions.Add(new Pressure(Simulation, boundary, FarFieldPressureType.OpeningTotal, "Pressure"));
			}
			// A seventh condition makes every solid included in the mesh a wall.
			Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.Geometry, "Inner Geometry"));
		}

		internal override void SetInitialConditions()
		{
			// An axis gets +0.001 if any inlet lies on it, whichever side the inlet is on. Inlets
			// on several axes set several components.
			float VelocityX = 0, VelocityY = 0, VelocityZ = 0;
			if (inletBoundaries != null)
			{
				foreach (OctreeBoundary boundary in inletBoundaries)
				{
					if (boundary == OctreeBoundary.PlusI || boundary == OctreeBoundary.MinusI) VelocityX = 0.001f;
					else if (boundary == OctreeBoundary.PlusJ || boundary == OctreeBoundary.MinusJ) VelocityY = 0.001f;
					else if (boundary == OctreeBoundary.MinusK || boundary == OctreeBoundary.PlusK) VelocityZ = 0.001f;
				}
			}

			Simulation.InitialConditions = new Dictionary<Scalar, InitialCondition>(5)
			{
				{Scalar.U, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[]{VelocityX})},
				{Scalar.V, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[]{VelocityY})},
				{Scalar.W, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[]{VelocityZ})},
			};
			// The pressure starts at zero, since the one-element array defaults to 0.
			Simulation.InitialConditions.Add(Scalar.P, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[1]));


			// Turbulence quantities are added only for non-laminar models, seeded from the same
			// 0.001 speed as the inlets.
			if (Settings.TurbulenceModel != TurbulenceModels.Laminar)
			{
				foreach (var PV0 in Simulation.TurbulenceModel.StandardInitialConditions(0.001f))
				{
					Simulation.InitialConditions.Add(PV0.Key, PV0.Value);
				}
			}

			FireInitialConditionsSet();
		}

		#region Methods
		internal override void NotifyChanged(string propertyName)
		{
			NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
		}

		public override string ToString()
		{
			return this.SimulationName;
		}


		internal override void Uninitialize()
		{
			base.Uninitialize();
			// Only the CFD settings are reset, through the setter, so a change notification fires.
			// The octree settings are left as they are.
			this.Settings = StandardOpenSimulationSettings();
		}
		#endregion

		#region Standard values
		/// <summary>
		/// Steady SST run with no adaption and at most one outer iteration.
		/// </summary>
		internal static CFDSettings StandardOpenSimulationSettings()
		{
			CFDSettings settings = new CFDSettings
			{
				TemporalDiscretization = TemporalDiscretization.Steady,
				TurbulenceModel = TurbulenceModels.SST,
				BuoyancyOption = BuoyancyTurbulence.None,
				CalcAgeOfAir = true,
				AdaptionCriteria = new List<AdaptionCriterion>(),
				AdaptionType = AdaptionType.None,
				MinOuterIterations = 0,
				MaxOuterIterations = 1
			};

			return settings;
		}

		internal static CFDOctreeSettings StandardOpenSimulationOctreeSettings()
		{
			CFDOctreeSettings settings = new CFDOctreeSettings
			{
				//common settings
				VoxelMaxSize = 16,
				AutoAdjustVoxelMaxSize = true,
				AutoAdjustVoxelMinSize = true,
				MinimumInitialEdgeLength = 2f,
				MinimumEdgeLength = 0.5f
			};
			// Trims the lengths to 1.999 and 0.499.
			settings.MinimumInitialEdgeLength -= 0.001f;
			settings.MinimumEdgeLength -= 0.001f;
			settings.MaxLevel = 8;
			settings.BoundaryLayerGrading = false;

			settings.BoundaryLayerInitialSize = 1;
			settings.BoundaryLayerExpansionRatio = 1.25;
			
			return settings;
		}
		#endregion

		#region Serialization Custom Code

		/// <summary>
		/// The key names must match those read in DeserializeWrapper. The base data is written
		/// first.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("inletBoundaries", this.inletBoundaries);
			info.AddValue("wallBoundaries", this.wallBoundaries);
			info.AddValue("symmetryBoundaries", this.symmetryBoundaries);

			PostGetObjectData();
		}

		internal override void DeserializeWrapper(System.Runtime.Serialization.SerializationInfo info)
		{
			//Collections
			base.DeserializeWrapper(info);
			// The inlet and wall keys are required; if either is absent, GetValue throws.
			inletBoundaries = (List<OctreeBoundary>)info.GetValue("inletBoundaries", typeof(List<OctreeBoundary>));
			wallBoundaries = (List<OctreeBoundary>)info.GetValue("wallBoundaries", typeof(List<OctreeBoundary>));
			// If the symmetry key is absent, the exception is swallowed and the list keeps its
			// empty default.
			try { symmetryBoundaries = (List<OctreeBoundary>)info.GetValue("symmetryBoundaries", typeof(List<OctreeBoundary>)); }
			catch (Exception) { }
		}
		#endregion
	}
}
