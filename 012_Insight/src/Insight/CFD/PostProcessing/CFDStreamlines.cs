using devDept.Eyeshot.Labels;
using System;
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.PostProcessing;
using Insight.UserInterface;
using Insight.ViewModels;
using devDept.Geometry;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;

namespace Insight.CFD.PostProcessing
{
	/// <summary>
	/// A CFDVisual subclass for creating and storing streamlines.
	/// </summary>
	[Serializable]
	public abstract class CFDStreamlines : CFDVisual, INotifyPropertyChanged
    {	
        private double timeStep = 0.5;
        private int numTimeSteps = 500;
		private int numStreamlines = 100;
		private int lineWidth = 3;
		private StreamlineDirection direction = StreamlineDirection.ForwardAndBack;
		private StreamlineIntegrationMethod integrationMethod = StreamlineIntegrationMethod.FifthOrderRungeKutta;
		/// <summary>
		/// Not serialized, so after deserialization this field is null until GenerateCurves
		/// rebuilds it from the stored Streamlines.
		/// </summary>
		[NonSerialized]
		private List<Line> curves = new List<Line>();

		/// <summary>
		/// Gets a list of start points for the streamlines.
		/// </summary>
		/// <returns>A list of start points for the streamlines.</returns>
		internal abstract List<Point3D> GetStartPoints();
		
		/// <summary>
		/// A value indicating whether the streamlines are associated with a loaded simulation.
		/// </summary>
		internal override bool InProject
		{
			get { return CFDProject.CurrentCFDProject.Streamlines != null && CFDProject.CurrentCFDProject.Streamlines.Contains(this); }
		}

		/// <summary>
		/// The layer of the streamlines.
		/// </summary>
		internal override devDept.Eyeshot.Layer Layer
		{
			get
			{
				return AppViewModel.Viewport.StreamlinesLayer;
			}
		}

		/// <summary>
		/// Gets or sets the time record of the streamlines.
		/// </summary>
		[Browsable(false)]
		public override SimulationRecord TimeRecord
		{
			get { return base.TimeRecord; }
			set { base.TimeRecord = value; }
		}

		/// <summary>
		/// Gets or sets the time step for the streamline integration.
		/// </summary>
		[Category("Streamlines Parameters")]
		[DisplayName("Time Step, s")]
		[Description("The time step for the streamline integration.")]
		public double TimeStep
		{
			get { return timeStep; }
			set
			{
				timeStep = value;
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "TimeStep");
                // Setting IsUpToDate alone would only rebuild curves from the old paths; clearing
                // this flag makes GenerateEntities integrate them again.
                StreamlinesUpToDate = false;
            }
		}

		/// <summary>
		/// Gets or sets the number of time steps for the streamline integration.
		/// </summary>
		[Category("Streamlines Parameters")]
		[DisplayName("Number of Time Steps")]
		[Description("The number of time steps for the streamline integration.")]
		public int NumTimeSteps
		{
			get { return numTimeSteps; }
			set
			{
				numTimeSteps = value;
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "NumTimeSteps");
                StreamlinesUpToDate = false;
            }
		}

		/// <summary>
		/// Gets or sets the number of streamlines.
		/// </summary>
		[Category("Streamlines Parameters")]
		[DisplayName("Number of Streamlines")]
		[Description("The number of streamlines.")]
		public int NumStreamlines
		{
			get { return numStreamlines; }
			set
			{
				numStreamlines = value;
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "NumStreamlines");
                StreamlinesUpToDate = false;
            }
		}

		/// <summary>
		/// Gets or sets the width of the streamlines.
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Line Width")]
		[Description("The width of the line in pixels.")]
		public int LineWidth
		{
			get { return lineWidth; }
			set
			{
				// Widths below one pixel are raised to 1.
				if (value < 1)
				{
					value = 1;
				}
				lineWidth = value;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "LineWidth");
				// Curves are updated and the viewport redrawn only while the visual belongs to the
				// loaded project, and only on the UI thread.
				if (InProject)
				{
					InsightApp.InUIThread(
						delegate ()
						{
                            // Set the line width for generated curves
                            if (Curves != null)
                            {
                                Curves.ForEach(
                                    delegate(Line crv)
                                    {
                                        crv.LineWeight = lineWidth;
                                    });
                            }

                            AppViewModel.InvalidateViewport();
						});
				}
            }
		}

		/// <summary>
		/// Gets or sets the direction of the integration.
		/// </summary>
		[Category("Streamlines Parameters")]
		[DisplayName("Direction")]
		[Description("The direction of the integration.")]
		public StreamlineDirection Direction
		{
			get { return direction; }
			set
			{
				direction = value;
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "Direction");
                StreamlinesUpToDate = false;
            }
		}

		/// <summary>
		/// Gets or sets the integation method.
		/// </summary>
		[Browsable(false)]
		internal StreamlineIntegrationMethod IntegrationMethod
		{
			get { return integrationMethod; }
			set
			{
				integrationMethod = value;
			}
		}

		/// <summary>
		/// Gets or sets the streamlines.
		/// </summary>
		[Browsable(false)]
		internal List<Streamline> Streamlines { get; set; }
		
		/// <summary>
		/// Gets or sets the streamline start points.
		/// </summary>
		[Browsable(false)]
		internal List<Point3D> StartPoints { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether the streamlines have been calculated.
		/// </summary>
		[Browsable(false)]
		internal bool StreamlinesUpToDate { get; set; }

		/// <summary>
		/// Gets or sets the curves.
		/// </summary>
		[Browsable(false)]
		internal List<Line> Curves
		{
			get { return curves; }
			set { curves = value; }
		}
		
		/// <summary>
		/// Gets the remove command.
		/// </summary>
		[Browsable(false)]
		public override ICommand RemoveCommand
        {
            get { return new DelegateCommand(RemoveStreamline); }
        }

		/// <summary>
		/// Generates 3-D streamlines.
		/// </summary>
		internal override List<InsightMesh> GenerateEntities()
		{
            // Recalculate streamlines if they are out of date
			if (!StreamlinesUpToDate)
			{
				// Integration runs only when a parameter changed; otherwise the existing paths are
				// reused and only the curves are rebuilt.
				RefreshStreamlines();
			}

			// The returned list is always empty: streamline geometry is held in Curves, which the
			// add, remove and preview methods hand to the viewport themselves.
			List<InsightMesh> noMeshes0 = new List<InsightMesh>(NumStreamlines);

            // Generate streamline curves
            GenerateCurves();
            
			// Colouring applies to the curves, so it must follow GenerateCurves.
			RecolorEntities();
			
			return noMeshes0;
		}
		
		/// <summary>
		/// Generates the curves of the streamlines.
		/// </summary>
		internal void GenerateCurves()
		{
			// A new list replaces the old one; curves already in the viewport are not removed
			// here.
			Curves = new List<Line>();
            // Streamlines must already be set, either by RefreshStreamlines or by deserialization.
            foreach (Streamline strm in Streamlines)
            {
                strm.GenerateCurves(LineWidth, SimulationWrapper);
                Curves.AddRange(strm.Curve);
            }
        }

		/// <summary>
		/// Removes the streamline.
		/// </summary>
		public void RemoveStreamline(object param)
		{
			if (InProject)
			{
				// Curves are not part of Entities, so they are taken off the layer explicitly.
				AppViewModel.Viewport.AddRemoveEntities(Curves, Layer, false, true);
				Remove(param);
			}
		}

		/// <summary>
		/// Previews the visual.
		/// </summary>
		internal override void PreviewVisual()
		{
            if (SimulationWrapper == null || SimulationWrapper.Simulation == null) { return; }
			
			devDept.Eyeshot.Layer layer = AppViewModel.Viewport.PreviewLayer;
			Entities = GenerateEntities();
			AppViewModel.Viewport.AddRemoveEntities(Curves, layer, true, true);
			
			if (PreviewLabel != null)
			{
				if (Curves != null && Curves.Count > 0)
				{
					// The label is anchored at the start of the first curve; with no curves it
					// stays where it was.
					PreviewLabel.AnchorPoint = Curves[0].StartPoint;
				}
				PreviewLabel.Visible = true;
			}
			AppViewModel.InvalidateViewport();
		}

		/// <summary>
		/// Generates new streamlines and stores them in the Streamlines list.
		/// </summary>
		internal void RefreshStreamlines()
		{
            // GetStartPoints must return at least NumStreamlines points, or the loop below indexes
            // past its end.
            StartPoints = GetStartPoints();
            Streamlines = new List<Streamline>(NumStreamlines);

            // Above 50 streamlines the work is split into chunks of NumStreamlines / 8, e.g. 100
            // gives eight ranges of 12 and one of 4. NumStreamlines must be at least 1, since
            // Partitioner.Create throws on an empty range.
            int numParts = NumStreamlines > 50 ? 8 : 1;
            var rangePartitioner = System.Collections.Concurrent.Partitioner.Create(0, NumStreamlines, NumStreamlines / numParts);
            // Each range writes only its own indices, so the array needs no locking and keeps the
            // order of the start points.
            Streamline[] parallelStreamlines = new Streamline[NumStreamlines];
            System.Threading.Tasks.Parallel.ForEach(rangePartitioner, (partRange) =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; ++i)
                {
                    parallelStreamlines[i] = new Streamline(SimulationWrapper.Simulation.Octree, StartPoints[i], TimeStep, NumTimeSteps, Direction, IntegrationMethod);
                }
            });
            Streamlines = parallelStreamlines.ToList();
            // Marked current only after every path has been integrated.
            StreamlinesUpToDate = true;
		}
				
		/// <summary>
		/// Adds streamlines to the viewport.
		/// </summary>
		protected override void AddEntities(bool invalidate = true)
		{
			AppViewModel.Viewport.AddRemoveEntities(Curves, Layer, true, invalidate);
			base.AddEntities(true);
		}

		/// <summary>
		/// Removes streamlines from the viewport.
		/// </summary>
		protected override void RemoveEntities(bool invalidate = true)
		{
			AppViewModel.Viewport.AddRemoveEntities(Curves, Layer, false, invalidate);
			base.RemoveEntities(invalidate);
		}
		
		/// <summary>
		/// Clears the entities.
		/// </summary>
		protected override void ClearEntities()
		{
			base.ClearEntities();
			// Only the list is reset; the old curves are not taken out of the viewport here.
			Curves = new List<Line>();
        }

        /// <summary>
		/// Adds streamlines to the container.
		/// </summary>
		internal override void AddToContainer()
		{
			CFDProject.CurrentCFDProject.Streamlines.Add(this);
		}

		/// <summary>
		/// Removes streamlines from the container.
		/// </summary>
		internal override void RemoveFromContainer()
		{
			CFDProject.CurrentCFDProject.Streamlines.Remove(this);
		}
		
		/// <summary>
		/// Notifies that a certain property has changed.
		/// </summary>
		internal override void NotifyChanged(string propertyName)
		{
			NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
		}
		
		/// <summary>
		/// Colors all the entities by the Color property.
		/// </summary>
		internal override void ColorByEntityColor()
		{
			InsightApp.InUIThread(
				delegate(){
					Map.Regen();
					if (Streamlines != null) 
                    { 
                        Streamlines.ForEach(delegate(Streamline s)
					    {
						    // Entries may be null, so each one is checked before colouring.
						    if (s != null) { s.ColorCurves(Color); }
					    });
                    }
					AppViewModel.InvalidateViewport();
				});
		}
        
		/// <summary>
		/// Colors all the entities by the Map.
		/// </summary>
		internal override void ColorByColorMap()
		{
			InsightApp.InUIThread(
				delegate(){
			        // With the default style the project's default colour map is used instead of
			        // this visual's own Map.
			        ColorMap map = (ColorMethod == ColorStyle.DefaultColorMap) ? CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap : Map;
					map.Regen();
					if (Streamlines != null) 
                    {
                        Streamlines.ForEach(delegate (Streamline s)
					    {
						    if (s != null)
						    {
								s.ColorCurves(map);
						    }
					    });
                    }
					AppViewModel.InvalidateViewport();
				});
		}

        internal override void AddEntitiesAfterDeserialization()
        {
            // Paths are not integrated again here. Curves are rebuilt from them and recoloured
            // before the base class adds them.
            GenerateCurves();
            RecolorEntities();
            base.AddEntitiesAfterDeserialization();
        }

        /// <summary>
        /// Sets the name of the streamlines.
        /// </summary>
        protected override void SetAutoName()
        {
            Name = "Streamlines";
        }

		/// <summary>
		/// Raised when a property on the ColorMap has changed.
		/// </summary>
		protected override void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Map changes during a regeneration are ignored, and renaming the map needs no
			// recolour.
			if (!IsRegenActive)
			{
				if (InProject)
				{
					if (e.PropertyName != "Name" && e.PropertyName != "AutoName") 
					{	
						RecolorEntities();
					}
				}
			}
		}

		/// <summary>
		/// Occurs after a property value changes.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
    }
}
