/*
 * Builds two CFD benchmark cases, a surface-mounted cube and a free bluff body, by adding a
 * shape's mesh to the viewport and project and then waiting for that geometry's OctreeComplete
 * event. The event handler sizes a rectangular domain from the body's bounding box and the shape's
 * ReferenceLength, creates a WindSimulation with case-specific octree settings, and raises
 * SetupComplete. Later simulation events let each case swap selected boundary conditions for walls
 * or symmetry planes. The cube case also exports velocity and turbulence profiles to the clipboard
 * when the run pauses or completes. Shape subclasses supply the mesh and the reference length that
 * scales speed, domain and voxel sizes.
 */
using Insight.Common;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using MoreLinq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Task = System.Threading.Tasks.Task;


namespace Insight.CFD.TestCases
{
	/// <summary>
	/// Set-up runs in a fixed order: the constructor, then the one-shot OctreeComplete handler,
	/// then BoundaryConditionsSet and InitializationComplete from the simulation, then pause and
	/// completion output.
	/// </summary>
	class SurfaceMountedCube : INotifyPropertyChanged
	{
		internal Speed ReferenceSpeed { get; set; }
		internal WindSimulation SimulationWrapper { get; set; }
		internal Shape Shape { get; set; }
		internal Transformation Transformation { get; set; }
		internal Geometry.Geometry Geometry { get; set; }
		internal float ReynoldsNumber { get; set; }
		internal bool Is2D { get { return DimType == DimensionType.TwoDimensionalXY || DimType == DimensionType.TwoDimensionalXZ; } }
		internal DimensionType DimType { get; set; }
		internal CFDSettings Settings { get; set; }
		/// <summary>
		/// Cells wanted across one cube edge; it sets the coarsest voxel size in GetSettings and
		/// the 2D slab thickness.
		/// </summary>
		internal int NumVoxelsAcrossCube { get; set; }

		internal SurfaceMountedCube(Shape shape, float Re, DimensionType dimType, int numVoxelsAcrossCube = 10, Transformation transformation = null)
		{
			Shape = shape;
			NumVoxelsAcrossCube = numVoxelsAcrossCube;
			ReynoldsNumber = Re;
			// Settings must be filled before ReferenceSpeed is computed, because the fluid used
			// there is read from them.
			Settings = WindSimulation.StandardWindSimulationSettings();
			Settings.TurbulenceModel = TurbulenceModels.BSL;
			Settings.BuoyancyOption = BuoyancyTurbulence.None;
			Settings.ConvectionScheme = ConvectionScheme.UMIST;
			Settings.AdaptionType = AdaptionType.DivideAndMerge;
			Settings.LastAdaption = 1500;
			Settings.FirstAdaption = 150;
			Settings.AdaptionFrequency = 100;
			Settings.MaxOuterIterations = 2000;

			SiteConditions sites = new SiteConditions();
			Fluid fluid = Settings.Fluid;
			// Speed is Re × DynamicViscosity / ReferenceLength; for example Re 100 with a unit
			// cube gives 100 times the fluid's DynamicViscosity.
			ReferenceSpeed = new Speed(ReynoldsNumber*fluid.DynamicViscosity/shape.ReferenceLength);
			DimType = dimType;
			InsightMesh mesh = shape.GenerateEntity();
			// The shape is centred on the origin, so for a unit-height box this shift puts its
			// base on z = 0, the bottom of the domain.
			mesh.Translate(0, 0, 0.5);
			if (transformation != null)
				mesh.TransformBy(transformation);
			// The layer is added before its index is looked up, so the mesh gets a valid
			// LayerIndex.
			Layer layer = new Layer("Body", Color.Gray);
			AppViewModel.Viewport.Layers.Add(layer);
			mesh.LayerIndex = AppViewModel.Viewport.Layers.IndexOf(layer);
			AppViewModel.Viewport.AddRemoveEntities(mesh, layer, true);
			Geometry = new Geometry.Geometry(mesh, layer, true);
			Project.Current.Geometry.Add(Geometry);
			Project.Current.NotifyDisplayObjectsChanged();
			AppViewModel.CurrentBase.FireGeometryChanged();
			// The domain and simulation can only be built after the octree is complete, because
			// they need the body's bounding box.
			Geometry.OctreeComplete += Geometry_OctreeComplete;
		}

		void Geometry_OctreeComplete(object sender, EventArgs e)
		{
			// Unsubscribing first makes the handler run once, even if the geometry rebuilds its
			// octree later.
			Geometry.OctreeComplete -= Geometry_OctreeComplete;
			Geometry.CalcBoundingBox();

			float cubeLength = Shape.ReferenceLength;
			// Cell size across the cube; with a unit cube and 10 voxels, dx = 0.1.
			double dx = (double)cubeLength / NumVoxelsAcrossCube;
			double xinlet, xoutlet, yy, yp, zbottom, ztop;
			if (DimType == DimensionType.ThreeDimensional)
			{
				// The full 3D domain extends 6L upstream, 10L downstream, 4L to each side and 1L
				// above the body, with its floor on the body base.
				xinlet = Geometry.MinPoint.X - 6 * cubeLength;
				xoutlet = Geometry.MaxPoint.X + 10 * cubeLength;
				yy = Geometry.MinPoint.Y - 4 * cubeLength;
				yp = Geometry.MaxPoint.Y + 4 * cubeLength;
				zbottom = Geometry.MinPoint.Z;
				ztop = Geometry.MaxPoint.Z + 1 * cubeLength;
			}
			else if (DimType == DimensionType.HalfThreeDimensional)
			{
				xinlet = Geometry.MinPoint.X - 6 * cubeLength;
				xoutlet = Geometry.MaxPoint.X + 10 * cubeLength;
				// The half domain starts at y = 0, where ReplaceBoundaryConditions puts a symmetry
				// plane.
				yy = 0;
				yp = Geometry.MaxPoint.Y + 4 * cubeLength;
				zbottom = Geometry.MinPoint.Z;
				ztop = Geometry.MaxPoint.Z + 1 * cubeLength;
			}
			else if (Is2D)
			{
				xinlet = Geometry.MinPoint.X - 6 * cubeLength;
				xoutlet = Geometry.MaxPoint.X + 20 * cubeLength;
				// 2D runs use a slab two cells thick in y, e.g. -0.1 to 0.1 for dx = 0.1, with 20L
				// of wake instead of 10L.
				yy = -dx;
				yp = dx;
				zbottom = Geometry.MinPoint.Z;
				ztop = Geometry.MaxPoint.Z + 1 * cubeLength;
			}
			else
			{
				// Other dimension types get fixed x limits that do not scale with the cube size.
				xinlet = -6.5;
				xoutlet = 10.5;
				yy = -dx;
				yp = dx;
				zbottom = Geometry.MinPoint.Z;
				ztop = Geometry.MaxPoint.Z + 1 * cubeLength;
			}
			Point3D simMin = new Point3D(xinlet, yy, zbottom);
			Point3D simMax = new Point3D(xoutlet, yp, ztop);

			SimulationWrapper = new WindSimulation(ReferenceSpeed, WindDirection.W, new Temperature(293.15, TemperatureUnit.kelvin, 2), new LengthPoint(1), new LengthPoint(0.01),
												   simMin, simMax, GetSettings(cubeLength), Settings, InletProfile.Standard);

			// These values are written onto the wrapper's settings after construction, so they
			// override whatever the standard settings held.
			SimulationWrapper.Settings.ConvergenceResidual = 1E-9F;
			SimulationWrapper.Settings.UnderRelaxationFactorTurbulence = 0.5F;
			if (SimulationWrapper != null)
			{
				// The handlers go on before the simulation is added to the project, so they are in
				// place before it initialises or sets its boundaries.
				SimulationWrapper.BoundaryConditionsSet += SimulationWrapper_BoundaryConditionsSet;
				SimulationWrapper.InitializationComplete += SimulationWrapper_InitializationComplete;
				CFDProject.CurrentCFDProject.VentilationSimulations.Add(SimulationWrapper);
				NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "VentilationSimulations");
			}

			SetupComplete?.Invoke(this, null);
		}

		/// <summary>
		/// Refines the mesh with the cube-specific divide rule instead of the normal adaption and
		/// must run after the simulation exists. Each pass clears the flags on every leaf voxel,
		/// lets the divide function flag directions, and divides only the flagged voxels. It stops
		/// early when a pass flags nothing, and runs at most MaxLevel - 1 passes, e.g. 9 with the
		/// MaxLevel of 10 set in GetSettings.
		/// </summary>
		internal void AdaptOctreeForSMC()
		{
			CFDOctree octree = SimulationWrapper.Simulation.Octree;
			octree.PreBatchAdaption();
			Action<List<CFDVoxel>> divideFunction = OctreeDivideFunctions.SurfaceMountedCubeDivide(Shape.ReferenceLength);
			int numIterations = octree.Settings.MaxLevel - 1;
			for (int i = 0; i < numIterations; i++)
			{
				var undividedVoxels = octree.GetUndividedVoxels();
				undividedVoxels.ForEach(v => v.ResetDirectionsToAdapt());
				divideFunction(undividedVoxels);
				var votd = undividedVoxels.Where(v => v.AnyDirectionsToAdaptTrue()).ToList();
				if (votd.Count == 0)
					break;
				octree.DivideVoxels(votd, true);
			}
			
			// Freezing the leaves fixes this mesh, and the finalise and post-adapt steps must
			// follow so the solver and display use the new cells.
			octree.ForAllUndividedVoxels(v => v.Freeze());
			octree.PostBatchAdaption();
			octree.FinalizeOctreeCreation();
			SimulationWrapper.Simulation.PostAdaptMesh();
			SimulationWrapper.RefreshOctreeEntities();
		}

		private void SimulationWrapper_BoundaryConditionsSet(object sender, EventArgs e)
		{
			ReplaceBoundaryConditions();
		}

		/// <summary>
		/// Runs when the simulation reports its default boundaries, so these replacements take the
		/// place of the defaults rather than being overwritten by them.
		/// </summary>
		private void ReplaceBoundaryConditions()
		{
			// Only the first PlusK condition is removed before the PlusK wall is added. The ground
			// condition is kept.
			var minusKBoundary = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.PlusK);
			if (minusKBoundary != null)
			{
				SimulationWrapper.Simulation.BoundaryConditions.Remove(minusKBoundary);
			
			}
			// The new top boundary is a wall named "Top Wall" with 0 as its last argument.
			BoundaryCondition plusKWall = new Wall(SimulationWrapper.Simulation, OctreeBoundary.PlusK, "Top Wall", 0f);
			SimulationWrapper.Simulation.BoundaryConditions.Add(plusKWall);

			// Each of the two side boundaries is removed once, whichever of the two filters it
			// matches, before the new pair is added.
			BoundaryCondition plusJ = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.MinusJ);
			BoundaryCondition minusJ = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.PlusJ);
			if (plusJ != null)
				SimulationWrapper.Simulation.BoundaryConditions.Remove(plusJ);
			if (minusJ != null)
				SimulationWrapper.Simulation.BoundaryConditions.Remove(minusJ);
			BoundaryCondition plusJBC, minusJBC;
			if (DimType == DimensionType.ThreeDimensional)
			{
				plusJBC = new Wall(SimulationWrapper.Simulation, OctreeBoundary.PlusJ, "+j Wall", 0f);
				minusJBC = new Wall(SimulationWrapper.Simulation, OctreeBoundary.MinusJ, "-j Wall", 0f);
			} 
			else if (DimType == DimensionType.HalfThreeDimensional)
			{
				plusJBC = new Wall(SimulationWrapper.Simulation, OctreeBoundary.PlusJ, "+j Wall", 0f);
				// In the half case the -j face lies at y = 0, so a symmetry plane there stands for
				// the mirrored other half.
				minusJBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.MinusJ, "-j Symmetry");
			}
			else if (Is2D)
			{
				plusJBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusJ, "+j Symmetry");
				minusJBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.MinusJ, "-j Symmetry");
			}
			else
			{
				plusJBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusJ, "+j Symmetry");
				minusJBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.MinusJ, "-j Symmetry");
			}
	
			SimulationWrapper.Simulation.BoundaryConditions.Add(plusJBC);
			SimulationWrapper.Simulation.BoundaryConditions.Add(minusJBC);

			// Every Wall in the list gets zero roughness, including walls kept from the defaults
			// as well as those added here.
			SimulationWrapper.Simulation.BoundaryConditions.Where(bc => bc is Wall).ToList().ForEach(bc => (bc as Wall).RoughnessLength = 0.0F);
			SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.MinusI);
		}

		/// <summary>
		/// Voxel sizes come from the cube length instead of automatic sizing. For L = 1 and 10
		/// voxels, VoxelMaxSize = 1 / 3.3 ≈ 0.303, the initial edge limit ≈ 0.076 and the final
		/// edge limit ≈ 0.019.
		/// </summary>
		private CFDOctreeSettings GetSettings(float cubeLength)
		{
			CFDOctreeSettings settings = WindSimulation.StandardWindSimulationOctreeSettings();
			settings.AutoAdjustVoxelMaxSize = false;
			settings.AutoAdjustVoxelMinSize = false;
			settings.MaxLevel = 10;
			// XZ 2D mode is set here for the 2D types.
			if (Is2D)
				settings.TwoDimType = TwoDimensionalType.XZ;
			settings.Is2D = Is2D;
			float voxelMaxSize = Shape.ReferenceLength / (NumVoxelsAcrossCube * 0.33F);
			settings.VoxelMaxSize = voxelMaxSize;
			settings.BoundaryLayerGrading = false;
			settings.MinimumInitialEdgeLength = voxelMaxSize / 4;
			settings.MinimumEdgeLength = voxelMaxSize / 16;
			// This divide function is stored in the settings for the octree to use when it
			// restricts division.
			settings.RestrictDivideFunction = new OctreeDivideFunctions(DivideFunctionType.SMCRestrict);
			return settings;
		}
		/// <summary>
		/// The output handlers are attached only once initialisation has finished, and this handler
		/// then removes itself so they are attached once.
		/// </summary>
		private void SimulationWrapper_InitializationComplete(object sender, EventArgs e)
		{
			SimulationWrapper.Simulation.SimulationPaused += SimulationWrapper_OutputData;
			SimulationWrapper.Simulation.SimulationComplete += SimulationWrapper_OutputData;
			SimulationWrapper.InitializationComplete -= SimulationWrapper_InitializationComplete;
		}

		/// <summary>
		/// Samples four vertical lines at x = -0.4, -0.2, 0.2 and 0.4, each with 50 points from z =
		/// 1 toward z = 2. Each point is located in the octree, and the listed variables are
		/// interpolated within its voxel. Rows are then copied to the clipboard as comma-separated
		/// text.
		/// </summary>
		private void SimulationWrapper_OutputData(object sender, EventArgs e)
		{
			var octree = SimulationWrapper.Simulation.Octree;
			float[] hListArray = new float[] { -0.4F, -0.2F, 0.2F, 0.4F };
			int numPts = 50;
			float[][] arrayOfArrays = new float[numPts][];
			float L = Shape.ReferenceLength;
			float URef = (float)ReferenceSpeed.Value;
			Point3D p, p1 = new Point3D(0, 0, 1), p2 = new Point3D(0, 0, 2);
			
			Point3F octreePoint = new Point3F();
			var variables = new List<Func<CFDNode, float>>
			{
				n => (float)(octreePoint.Z) / L,
				n => n.U.Value / URef,
				n => n.k.Value,
				n => -n.mut * (n.U.dZ + n.W.dX) / (URef.Squared()),
				n => (-2 * n.mut * n.W.dZ + 2f / 3 * n.k.Value) / (URef.Squared())
			};
			// Under a Reynolds stress model the last two columns become square roots of the wu and
			// ww stresses instead of the eddy-viscosity estimates.
			if (SimulationWrapper.Settings.HasReynoldsStressModel())
				variables = new List<Func<CFDNode, float>>
			   {
				   n => (float)(octreePoint.Z) / L,
				   n => n.U.Value / URef,
				   n => n.k.Value,
				   n => (float)Math.Sqrt(n.wu.Value),
				   n => (float)Math.Sqrt(n.ww.Value)
			   };
			for (int i = 0; i < hListArray.Length; i++)
			{
				p1.X = hListArray[i];
				p2.X = hListArray[i];
				for (int pt = 0; pt < numPts; pt++)
				{
					// fraction runs from 0 to 0.98, so the last sample is at z = 1.98 and z = 2
					// itself is never sampled; for example pt = 25 gives z = 1.5.
					double fraction = (double)pt / numPts;
					p = p1 * (1 - fraction) + p2 * fraction;
					octreePoint = (Point3F)octree.FromGlobalToOctree(p);
					// Points outside the root voxel are skipped, so their row stays null and
					// becomes an empty line.
					if (octree.Voxel.ContainsPoint(octreePoint))
					{
						var voxel = octree.GetContainingVoxel(octreePoint);
						var pointValues = voxel.InterpolateWithinVoxel(octreePoint, variables).Select(v => (float)v).ToArray();
						if (arrayOfArrays[pt] == null)
							arrayOfArrays[pt] = new float[hListArray.Length * variables.Count];
						int offset = i * variables.Count;
						pointValues.CopyTo(arrayOfArrays[pt], offset);
					}
				}
			}
			StringBuilder builder = new StringBuilder();
			for (int j = 0; j < arrayOfArrays.Length; j++)
				builder.Append(string.Join(",", arrayOfArrays[j] ?? new float[0])).AppendLine();
			// The clipboard is set through the application dispatcher, which runs the call on the
			// UI thread even when this event is raised elsewhere.
			Application.Current.Dispatcher.Invoke(() =>
			{
				Clipboard.SetText(builder.ToString(), TextDataFormat.CommaSeparatedValue);

			});
				
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler SetupComplete;
	}

	/// <summary>
	/// Follows the same event-driven set-up as the cube case but with a body clear of the ground
	/// and a much larger domain.
	/// </summary>
	class FlowAroundBluffBody : INotifyPropertyChanged
	{
		internal Speed ReferenceSpeed { get; set; }
		internal WindSimulation SimulationWrapper { get; set; }
		internal Shape Shape { get; set; }
		internal Transformation Transformation { get; set; }
		internal Geometry.Geometry Geometry { get; set; }
		internal float ReynoldsNumber { get; set; }
		internal bool Is2D { get { return DimType == DimensionType.TwoDimensionalXY || DimType == DimensionType.TwoDimensionalXZ; } }
		internal DimensionType DimType { get; set; }
		internal CFDSettings Settings { get; set; }

		internal FlowAroundBluffBody(Shape shape, float Re, DimensionType dimType, Transformation transformation = null)
		{
			Shape = shape;
			ReynoldsNumber = Re;
			Settings = WindSimulation.StandardWindSimulationSettings();

			SiteConditions sites = new SiteConditions();
			Fluid fluid = Settings.Fluid;
			// Density is taken at Fluid.NormalPressure and 283.15 K, so the speed below is Re ×
			// MolecularViscosity / (density × L).
			float density = fluid.CalcDensity(Fluid.NormalPressure, 283.15F);
			ReferenceSpeed = new Speed(ReynoldsNumber * fluid.MolecularViscosity / (density * shape.ReferenceLength));
			DimType = dimType;
			InsightMesh mesh = shape.GenerateEntity();
			if (transformation != null)
				mesh.TransformBy(transformation);
			Layer layer = new Layer("Body", Color.FromArgb(150, Color.DarkBlue));
			AppViewModel.Viewport.Layers.Add(layer);
			mesh.LayerIndex = AppViewModel.Viewport.Layers.IndexOf(layer);
			AppViewModel.Viewport.AddRemoveEntities(mesh, layer, true);
			Geometry = new Geometry.Geometry(mesh, layer, true);
			Project.Current.Geometry.Add(Geometry);
			Project.Current.NotifyDisplayObjectsChanged();
			AppViewModel.CurrentBase.FireGeometryChanged();
			Geometry.OctreeComplete += Geometry_OctreeComplete;
		}

		void Geometry_OctreeComplete(object sender, EventArgs e)
		{
			Geometry.OctreeComplete -= Geometry_OctreeComplete;
			Geometry.CalcBoundingBox();

			float refer = Shape.ReferenceLength;
			// The domain extends 10L upstream, 20L downstream, and 10L on every other side.
			double xinlet = Geometry.MinPoint.X - 10 * refer;
			double xoutlet = Geometry.MaxPoint.X + 20 * refer;
			double yy = Geometry.MinPoint.Y - 10 * refer;
			double yp = Geometry.MaxPoint.Y + 10 * refer;
			double zbottom = Geometry.MinPoint.Z - 10 * refer;
			double ztop = Geometry.MaxPoint.Z + 10 * refer;

			// The tight 3D case clips z to the body's own height, so the top and bottom faces
			// touch it.
			if (DimType == DimensionType.ThreeDimensionalTight)
			{
				zbottom = Geometry.MinPoint.Z;
				ztop = Geometry.MaxPoint.Z;
			}

			Point3D simMin, simMax;
			if (DimType == DimensionType.TwoDimensionalXY)
			{
				// The 2D XY slab is ±0.01L thick in z; the XZ slab below uses the same thickness
				// in y.
				simMin = new Point3D(xinlet, yy, -0.01 * refer);
				simMax = new Point3D(xoutlet, yp, 0.01 * refer);
			}
			else if (DimType == DimensionType.TwoDimensionalXZ)
			{ 
				simMin = new Point3D(xinlet, -0.01 * refer, zbottom);
				simMax = new Point3D(xoutlet, 0.01 * refer, ztop);
			}
			else if (DimType == DimensionType.HalfThreeDimensional)
			{
				// The half case starts at z = 0 and keeps the full y extent.
				simMin = new Point3D(xinlet, yy, 0);
				simMax = new Point3D(xoutlet, yp, ztop);
			}
			else
			{
				simMin = new Point3D(xinlet, yy, zbottom);
				simMax = new Point3D(xoutlet, yp, ztop);
			}
			SimulationWrapper = new WindSimulation(ReferenceSpeed, WindDirection.W, Temperature.NTP, new LengthPoint(1), new LengthPoint(0.01),
												   simMin, simMax, GetSettings(), Settings, InletProfile.Standard);
			SimulationWrapper.Settings.ConvergenceResidual = 1E-9F;
			if (SimulationWrapper != null)
			{
				SimulationWrapper.BoundaryConditionsSet += SimulationWrapper_BoundaryConditionsSet;
				// Unlike the cube case, output is attached right after construction, and also to
				// InitializationComplete; the output handler is empty.
				SimulationWrapper.InitializationComplete += SimulationWrapper_OutputData;
				SimulationWrapper.Simulation.SimulationPaused += SimulationWrapper_OutputData;
				SimulationWrapper.Simulation.SimulationComplete += SimulationWrapper_OutputData;
				CFDProject.CurrentCFDProject.VentilationSimulations.Add(SimulationWrapper);
				NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "VentilationSimulations");
			}

			SetupComplete?.Invoke(this, null);
		}

		private void SimulationWrapper_BoundaryConditionsSet(object sender, EventArgs e)
		{
			ReplaceTopAndbottomWithSymmetry();
		}

		/// <summary>
		/// In the XZ and tight 3D cases the top and bottom boundaries become symmetry planes, and
		/// in XY the ±j faces do. Other dimension types keep their default boundaries. Only the
		/// first match per direction is removed.
		/// </summary>
		private void ReplaceTopAndbottomWithSymmetry()
		{
			if (DimType == DimensionType.TwoDimensionalXZ)
			{
				var minusK = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.MinusK);
				var plusK = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.PlusK);
				if (minusK != null)
					SimulationWrapper.Simulation.BoundaryConditions.Remove(minusK);
				if (plusK != null)
					SimulationWrapper.Simulation.BoundaryConditions.Remove(plusK);
				BoundaryCondition plusKBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusK, "Top Symmetry");
				BoundaryCondition minusKBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.MinusK, "Bottom Symmetry");
				SimulationWrapper.Simulation.BoundaryConditions.Add(plusKBC);
				SimulationWrapper.Simulation.BoundaryConditions.Add(minusKBC);
			}
			else if (DimType == DimensionType.TwoDimensionalXY)
			{
				var minusJBCore = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.MinusJ);
				var plusJBCore = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.PlusJ);
				if (minusJBCore != null)
					SimulationWrapper.Simulation.BoundaryConditions.Remove(minusJBCore);
				if (plusJBCore != null)
					SimulationWrapper.Simulation.BoundaryConditions.Remove(plusJBCore);
				BoundaryCondition plusJBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusJ, "+j Symmetry");
				BoundaryCondition minusJBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.MinusJ, "-j Symmetry");
				SimulationWrapper.Simulation.BoundaryConditions.Add(plusJBC);
				SimulationWrapper.Simulation.BoundaryConditions.Add(minusJBC);
			}
			else if (DimType == DimensionType.ThreeDimensionalTight)
			{
				var minusKBoundary = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.MinusK);
				var plusKBoundary = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.PlusK);
				if (minusKBoundary != null)
					SimulationWrapper.Simulation.BoundaryConditions.Remove(minusKBoundary);
				if (plusKBoundary != null)
					SimulationWrapper.Simulation.BoundaryConditions.Remove(plusKBoundary);
				BoundaryCondition plusKBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusK, "Top Symmetry");
				BoundaryCondition minusKBC = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.MinusK, "Bottom Symmetry");
				SimulationWrapper.Simulation.BoundaryConditions.Add(plusKBC);
				SimulationWrapper.Simulation.BoundaryConditions.Add(minusKBC);
			}
		}
		/// <summary>
		/// For L = 1 this gives voxels of at most 0.423 and edges down to 0.01, with MaxLevel 5;
		/// the 2D plane follows the dimension type.
		/// </summary>
		private CFDOctreeSettings GetSettings()
		{
			CFDOctreeSettings settings = WindSimulation.StandardWindSimulationOctreeSettings();
			settings.AutoAdjustVoxelMaxSize = false;
			settings.AutoAdjustVoxelMinSize = false;
			settings.VoxelMaxSize = Shape.ReferenceLength * 0.423F;
			settings.BoundaryLayerGrading = false;
			if (Is2D)
				settings.TwoDimType = DimType == DimensionType.TwoDimensionalXY ? TwoDimensionalType.XY : TwoDimensionalType.XZ;
			settings.Is2D = Is2D;
			settings.MinimumEdgeLength = Shape.ReferenceLength / 100;
			settings.MaxLevel = 5;
			return settings;
		}

		private void SimulationWrapper_OutputData(object sender, EventArgs e)
		{
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler SetupComplete;
	}

	

	/// <summary>
	/// ReferenceLength is used to scale the inlet speed, the domain size and the voxel sizes in
	/// both test cases.
	/// </summary>
	abstract class Shape
	{
		internal abstract InsightMesh GenerateEntity();
		internal float ReferenceLength { get; set; }
	}

	class Box : Shape
	{
		private float Dx, Dy, Dz;
		internal Box(float dx) : this(dx, dx, dx) { }
		internal Box(float dx, float dy, float dz)
		{
			Dx = dx; Dy = dy; Dz = dz;
			// The reference length is the cube root of the volume, so Box(2, 4, 1) gives 2 and
			// Box(1) gives 1.
			ReferenceLength = (float)Math.Pow(dx * dy * dz, 1.0 / 3.0);
		}

		internal override InsightMesh GenerateEntity()
		{
			Mesh mesh = Mesh.CreateBox(Dx, Dy, Dz);
			// Centres the box on the origin in all three axes.
			mesh.Translate(-0.5 * Dx, -0.5 * Dy, -0.5 * Dz);
			return new InsightMesh(mesh, true);
		}
	}

	class Sphere : Shape
	{
		internal Sphere(float radius)
		{
			// For a sphere the reference length is its radius, and that radius is also passed to
			// CreateSphere.
			ReferenceLength = radius;
		}
		internal override InsightMesh GenerateEntity()
		{
			return new InsightMesh(Mesh.CreateSphere(ReferenceLength, 36, 20), true);
		}
	}
}
