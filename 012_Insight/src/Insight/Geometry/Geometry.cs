#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.ComponentModel;
using LogicNP.CryptoLicensing;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using System.IO;
using Insight;
using Insight.Common.Interfaces;
using devDept.Geometry;
using devDept.Eyeshot.Labels;
using Insight.ViewModels;
using System.Threading.Tasks;
using System.Windows;
using Insight.UserInterface;
using Insight.CreateGeometry;
using System.Drawing;
using System.Diagnostics;
using System.IO.Compression;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Insight.Geometry
{
	/// <summary>
	/// The geometry is an object representing original input CAD data. Geometry is 
	/// spatially subdivided into voxels with the Octree and contains triangles with subsequent 
	/// vertices with associated material IDs. 
	/// </summary>
	[Serializable]
	public partial class Geometry : IAnalysisObject, IUpToDate, IViewModel, INotifyPropertyChanged, IDataErrorInfo, ITranslate, IScale, IRotate, IDeserializationCallback, ICopy, IHighlight
	{
		#region Member Variables
		/// <summary>
		/// Initialized to maximum depth for the tree (currently 8).
		/// </summary>
		private const int DefaultOctreeLevelsForGeometry = 8;

		#region My Members

		/// <summary>
		/// Cleared around batch octree rebuilds (crop, simplify, update-all) and set back to true
		/// when they finish.
		/// </summary>
		internal bool isReportingProgress = true;

		private object lockObj = new object();
		private bool? visible;
		private Color faceColor;
		private GeometryColorMethod colorMethod;
		private string Filename;
		private string name;
		private bool recordedOctreeVisibile;
		private bool isUpToDate = true;

		/// <summary>
		/// Alpha of FaceColor as last set while not faded. Faded scales from this value, so fading
		/// twice does not compound.
		/// </summary>
		internal int unfadedAlpha;

		private bool labelVisible;
		/// <summary>
		/// Matches DefaultOctreeLevelsForGeometry. OnDeserialization resets octreeLevels and
		/// octreeMaxVoxels to their defaults, so saved values for these two do not survive a load.
		/// </summary>
		private int octreeLevels = DefaultOctreeLevelsForGeometry;
		private int octreeMaxTriangles = 8;
		private int octreeMaxVoxels = 50000;

		internal bool reportSimplification;

		/// <summary>
		/// Not serialized, so a loaded geometry starts at false and the first Visible = true adds
		/// its entities to the viewport.
		/// </summary>
		[NonSerialized]
		private bool entitiesAdded;

		/// <summary>
		/// Not serialized. A loaded or cloned geometry has no octree until GenerateOctree runs.
		/// </summary>
		[NonSerialized]
		private GeometryOctree octree;

		private bool highlighted;
		private bool faded;

		[NonSerialized]
		private List<Entity> octreeEntities;

		private bool octreeVisible;
		private bool showNormals;
		private double chordError;
		private bool disabled;
		private double preProcessingTime;

		/// <summary>
		/// Not serialized. OnDeserialization calls CalcBoundingBox to restore both corners.
		/// </summary>
		[NonSerialized]
		private Point3D minPoint;

		[NonSerialized]
		private Point3D maxPoint;

		private double initialNumTriangles;
		private int removedTriangles;
		private double compression;
		private double currentCompression;
		private bool isvalid;
		#endregion
		#endregion

		#region Properties

		#region My Properties

		/// <summary>
		/// The layer view models belonging to this geometry.
		/// </summary>
		[Browsable(false)]
		public ObservableCollection<LayerViewModel> LayerViewModels { get; set; }

		[Browsable(false)]
		internal GeometryOctree Octree
		{
			get { return octree; }
			set
			{
				octree = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the face coloring is set by the layer or geometry Face property. Viewing Options
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Color Method")]
		[Description("Sets whether the face coloring is set by the layer or geometry Face property.")]
		public GeometryColorMethod ColorMethod
		{
			get
			{
				return colorMethod;
			}
			set
			{
				colorMethod = value;
				// Highlighting overrides every colour method. The chosen method is still stored in
				// colorMethod, and the Highlighted setter reassigns it so the normal colours come
				// back when highlighting is turned off.
				if (Highlighted)
				{
					foreach (LayerViewModel lvm in LayerViewModels)
					{
						lvm.IsActive = false;
						lvm.Layer.Color = Project.Current.ProjectSettings.AutoHighlightColor;
					}

					// change local entity colors
					for (int i = 0; i < Entities.Count; i++)
					{
						// Entities must draw by layer for the highlight colour on the layers to
						// show.
						Entities[i].ColorMethod = colorMethodType.byLayer;
					}
				}
				else if (colorMethod == GeometryColorMethod.Layer || ColorMethod == GeometryColorMethod.Geometry || ColorMethod == GeometryColorMethod.ProjectDefault)
				{
					// change the local layer colors
					if (ColorMethod == GeometryColorMethod.Geometry || ColorMethod == GeometryColorMethod.ProjectDefault)
					{
						// Geometry mode uses FaceColor and ProjectDefault uses the project colour.
						// Only Layer.Color is overwritten; lvm.Color keeps each layer's own colour
						// so Layer mode can restore it.
						Color tempColor = ColorMethod == GeometryColorMethod.Geometry ? FaceColor : Project.Current.ProjectSettings.DefaultGeometryColor;
						foreach(LayerViewModel lvm in LayerViewModels)
						{
							lvm.IsActive = false;
							lvm.Layer.Color = tempColor;
						}
					}
					else
					{
						foreach (LayerViewModel lvm in LayerViewModels)
						{
							lvm.IsActive = true;
							// Layer mode restores each layer's own colour from its view model.
							lvm.Layer.Color = lvm.Color;
						}
					}

					// change local entity colors
					for (int i = 0; i < Entities.Count; i++)
					{
						Entities[i].ColorMethod = colorMethodType.byLayer;
					}
				}
				else
				{
					// change local entity colors
					for (int i = 0; i < Entities.Count; i++)
					{
						// Entity mode: each entity shows its own Color and the layer colours are
						// left unchanged.
						Entities[i].ColorMethod = colorMethodType.byEntity;
					}
				}

				// The colour assignments above set layer colours again at full alpha, so setting
				// Faded again puts the reduced alpha back on them.
				if (Faded)
					Faded = true;

				NotifyPropertyChanged("ColorMethod");
				AppViewModel.InvalidateViewport(false);
			}
		}

		/// <summary>
		/// Gets or sets whether the entire geometry is visible in the main window.Appearance
		/// </summary>
		[Category("Appearance")]
		[Description("Sets whether the entire geometry is visible in the main window.")]
		public bool? Visible
		{
			get
			{
				return visible;
			}
			set
			{
				visible = value;
				// Invalidation is held while every layer changes. The caller's previous hold value
				// is restored, not false, so an outer hold stays in place; one invalidate then
				// follows.
				bool holdOldVisible = AppViewModel.HoldViewportInvalidate;
				AppViewModel.HoldViewportInvalidate = true;
				// Entities reach the viewport lazily, on the first time the geometry is shown.
				if (!entitiesAdded && visible != null && visible.Value)
				{
					AddEntitiesToViewport();
				}
				// Null means mixed layer visibility, so the individual layer states are left as
				// they are.
				if (visible != null && visible != null)
				{
					bool visBool = visible.Value;

					foreach (LayerViewModel layer in LayerViewModels)
					{
						if (layer.Visible != visBool)
						{
							// communicateVisible is off only for this assignment and is always set
							// back to true.
							layer.communicateVisible = false;
							layer.Visible = visBool;
							layer.communicateVisible = true;
						}
					}
				}

				// The label is hidden only when Visible is false. For true or null it follows
				// LabelVisible.
				if (visible == false)
				{
					if (GeometryLabel != null)
						GeometryLabel.Visible = false;
				}
				else
				{
					if (GeometryLabel != null)
						GeometryLabel.Visible = LabelVisible;
				}
				AppViewModel.HoldViewportInvalidate = holdOldVisible;

				AppViewModel.InvalidateViewport(true);
				NotifyPropertyChanged("Visible");
			}
		}

		/// <summary>
		/// Used during geometry loading to indicate that entities have been added to the working thread
		/// to be when Visible is set to true, the entities are added to the viewport
		/// </summary>
		internal void AddEntitiesToViewport(bool invalidate = true)
		{
			// With no viewport the flag stays false and a later call tries again. Entities are
			// added at most once.
			if (!entitiesAdded && AppViewModel.Viewport != null)
			{
				AppViewModel.Viewport.AddEntities(Entities, null, invalidate);
				entitiesAdded = true;
			}
		}

		[Browsable(false)]
		bool IAnalysisObject.Visible
		{
			get
			{
				// Mixed visibility (null) reads as not visible through IAnalysisObject.
				return Visible == true;
			}
			set
			{
				Visible = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the label is shown for the geometry. Visible must be set to True for this to have an effect.
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Show Label")]
		[Description("Sets whether the label is shown for the geometry. Visible must be set to True for this to have an effect.")]
		public bool LabelVisible
		{
			get
			{
				return labelVisible;
			}
			set
			{
				labelVisible = value;
				if (AppViewModel.Viewport != null)
				{
					// The label shows only when LabelVisible is set and Visible is not false. Null
					// counts as visible here.
					AppViewModel.Viewport.SetLabelVisibility(GeometryLabel, value && visible != false, true);
				}
				NotifyPropertyChanged("LabelVisible");
			}
		}

		/// <summary>
		/// Gets or sets whether the octree partition of the geometry is up-to-date
		/// with the current geometry. False if the number of lines has changed, or if the geometry has been transformed. Analysis
		/// </summary>
		[Browsable(false)]
		public bool IsUpToDate
		{
			get
			{
				return isUpToDate;
			}
			set
			{
				isUpToDate = value;

				NotifyPropertyChanged("IsUpToDate");

				// Only geometries already in the project notify it. During construction the
				// geometry is not in the list yet.
				if(Project.Current.Geometry.Contains(this))
				{
					Project.Current.GeometryStateChanged(this);
				}
			}
		}

		/// <summary>
		/// Gets or sets the current face color used in geometry color overriding (in the Properties window)
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Color")]
		[Description("The color of the geometry. Only effective if Color Method is set to Geometry.")]
		public Color FaceColor
		{
			get
			{
				return faceColor;
			}
			set
			{
				faceColor = value;
				if (ColorMethod == GeometryColorMethod.Geometry)
				{
					// Only Geometry mode pushes the new colour to the layers at once. Other modes
					// pick it up the next time ColorMethod is applied.
					LayerViewModels.ToList().ForEach((l) => l.Layer.Color = faceColor);
				}
				// While faded, the new alpha is not recorded, so unfading restores the alpha
				// recorded before.
				if (!Faded)
				{
					unfadedAlpha = faceColor.A;
				}
				NotifyPropertyChanged("FaceColor");
				
				AppViewModel.InvalidateViewport(false);
			}
		}

		/// <summary>
		/// Gets or sets whether the geometry is highlighted or not in the viewport.
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Highlight")]
		[Description("Highlights the geometry in the main window.")]
		public bool Highlighted
		{
			get
			{
				return highlighted;
			}
			set
			{
				highlighted = value;
				ColorMethod = colorMethod;

				NotifyPropertyChanged("Highlighted");
			}
		}

		[Browsable(false)]
		internal bool Faded
		{
			get
			{
				return faded;
			}
			set
			{
				faded = value;
				// Faded alpha is 30% of unfadedAlpha. For example, 255 gives 76, because
				// Math.Round takes 76.5 to the even value, and 200 gives 60.
				int newA = faded ? (int)Math.Round(0.3 * unfadedAlpha) : unfadedAlpha;

				if(ColorMethod == GeometryColorMethod.Geometry || ColorMethod == GeometryColorMethod.ProjectDefault)
				{
					foreach(LayerViewModel lvm in LayerViewModels)
					{
						// Keeps each layer's RGB and replaces only the alpha.
						lvm.Layer.Color = Color.FromArgb(newA, lvm.Layer.Color);
					}
				}
				else if (ColorMethod == GeometryColorMethod.Layer)
				{
					foreach(LayerViewModel lvm in LayerViewModels)
					{
						lvm.Faded = faded;
					}
				}
				else if(ColorMethod == GeometryColorMethod.Entity)
				{
					for (int i = 0; i < Entities.Count; i++)
					{
						Entities[i].Color = Color.FromArgb(newA, Entities[i].Color);
					}
				}

				// Raised for FaceColor because the displayed alpha changed.
				NotifyPropertyChanged("FaceColor");
				// Layer view models get the faded flag in every colour method, not only in Layer
				// mode.
				foreach (LayerViewModel lvm in LayerViewModels)
				{
					lvm.Faded = faded;
				}
				AppViewModel.InvalidateViewport(false);
			}
		}

		/// <summary>
		/// Gets or sets whether or not to visualize the local geometry octree
		/// </summary>
		[Category("Appearance")]
		[DisplayName("View Octree")]
		[Description("Show the octree sub-division.")]
		[Browsable(false)]
		public bool OctreeVisible
		{
			get { return octreeVisible; }
			set
			{
				octreeVisible = value;

				if (Octree != null)
				{
					if (octreeVisible)
					{
						// The returned entities are kept so that hiding the octree can remove
						// exactly these from PreviewLayer.
						octreeEntities = Octree.ShowOctree(Color.Blue);
					}
					else
					{
						if(octreeEntities != null)
						{
							AppViewModel.Viewport.AddRemoveEntities(octreeEntities, AppViewModel.Viewport.PreviewLayer, false, true);
							octreeEntities = null;
						}
					}
				}

				NotifyPropertyChanged("OctreeVisible");
			}
		}

		/// <summary>
		/// Get/set whether or not to show the position normals. Testing
		/// </summary>
		[Category("Appearance")]
		[DisplayName("Show Normals")]
		[Description("Show the normals for the objects.")]
		[Browsable(false)]
		public bool ShowNormals
		{
			get { return showNormals; }
			set
			{
				showNormals = value;

				if (showNormals)
					DrawNormals();
			}
		}

		[Browsable(false)]
		internal List<Entity> Entities { get; set; }

		/// <summary>
		/// Gets or sets the name for the geometry
		/// </summary>
		[Category("Information"), DisplayName("Name")]
		[Description("The name of the geometry.")]
		[PropertyOrder(1)]
		public string Name
		{
			get
			{
				// Fallback order: the explicit name, then the file name, then "Geometry 01".
				if (!String.IsNullOrEmpty(name))
					return name;
				else if (!String.IsNullOrEmpty(Filename))
					return Path.GetFileName(Filename);
				else
					return "Geometry 01";
			}
			set
			{
				name = value;
				NotifyPropertyChanged("Name");
				if (GeometryLabel != null)
				{
					GeometryLabel.Text = Name;
					NotifyPropertyChanged("GeometryLabel");
				}
			}
		}

		/// <summary>
		/// Gets the number of triangles contained in the triangle set.
		/// </summary>
		[Category("Information"), DisplayName("Number of Triangles")]
		[Description("The number of triangles in the geometry (read-only).")]
		[PropertyOrder(3)]
		public int NumTriangles
		{
			get
			{
				if (Entities == null)
					return 0;
				else
					return Entities.Where((e) => e is InsightMesh).Sum((e) => ((e as InsightMesh).Triangles.Length));
			}
		}

		/// <summary>
		/// Gets or sets the tolerance used in the triangle reduction (simplification).  This should be in units of the geometry, 
		/// i.e., meters for our use here.
		/// </summary>
		[Category("Analysis"), DisplayName("Max. Chord Error")]
		[Description("The chord error used for triangle reduction (meters, read-only). A zero-value indicates no triangle reduction.")]
		[ReadOnly(true)]
		public double ChordError
		{
			get { return chordError; }
			set
			{
				chordError = value;
				NotifyPropertyChanged("ChordError");
			}
		}

		/// <summary>
		/// Gets or sets the calculation time (ms) used in the triangle reduction (simplification).
		/// </summary>
		[Category("Analysis"), DisplayName("Reduction Time (ms)")]
		[Description("The computation time to complete the triangle reduction (read-only).")]
		[ReadOnly(true)]
		public double ChordErrorCalcTime
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the level of the octree for analysis.
		/// </summary>
		[Category("Analysis"), DisplayName("Octree Max Level")]
		[Description("The maximum level of the Octree.")]
		[Browsable(false)]
		public int OctreeLevels
		{
			get { return octreeLevels; }
			set
			{
				// Negative values clamp to 0. Any change marks the octree as out of date.
				octreeLevels = Math.Max(0, value);
				NotifyPropertyChanged("OctreeLevels");

				IsUpToDate = false;
			}
		}

		/// <summary>
		/// Opposite of Disabled member variable
		/// Getter/Setter for enabled/disable of geometry
		/// </summary>
		[Category("Information"), DisplayName("Enabled")]
		[Description("Sets whether the geometry is included in the analysis.")]
		[PropertyOrder(2)]
		public bool Enabled
		{
			get { return !Disabled; }
			set { Disabled = !value; }
		}

		/// <summary>
		/// Getter/Setter for disabling/enabling a geometry.  
		/// </summary>
		[Category("Analysis"), DisplayName("Disabled")]
		[Description("Sets whether the geometry is included in the analysis.")]
		[Browsable(false)]
		public bool Disabled
		{
			get { return disabled; }
			set
			{
				disabled = value;
				NotifyPropertyChanged("Disabled");
				NotifyPropertyChanged("Enabled");
				// Disabling fades the geometry and enabling restores its alpha.
				Faded = disabled;
				Project.Current.NotifyGeometryChanged(this, false);
			}
		}

		/// <summary>
		/// Getter/Setter of max # of triangles allowed in a given voxel in the octree
		/// </summary>
		[Category("Analysis"), DisplayName("Octree Max Triangles")]
		[Description("Octree maximum number of triangles that can exist in any voxel.")]
		[Browsable(false)]
		public int OctreeMaxTriangles
		{
			get { return octreeMaxTriangles; }
			set
			{
				octreeMaxTriangles = Math.Max(0, value);
				NotifyPropertyChanged("OctreeMaxTriangles");
				IsUpToDate = false;
			}
		}

		/// <summary>
		/// Getter/Setter for the max number of volxels allowed in the octree
		/// If the number is exceeded, then the subdivision stops
		/// </summary>
		[Category("Analysis"), DisplayName("Octree Max Voxels")]
		[Description("Octree maximum number of voxels in the octree.")]
		[Browsable(false)]
		public int OctreeMaxVoxels
		{
			get { return octreeMaxVoxels; }
			set
			{
				octreeMaxVoxels = Math.Max(0, value);
				NotifyPropertyChanged("OctreeMaxVoxels");
				IsUpToDate = false;
			}
		}

		/// <summary>
		/// Getter-only for the number of voxels in the octree (for analysis) 
		/// </summary>
		[Category("Analysis"), DisplayName("Octree Num Voxels")]
		[Description("The total number of voxels in the Octree.")]
		[Browsable(false)]
		public int OctreeNumVoxels
		{
			get
			{
				if (Octree == null)
				{
					return 0;
				}
				else
				{
					return Octree.NumVoxels;
				}
			}
		}

		/// <summary>
		/// Getter-only for the post-processing time for the triangle reduction and octree creation.
		/// </summary>
		[Category("Analysis"), DisplayName("Pre-processing time (ms)")]
		[Description("The wall-clock time taken to pre-process the geometry (read-only).")]
		public double PreProcessingTime
		{
			get { return preProcessingTime; }
		}

		/// <summary>
		/// Getter-only for the Remove command using the DelegateCommand that combine ICommand as an input
		/// call the RemoveWithConfirmation() method to remove the geometry
		/// </summary>
		[Browsable(false)]
		public ICommand RemoveCommand
		{
			// A new command object is built on every read.
			get { return new DelegateCommand(RemoveWithConfirmation); }
		}

		/// <summary>
		/// Getter-only for the Regen command using the DelegateCommand that combine ICommand as an input
		/// call the RegenInBackground() helper method which regenerates the geometry in the background
		/// </summary>
		[Browsable(false)]
		public ICommand RegenCommand
		{
			get { return new DelegateCommand(RegenInBackground); }
		}

		/// <summary>
		/// Getter-only for DisableCommand using DelegateCommand
		/// wraps around Disable(input) method
		/// </summary>
		[Browsable(false)]
		public ICommand DisableCommand
		{
			get { return new DelegateCommand(Disable); }
		}

		/// <summary>
		/// Getter-only for Enable Command using DelegateCommand
		/// wraps around Enable(input) method
		/// </summary>
		[Browsable(false)]
		public ICommand EnableCommand
		{
			get { return new DelegateCommand(Enable); }
		}

		/// <summary>
		/// Creates a command for GeometryList - context-menu
		/// It lightens the entire geometry color by once by operating
		/// on all entities in the geometry
		/// </summary>
		[Browsable(false)]
		public ICommand LightenCommand
		{
			get { return new DelegateCommand(Lighten); }
		}

		/// <summary>
		/// Creates a command for GeometryList - context-menu
		/// It darkens the entire geometry color by once by operating
		/// on all entities in the geometry
		/// </summary>
		[Browsable(false)]
		public ICommand DarkenCommand
		{
			get { return new DelegateCommand(Darken); }
		}

		/// <summary>
		/// Creates a GeometryList command for the context-menu
		/// It merges layers whose colors are close to each other
		/// in squared RGB distance into a single layer
		/// </summary>
		[Browsable(false)]
		public ICommand MergeLayersByColorCommand
		{
			get { return new DelegateCommand(MergeLayersByColor); }
		}
	
		/// <summary>
		/// Used for octree sub-division first pass, from min corner of the bounding box
		/// </summary>
		[Browsable(false)]
		internal Point3D MinPoint { get { return minPoint; } set { minPoint = value; } }

		/// <summary>
		/// Used for octree sub-division first pass, from max corner of the bounding box
		/// </summary>
		[Browsable(false)]
		internal Point3D MaxPoint { get { return maxPoint; } set { maxPoint = value; } }

		/// <summary>
		/// The label object associated with this geometry.
		/// </summary>
		[Browsable(false)]
		internal LeaderAndText GeometryLabel { get; set; }

		/// <summary>
		/// Flags whether this geometry being "worked on" in a thread waiting to be removed from
		/// the viewport.  Prevents redraws that leave fragments of removed geometry behind.
		/// </summary>
		[Browsable(false)]
		internal bool InRemoval { get; set; }

		/// <summary>
		/// Simple check if the geometry is empty
		/// </summary>
		[Browsable(false)]
		internal bool IsEmpty
		{
			// Surfaces are not counted separately because HandleNewCGSurface also puts each
			// surface entity into Entities.
			get { return Entities.Count + Lines.Count + Images.Count == 0; }
		}

		/// <summary>
		/// Lowest layer index currently used by any of the entities
		/// </summary>
		[Browsable(false)]
		internal int MinLayerIndex { get; set; }
		#endregion
		#region Python Properties
		/// <summary>
		/// Lines in the geometry
		/// </summary>
		[Browsable(false)]
		public ObservableCollection<CGLine> Lines
		{
			get { return lines; }
			set
			{
				lines = value;
			}
		}

		/// <summary>
		/// Surfaces in the geometry.
		/// </summary>
		[Browsable(false)]
		public ObservableCollection<CGSurface> Surfaces
		{
			get { return surfaces; }
			set
			{
				surfaces = value;
			}
		}
		#region Images
		/// <summary>
		/// Image collection for the geometry
		/// </summary>
		[Browsable(false)]
		public ObservableCollection<CGImage> Images
		{
			get { return images; }
			set
			{
				images = value;
				NotifyPropertyChanged("Images");
			}
		}
		#endregion
		internal bool InProject
		{
			get
			{
				return Project.Current != null && Project.Current.Geometry != null && Project.Current.Geometry.Contains(this);
			}
		}

		#endregion
		#endregion


		private ObservableCollection<CGLine> lines = new ObservableCollection<CGLine>();
		private ObservableCollection<CGSurface> surfaces = new ObservableCollection<CGSurface>();
		private ObservableCollection<CGImage> images = new ObservableCollection<CGImage>();
		#region Events
		internal event EventHandler OctreeComplete;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Constructors and Copy
		/// <summary>
		/// This constructor creates a Geometry object with no entities.
		/// </summary>
		internal Geometry(bool construct = true) : this(new List<Entity>(), new List<devDept.Eyeshot.Layer>(), construct) { }

		/// <summary>
		/// This constructor creates a Geometry object from entities and layers read from a file.
		/// </summary>
		/// <param name="entityList">The entities to put in the geometry.</param>
		/// <param name="filename">The filename for the geometry.</param>
		/// <param name="layerList">The layers to put in the geometry.</param>
		internal Geometry(List<Entity> entityList, string filename, List<devDept.Eyeshot.Layer> layerList)
			: this(entityList, layerList)
		{
			Filename = filename;
			if (!String.IsNullOrEmpty(Filename))
			{
				Name = Path.GetFileName(Filename);
			}
		}

		/// <summary>
		/// This constructor creates a Geometry object with the input entity and layer.
		/// </summary>
		/// <param name="entity">The entity to put in the geometry.</param>
		/// <param name="layer">The layer to put in the geometry.</param>
		/// <param name="construct">If true, append a unique name to the geometry</param>
		/// <param name="autoRegen">If true, forces the geometry to regen itself during construction</param>
		internal Geometry(Entity entity, devDept.Eyeshot.Layer layer, bool construct = true, bool autoRegen = true)
			: this (new List<Entity> { entity }, new List<devDept.Eyeshot.Layer>(){ layer }, construct, autoRegen){}

		/// <summary>
		/// This constructor creates a Geometry object with the input list of entities and layer.
		/// </summary>
		/// <param name="entityList">The entities to put in the geometry.</param>
		/// <param name="layer">The layer to put in the geometry.</param>
		/// <param name="construct">If true, append a unique name to the geometry</param>
		/// <param name="autoRegen">If true, forces the geometry to regen itself during construction</param>
		internal Geometry(List<Entity> entityList, devDept.Eyeshot.Layer layer, bool construct = true, bool autoRegen = true)
			: this(entityList, new List<devDept.Eyeshot.Layer> { layer }, construct, autoRegen) { }

		/// <summary>
		/// This constructor creates a Geometry object with the input list of entities and layers.
		/// </summary>
		/// <param name="entityList">The entities to put in the geometry.</param>
		/// <param name="layerList">The layers to put in the geometry.</param>
		/// <param name="construct">If true, append a unique name to the geometry</param>
		/// <param name="autoRegen">If true, forces the geometry to regen itself during construction</param>
		internal Geometry(List<Entity> entityList, List<devDept.Eyeshot.Layer> layerList, bool construct = true, bool autoRegen = true)
		{
			if (construct)
			{
				// An empty list gets one uniquely named default layer; a null list gets none.
				// Names are collected from the viewport and every project geometry so the new name
				// clashes with neither.
				if(layerList != null && layerList.Count == 0)
				{
					var ensureLayerListIsInitialized = AppViewModel.Viewport != null ? AppViewModel.Viewport.Layers.Select((l) => l.Name).ToList() : new List<string>();
					foreach(Geometry g in Project.Current.Geometry)
					{
						ensureLayerListIsInitialized.AddRange(g.LayerViewModels.Select((lvm) => lvm.Name));
					}
					string layerName = Utilities.MakeNameUnique(construct ? "Layer 01" : "Null Layer", ensureLayerListIsInitialized);
					layerList.Add(new devDept.Eyeshot.Layer(layerName, System.Drawing.Color.LightSteelBlue));
				}

				ConstructGeometry(entityList, layerList, autoRegen);
			}
		}

		/// <summary>
		/// Constructs the geometry with the input list of entities and layer.
		/// </summary>
		/// <param name="entityList">The entities to put in the geometry.</param>
		/// <param name="layer">The layer to put in the geometry.</param>
		/// <param name="initialVisibility">Whether or not the geometry is made initially visible in the GUI</param>
		/// <param name="autoRegen">If true, forces the geometry to regen itself during construction</param>
		internal void ConstructGeometry(List<Entity> entityList, devDept.Eyeshot.Layer layer, bool initialVisibility = true, bool autoRegen = true)
		{
			ConstructGeometry(entityList, new List<devDept.Eyeshot.Layer>() { layer }, initialVisibility, autoRegen);
		}

		/// <summary>
		/// Constructs the geometry with the input list of entities and layers.
		/// </summary>
		/// <param name="entityList">The entities to put in the geometry.</param>
		/// <param name="layerList">The layers to put in the geometry.</param>
		/// <param name="initialVisibility">Whether or not the geometry is made initially visible in the GUI</param>
		/// <param name="autoRegen">If true, forces the geometry to regen itself during construction</param>
		internal void ConstructGeometry(List<Entity> entityList, List<devDept.Eyeshot.Layer> layerList, bool initialVisibility = true, bool autoRegen = true)
		{
			// The caller's list is adopted as Entities, not copied.
			Entities = entityList;
			LayerViewModels = new ObservableCollection<LayerViewModel>();

			// Without a viewport no layers are registered and LayerViewModels stays empty.
			if (AppViewModel.Viewport != null)
			{
				if (layerList != null)
					foreach (var layer in layerList)
					{
						if (layer != null)
						{
							// A layer already in the viewport is not added a second time.
							if (!AppViewModel.Viewport.Layers.Contains(layer))
							{
								AppViewModel.Viewport.Layers.Add(layer);
							}
							LayerViewModels.Add(new LayerViewModel(layer, this));
						}
					}
			}
			ConstructGeometryCommon(initialVisibility, autoRegen);
		}

		/// <summary>
		/// Common constructor stuff independent of place of loading or option-set
		/// </summary>
		/// <param name="initialVisibility">Whether or not to make this geometry visible</param>
		/// <param name="autoRegen">If true, forces the geometry to regen itself during construction</param>
		internal void ConstructGeometryCommon(bool initialVisibility = true, bool autoRegen = true)
		{
			// The ColorMethod setter iterates Entities and LayerViewModels, so it must run after
			// both are set.
			ColorMethod = GeometryColorMethod.Layer;
			if (initialVisibility)
			{
				Visible = true;
			}

			// Set after ColorMethod = Layer, so it does not recolour the layers. It also records
			// an unfadedAlpha of 255.
			FaceColor = Color.White;

			CalcBoundingBox();

			// The label starts at the origin. TriangulationWorkCompleted moves it to a mesh vertex
			// while it is still there.
			GeometryLabel = ProjectOptions.DefaultLabel(Point3D.Origin, Name, true, false);

			if (autoRegen)
				RegenInBackground(null);
		}

		/// <summary>
		/// Show the geometry in red independent of other selections
		/// </summary>
		public void Preview()
		{
			foreach (Entity e in Entities)
			{
				e.Color = Color.Red;
				e.ColorMethod = colorMethodType.byEntity;
			}

			AppViewModel.Viewport.AddRemoveEntities(Entities, true, true);
		}

		/// <summary>
		/// Here we sub-divide the geometry with individual voxels containing only a few triangles each.
		/// </summary>
		internal void GenerateOctree()
		{
			DateTime start = DateTime.UtcNow;

			if (Octree != null)
				Octree.Clear();
			// The old octree is cleared before being replaced. preProcessingTime covers only the
			// octree build, in whole milliseconds.
			Octree = new GeometryOctree(this, OctreeLevels, OctreeMaxTriangles, OctreeMaxVoxels, 0.15, null, null, 6);

			DateTime stop = DateTime.UtcNow;
			preProcessingTime = Math.Round((stop - start).TotalMilliseconds);
		}

		/// <summary>
		/// Regenerates the bounding box, meshes and octree that are used to do analysis
		/// </summary>
		internal void Regen()
		{
			// The octree display is hidden because the octree is about to be rebuilt.
			// OctreeWorkCompleted restores the recorded state.
			recordedOctreeVisibile = OctreeVisible;
			this.OctreeVisible = false;

			// Same steps and order as RegenInBackground, run synchronously: bounding box and
			// meshes first, then the octree.
			DoTriangulationWork();
			TriangulationWorkCompleted();

			DoOctreeWork();
			OctreeWorkCompleted();
		}

		/// <summary>
		/// Does the Regen in a separate thread
		/// </summary>
		internal void RegenInBackground(object param)
		{
			recordedOctreeVisibile = OctreeVisible;
			this.OctreeVisible = false;

			// Triangulation is queued first and partitioning second, and each has its own
			// completion action.
			if (Project.Current != null)
			{
				InsightApp.Current.AddWorkUnit(new Action(DoTriangulationWork), new Action(TriangulationWorkCompleted), "Triangulating Geometry");
				InsightApp.Current.AddWorkUnit(new Action(DoOctreeWork), new Action(OctreeWorkCompleted), "Partitioning Geometry");
			}
		}


		/// <summary>
		/// Does the triangulation work (recalculates the bounding box)
		/// </summary>
		internal void DoTriangulationWork()
		{
			CalcBoundingBox();
		}


		/// <summary>
		/// Triangulation is done: positions the label and regenerates the meshes
		/// </summary>
		private void TriangulationWorkCompleted()
		{
			// Only a label still at the default origin is moved, so a label that has been placed
			// keeps its position.
			if (GeometryLabel.AnchorPoint == Point3D.Origin)
				PositionLabel();

			Entities.Where((e) => e is InsightMesh).ToList().ForEach((e) => ((InsightMesh)e).RegenMesh());
			NotifyPropertyChanged("numTriangles");
			InsightApp.Current.ResetProgress();
		}

		/// <summary>
		/// Positions labels without lagging the UI thread
		/// </summary>
		private void PositionLabel()
		{
			// Completion can run off the UI thread, so the anchor is set through
			// InsightApp.InUIThread.
			InsightApp.InUIThread(() => { GeometryLabel.AnchorPoint = GetRandomPoint(); });
		}

		/// <summary>
		/// Returns a random mesh vertex, or the origin when there are no mesh vertices.
		/// </summary>
		private Point3D GetRandomPoint()
		{
			List<Point3D> pts = new List<Point3D>();
			if(Entities != null)
			{
				foreach(Entity e in Entities)
				{
					if (e is InsightMesh)
					{
						pts.AddRange((e as InsightMesh).Vertices);
					}
				}
			}
			if (pts.Count > 0)
			{
				return Common.Utilities.GetRandomElement(pts);
			}
			else
			{
				return Point3D.Origin;
			}
		}


		/// <summary>
		/// Does all the work to re-generate the subdivision
		/// </summary>
		private void DoOctreeWork()
		{
			CalcBoundingBox();
			GenerateOctree();
		}


		/// <summary>
		/// Signals completion of the background worker thread
		/// </summary>
		protected void OctreeWorkCompleted()
		{
			// Marked up to date before the project and the OctreeComplete listeners are notified.
			IsUpToDate = true;
			InsightApp.Current.ResetProgress();
			OctreeVisible = recordedOctreeVisibile;
			NotifyPropertyChanged("OctreeNumVoxels");
			NotifyPropertyChanged("PreProcessingTime");
			Project.Current.NotifyGeometryChanged(this, false);
			if (OctreeComplete != null)
				OctreeComplete(this, new EventArgs());
		}

		/// <summary>
		/// This method gets called when the user tries to remove a geometry from the app, or a script does it.
		/// </summary>
		internal void RemoveWithConfirmation(object param)
		{
			string msg = "You are about to remove " + Name + " from the project.\n\nContinue?";
			if (InsightApp.IssueYesNoWarning(msg, "Geometry Remove Confirmation") == MessageBoxResult.Yes)
			{
				this.Remove(null);
			}
		}

		/// <summary>
		/// This method gets called when the user tries to remove a geometry from the app, or a script does it.
		/// The geometry, its layers, octree and label are removed from the project and the viewport.
		/// </summary>
		public void Remove(object param)
		{
			// Set before the UI-thread work so CropWorkComplete skips this geometry even while the
			// removal is still queued.
			this.InRemoval = true;

			InsightApp.InUIThread(() =>
			{
				// The Contains check makes a second Remove do nothing.
				if (Project.Current.Geometry.Contains(this))
				{
					Project.Current.Geometry.Remove(this);

					if (LayerViewModels.Count > 0)
					{
						for (int i = 0; i < LayerViewModels.Count; i++)
						{
							AppViewModel.Viewport.Layers.Empty(AppViewModel.Viewport.Layers.IndexOf(LayerViewModels[i].Layer));
						}
						foreach (LayerViewModel lvm in LayerViewModels)
						{
							lvm.SetGeometry(null);
							// Detached view models get a random 8-character name that is unique
							// among the viewport layer names.
							lvm.Name = Utilities.MakeNameUnique(Utilities.GetRandomString(8), AppViewModel.Viewport.Layers.Select((l) => l.Name).ToList());
							lvm.Layer = null;
						}
						LayerViewModels = new ObservableCollection<LayerViewModel>();
					}

					if(Project.Current.GeometryProject != null)
					{
						if(Project.Current.GeometryProject.Geometry == this)
						{
							Project.Current.GeometryProject.ResetProject();
						}
					}

					// After removal Entities is null and the octree is empty; NumTriangles then
					// reports 0.
					if (Octree != null) Octree.Clear();
					Entities = null;
					this.OctreeVisible = false;

					//remove current geometry label
					AppViewModel.Viewport.Labels.Remove(GeometryLabel);

					AppViewModel.InvalidateViewport(false);
					Project.Current.NotifyGeometryChanged(this, true);
					Project.Current.HandleGeometryRemoved(this);
					AppViewModel.CurrentBase.FireGeometryChanged(null, null);

				}
			});
		}

		/// <summary>
		/// Disables the geometry (excludes it from the analysis)
		/// </summary>
		public void Disable(object param)
		{
			Enabled = false;
		}

		/// <summary>
		/// Enables the geometry (includes it in the analysis)
		/// </summary>
		public void Enable(object param)
		{
			Enabled = true;
		}

		/// <summary>
		/// Translate the geometry during interactive viewing
		/// </summary>
		/// <param name="dx">The delta in the x-direction</param>
		/// <param name="dy">The delta in the y-direction</param>
		/// <param name="dz">The delta in the z-direction</param>
		public void Translate(double dx, double dy, double dz, bool update = false)
		{
			Transformation xform = new Transformation();
			xform.Translation(dx, dy, dz);

			Transform(xform, update);
		}

		/// <summary>
		/// Scale a geometry
		/// </summary>
		/// <param name="fixedPoint">The point to preserve during scaling.</param>
		/// <param name="sx">Scale factor X.</param>
		/// <param name="sy">Scale factor Y.</param>
		/// <param name="sz">Scale factor Z.</param>
		/// <param name="update">If true, this scaling will cause the geometry to redraw itself</param>
		public void Scale(Point3D fixedPoint, double sx, double sy, double sz, bool update = false)
		{
			Transformation xform = new Transformation();
			xform.Scale(fixedPoint, sx, sy, sz);

			Transform(xform, update);
		}

		/// <summary>
		/// Rotate the geometry around a certain axis
		/// </summary>
		/// <param name="angle">The angle to use for the rotation</param>
		/// <param name="axis">The axis to use for the rotation</param>
		/// <param name="center">The center to rotate around.</param>
		/// <param name="update">If true, this rotation will cause the geometry to redraw itself</param>
		public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
		{
			Rotation xform = new Rotation(angle, axis, center);

			Transform(xform, update);
		}

		private void Transform(Transformation xform, bool update)
		{
			// All entities are transformed first, then curved entities and meshes are regenerated.
			// Text entities are not regenerated.
			Parallel.ForEach(Entities, ProjectOptions.parallelOptions, (e) => { e.TransformBy(xform); });
			AppViewModel.Viewport.RegenAllCurved(0.01);
			Parallel.ForEach(Entities, ProjectOptions.parallelOptions, (e) =>
			{
				if (e is InsightMesh)
				{
					(e as InsightMesh).RegenMesh();
				}
				else if (!(e is Text))
					e.Regen(0.01);
			});

			// Outside the project only the entities move. Chord error, bounding box and octree are
			// left unchanged.
			if (InProject)
			{
				// Scale the chord error
				if (chordError > 0)
				{
					// Scaled by the mean scale factor. A uniform scale of 2 doubles it; scaling
					// only X by 2 multiplies it by 4/3.
					ChordError *= (xform.ScaleFactorX + xform.ScaleFactorY + xform.ScaleFactorZ) / 3.0;
				}

				CalcBoundingBox();

				if (Octree != null)
				{
					// If we rotated, re-generate the octree
					// If we just translated or scaled, we can use the affine transformations from above.
					if (xform is Rotation)
					{
						// A rotation does not map the axis-aligned voxels onto each other, so the
						// octree is rebuilt. Translation and scaling are applied to the existing
						// voxels.
						GenerateOctree();
					}
					else
						Octree.Transform(xform);
				}
			}

			if (update)
			{
				Project.Current.NotifyGeometryChanged(this, false);
			}

			AppViewModel.Viewport.Entities.Regen();
			AppViewModel.InvalidateViewport(false);
		}


		/// <summary>
		/// Get Bounding Box here of 3D mesh structure
		/// </summary>
		internal void CalcBoundingBox()
		{
			Point3D potentialMin, potentialMax;
			Geometry.CalcBoundingBox(Entities, out potentialMin, out potentialMax);
			MinPoint = potentialMin;
			MaxPoint = potentialMax;
			NotifyPropertyChanged("MinPoint");
			NotifyPropertyChanged("MaxPoint");
		}

		/// <summary>
		/// Calculates the bounding box for the geometry.
		/// </summary>
		/// <param name="angleFromX">angle formed between box and x-axis.</param>
		/// <returns>the bounding box element</returns>
		internal BoundingBox CalcBoundingBox(double angleFromX = 0)
		{
			// angleFromX is in degrees.
			BoundingBox box = new BoundingBox();

			Point3D potentialMin, potentialMax;
			Geometry.CalcBoundingBox(Entities, out potentialMin, out potentialMax, angleFromX);

			box.MinPoint = new LengthPoint3D(potentialMin);
			box.MaxPoint = new LengthPoint3D(potentialMax);

			return box;
		}


		/// <summary>
		/// Uses layer names to update the layer indices of the Entities in the geometry. Need
		/// to call this whenever you add the geometry, since the data is imported from your computer
		/// at-large.
		/// </summary>
		internal void SetLayerIndices()
		{
			if (AppViewModel.Viewport != null)
			{
				List<string> layerNames = AppViewModel.Viewport.Layers.Select((l) => l.Name).ToList();

				// A layer name not found in the viewport records -1, which then also lowers
				// MinLayerIndex.
				Parallel.ForEach(this.LayerViewModels, (lvm) => lvm.RecordedLayerIndex = layerNames.IndexOf(lvm.Name));

				MinLayerIndex = LayerViewModels.Count > 0 ? LayerViewModels.Min((lvm) => lvm.RecordedLayerIndex) : 0;
			}
		}

		/// <summary>
		/// Calls either first pass or second pass of adjusting layers:
		/// If the geometry contains the layer index info written during the 
		/// layer import, we should use the info.  Otherwise, we need to 
		/// estimate the new index
		/// </summary>
		internal void AdjustLayerIndices(Dictionary<int, int> layerIndexDict = null)
		{
			// Distinct is needed because surface entities are already in Entities.
			List<Entity> allEntities = Entities.Concat(Images.Select((i) => i.Picture)).Concat(Surfaces.Select((l) => l.Entity))
				.Distinct().ToList(); // edges of surfaces are stored in surface entity

			foreach (CGLine l in Lines)
				allEntities.AddRange(l.Entities);

			// The recorded-index mapping is used only when the first layer has a non-zero recorded
			// index. If it throws, the offset method is used instead.
			if (LayerViewModels.Count > 0 && LayerViewModels[0].RecordedLayerIndex != 0)
				try
				{
					// The dictionary maps the layer index recorded on disk (key) to the
					// new index of that layer in the viewport (value).
					AdjustLayers(true, allEntities, layerIndexDict);
				}
				catch (Exception)
				{
					AdjustLayers(false, allEntities, layerIndexDict);
				}
			else
				AdjustLayers(false, allEntities, layerIndexDict);

		}

		private void AdjustLayers(bool useRecordedLayersMethod, List<Entity> allEntities, Dictionary<int, int> layerIndexDict = null)
		{
			if (useRecordedLayersMethod)
			{
				if (layerIndexDict == null)
				{
					// Maps recorded index to current viewport index. Add throws on a duplicate
					// recorded index, which sends the caller to the offset method.
					layerIndexDict = new Dictionary<int, int>(LayerViewModels.Count);
					List<int> layerIndices = LayerViewModels.Select((lvm) => AppViewModel.Viewport.Layers.IndexOf(lvm.Layer)).ToList();
					for (int i = 0; i < LayerViewModels.Count; i++)
					{
						layerIndexDict.Add(LayerViewModels[i].RecordedLayerIndex, layerIndices[i]);
					}
				}

				Parallel.ForEach(allEntities, (e) =>
					e.LayerIndex = (layerIndexDict.ContainsKey(e.LayerIndex)) ? layerIndexDict[e.LayerIndex] : layerIndexDict.First().Value);
			}
			else
			{

				// calculate how many new layers we have
				int numNewLayers = AppViewModel.Viewport.Layers.Count - LayerViewModels.Count;
				int minLayer = Int16.MaxValue;

				// find the minimum layer index
				if (MinLayerIndex == 0)
				{
					foreach (Entity e in allEntities)
					{
						// Index 0 is skipped when finding the minimum.
						if (e.LayerIndex < minLayer && e.LayerIndex != 0)
						{ // we've used 0 for a null layer
							minLayer = e.LayerIndex;
						}
					}
				}
				else
					minLayer = MinLayerIndex;


				// adjust all the layers for the new, minimum layer index
				foreach (Entity e in allEntities)
				{
					e.LayerIndex = numNewLayers + e.LayerIndex - minLayer;
					e.LayerIndex = Math.Min(e.LayerIndex, AppViewModel.Viewport.Layers.Count - 1);
				}
			}
		}

		/// <summary>
		/// Updates the octree for all geometry, without updating the progress
		/// bar.  Useful to clear
		/// operations like crop and simplification.
		/// </summary>
		internal static void UpdateAllOctree(Project proj = null)
		{
			if (proj == null)
				proj = Project.Current;

			foreach (Geometry geo in proj.Geometry)
			{
				geo.isReportingProgress = false;
				geo.GenerateOctree();
				geo.isReportingProgress = true;
			}
		}

		/// <summary>
		/// Shows the bounding box extremities of this geometry as a point cloud in the viewport
		/// </summary>
		internal void ShowVertices()
		{
			PointCloud pc = new PointCloud(GetPointList());
			AppViewModel.Viewport.AddEntity(pc, AppViewModel.Viewport.VerticesLayer, true);
		}

		/// <summary>
		/// Generates a list of all of the points in the geometry (as a list of the bounding box extremities)
		/// This function is solely a helper function in order to make the ShowVertices() function
		/// more robust to having zero entities in the list.
		/// </summary>
		/// <returns>list of 8 points, which are the extremities of the bounding box for the geoemtry</returns>
		internal List<Point3D> GetPointList()
		{
			// Corner order: X varies fastest, then Y, then Z.
			return new List<Point3D>()
			{
				new Point3D (MinPoint.X, MinPoint.Y, MinPoint.Z),
				new Point3D (MaxPoint.X, MinPoint.Y, MinPoint.Z),
				new Point3D (MinPoint.X, MaxPoint.Y, MinPoint.Z),
				new Point3D (MaxPoint.X, MaxPoint.Y, MinPoint.Z),
				new Point3D (MinPoint.X, MinPoint.Y, MaxPoint.Z),
				new Point3D (MaxPoint.X, MinPoint.Y, MaxPoint.Z),
				new Point3D (MinPoint.X, MaxPoint.Y, MaxPoint.Z),
				new Point3D (MaxPoint.X, MaxPoint.Y, MaxPoint.Z),
			};
		}

		/// <summary>
		/// Get a list of all triangles in the geometry
		/// </summary>
		internal List<InsightTriangle> GetAllTriangles()
		{
			List<InsightTriangle> triangles = new List<InsightTriangle>(NumTriangles);

			if (Entities != null)
				Entities.Where((e) => e is InsightMesh).ToList().ForEach((e) => triangles.AddRange((e as InsightMesh).Triangles.Select((t) => t as InsightTriangle)));

			return triangles;
		}

		/// <summary>
		/// Get a list of all triangles in the geometry that match the nominated criteria
		/// </summary>
		internal List<InsightTriangle> GetAllTriangles(Func<InsightTriangle, bool> selector)
		{
			List<InsightTriangle> triangles = new List<InsightTriangle>(NumTriangles);

			if (Entities != null)
				Entities.Where((e) => e is InsightMesh).ToList().ForEach((e) =>
					triangles.AddRange((e as InsightMesh).Triangles.Where((t) => selector(t as InsightTriangle)).Select((t) => t as InsightTriangle)));

			return triangles;
		}

		/// <summary>
		/// Puts the cloned geometry into the project and returns the clone. 
		/// </summary>
		public object AddDeepCloneToProject()
		{
			// The clone gets a unique name, its own octree and viewport entities before it joins
			// the project.
			Geometry clone = this.DeepClone();
			clone.Name = Utilities.MakeNameUnique(clone.Name, Project.Current.Geometry.Select((g) => g.Name).ToList());
			clone.GenerateOctree();
			clone.AddEntitiesAfterDeserialization();
			Project.Current.Geometry.Add(clone);
			Project.Current.NotifyGeometryChanged(clone, false);
			AppViewModel.CurrentBase.FireGeometryChanged(null, null);
			AppViewModel.InvalidateViewport(false);
			return clone;
		}

		/// <summary>
		/// Ability for python to set external highlight (for scripting)
		/// </summary>
		/// <param name="on">True if we want to select this entity in the visualization</param>
		/// <param name="othersOff">True if we want to unselect others in process</param>
		public void Highlight(bool on, bool othersOff = true)
		{
			if (on && othersOff)
				Project.Current.UnhighlightAllExcept(this);
			Highlighted = on;
		}


		/// <summary>
		/// Crops one geometry with the box set in the crop parameters
		/// </summary>
		internal void Crop()
		{
			Point3D origin = new Point3D(CropParameters.Origin.X, CropParameters.Origin.Y, CropParameters.Origin.Z);
			Vector3D extents = new Vector3D(CropParameters.Extents.X, CropParameters.Extents.Y, CropParameters.Extents.Z);
			bool remOut = CropParameters.RemoveOutside;
			bool remIfNoneRemains = CropParameters.RemoveIfNoneRemains;
			bool? multipleCrop = new bool? (!CropParameters.MultipleCrop);
			bool isDisjointed =
				!Utilities.BoxesIntersect(MinPoint, MaxPoint, origin, origin + extents, true);

			// With a disjoint box, removing outside would leave nothing, so the whole geometry is
			// removed when that is allowed. Keeping outside leaves everything as it is.
			if (remOut && isDisjointed && remIfNoneRemains)
			{
				Remove(multipleCrop);
				return;
			}

			// preserve those inside
			if (!remOut && isDisjointed)
			{
				return;
			}

			// These are the triangles a straddling mesh keeps before CutBy trims it: those in
			// voxels in or touching the box when removing outside, otherwise those in voxels
			// outside it.
			List<InsightTriangle> allCroppingTriangles =
				(remOut) ? this.Octree.UniqueContainedTriangles(this.Octree.Voxel.GetAllInOrIntersectingBox(origin, origin + extents))
				: this.Octree.UniqueContainedTriangles(this.Octree.Voxel.GetAllOutsideBox(origin, origin + extents));

			// The box as a mesh, with its own small octree, used to cut the straddling meshes.
			InsightMesh box = new InsightMesh(Utilities.SharpBox(origin, extents), true);
			InsightMeshOctree octree = new InsightMeshOctree(box, 3, 1);
			Point3D maxBoxPoint = origin + extents;
			// update the bounding boxes of any entity that doesn't have one.
			Entities.Where((e) => e.BoxMin == null || e.BoxMax == null).ToList().ForEach((e) => { e.UpdateBoundingBox(null, null); });
			// gets how each entity overlaps the box
			List<bool?> insideList = Entities.Select((e) => Utilities.BoxBoxOverlap(origin, maxBoxPoint, e.BoxMin, e.BoxMax)).ToList();

			// Iterates backwards so RemoveAt does not shift unvisited entries and insideList stays
			// aligned with Entities.
			for (int i = Entities.Count - 1; i >= 0; i--)
			{
				Entity e = Entities[i];
				InsightMesh mesh = e as InsightMesh;

				// Entities that are not meshes are never cropped.
				if (mesh != null)
				{
					if (insideList[i] == true)
					{
						if (!remOut)
						{
							// In background runs the viewport is not touched; CropWorkComplete
							// re-adds the survivors.
							if (!CropParameters.IsRunningInBackground)
							{
								AppViewModel.Viewport.AddRemoveEntities(e, AppViewModel.Viewport.Layers[e.LayerIndex], false, false);
							}
							Entities.RemoveAt(i);
							continue;
						}
					}
					else if (insideList[i] == false)
					{
						if (remOut)
						{
							if (!CropParameters.IsRunningInBackground)
							{
								AppViewModel.Viewport.AddRemoveEntities(e, AppViewModel.Viewport.Layers[e.LayerIndex], false, false);
							}
							Entities.RemoveAt(i);
							continue;
						}
					}
					else
					{
						if (!CropParameters.IsRunningInBackground)
						{
							AppViewModel.Viewport.AddRemoveEntities(e, AppViewModel.Viewport.Layers[e.LayerIndex], false, false);
						}
						List<InsightTriangle> cutTriangles = allCroppingTriangles.Where((t) => t.Mesh == e).ToList();
						mesh.Triangles = cutTriangles.ToArray();
						mesh.CutBy(box, remOut, octree);
						// A mesh with no triangles left after the cut is dropped.
						if (mesh.Triangles.Length != 0)
						{
							mesh.RegenMesh();
							e = mesh;
							e.UpdateBoundingBox(null, null);
							if (!CropParameters.IsRunningInBackground)
							{
								AppViewModel.Viewport.AddRemoveEntities(e, AppViewModel.Viewport.Layers[e.LayerIndex], true, true);
							}
						}
						else
							Entities.RemoveAt(i);
					}
				}
			}

			if (IsEmpty && remIfNoneRemains)
			{
				Remove(multipleCrop);
			}
			else
			{
				PositionLabel();
				CalcBoundingBox();

				isReportingProgress = false;
				GenerateOctree();
				isReportingProgress = true;

				IsUpToDate = true;

				NotifyPropertyChanged("numTriangles");
				NotifyPropertyChanged("OctreeNumVoxels");
				NotifyPropertyChanged("PreProcessingTime");
				// In a multiple crop the project is notified once, in CropWorkComplete, not once
				// per geometry.
				if (!CropParameters.MultipleCrop)
					Project.Current.NotifyGeometryChanged(this, false);
			}
		}

		/// <summary>
		/// Completes the cropping by removing/adding entities to viewport
		/// </summary>
		internal void CropWorkCompleted()
		{
			// Clears the shared list of geometries to crop.
			CropParameters.GeometryToCrop = new List<Geometry>();

			InsightApp.Current.ResetProgress();

			PositionLabel();

			if (!InRemoval)
				RemoveUnusedLayers();

			AppViewModel.InvalidateViewport(false);
			Project.Current.NotifyGeometryChanged(this, false);
		}

		internal void CropInBackground()
		{
			InsightApp.Current.MakeProgressIndeterminate("Cropping Geometry");
			InsightApp.Current.AddWorkUnit(new Action(Crop), new Action(CropWorkCompleted), "Cropping Geometry");
		}

		/// <summary>
		/// Updates the progress bar when simplification of the geometry occurs. This function
		/// is called during parallel threads, so we need to ensure that the part of the
		/// application logic that updates the progress bar is called from the main thread.
		/// </summary>
		/// <param name="decrement">number of triangles removed so far</param>
		private void UpdateProgressBarForSimplification(int decrement = 0)
		{
			// Example: 10000 initial triangles and 250 removed give a compression of 2.5. Against
			// a current value of 1 the difference is 1.5, so the bar updates to 2. Updates happen
			// about once per percent, and a decrement of 0 always updates.
			removedTriangles += decrement;
			compression = (100.0 * removedTriangles) / initialNumTriangles;
			//only update progress bar if new compression is greater than 1 percent (takes care of decrement = 0)
			if ((compression - currentCompression) > 1.0 || decrement == 0)
			{
				currentCompression = Math.Floor(compression);
				InsightApp.Current.NotificationWindow.UpdateProgressForSimplification((int)currentCompression, (int)(initialNumTriangles - removedTriangles));
			}
		}

		/// <summary>
		/// Simplifies the geometry (reduces number of triangles) by applying a
		/// triangle reduction algorithm.
		/// </summary>
		internal void Simplify()
		{
			//flag to stop triangulation from occurring
			isReportingProgress = false;
			IsUpToDate = false;
			Stopwatch sw = new Stopwatch();
			sw.Start();
			if (reportSimplification)
			{
				initialNumTriangles = NumTriangles;
				currentCompression = 0;
				InsightApp.Current.NotificationWindow.SetProgressBar(0, false);
				UpdateProgressBarForSimplification(0);
			}
			// A chord error of 0 means no reduction; only the bounding box and octree are rebuilt.
			if (ChordError > 0)
			{
				// A load-balanced partitioner hands out meshes dynamically because their sizes
				// differ.
				var simplificationPartitioner = Partitioner.Create(Entities, true);
				if (reportSimplification)
				{
					// Handlers are attached on the UI thread. entity_TrianglesRemoved marshals to
					// the UI thread, so removedTriangles is only changed there.
					InsightApp.InUIThread(() =>
					{
						Entities.ForEach((e) =>
							{
								if (e is InsightMesh)
								{
									(e as InsightMesh).TrianglesRemoved += entity_TrianglesRemoved;
								}
							});
					});
				}
				// At most four meshes are simplified at once.
				Parallel.ForEach(simplificationPartitioner, new ParallelOptions { MaxDegreeOfParallelism = 4 }, (entity) =>
				{
					InsightMesh m = entity as InsightMesh;
					if (m != null)
						m.Simplify(ChordError);
				});
				if (reportSimplification)
				{
					InsightApp.InUIThread(() =>
					{
						Entities.ForEach((e) =>
						{
							if (e is InsightMesh)
							{
								(e as InsightMesh).TrianglesRemoved -= entity_TrianglesRemoved;
							}
						});
					});
				}
			}

			sw.Stop();

			ChordErrorCalcTime = sw.ElapsedMilliseconds;

			if (reportSimplification)
			{
				InsightApp.Current.NotificationWindow.ClearProgressBarText();
				InsightApp.Current.NotificationWindow.SetProgressBar(0, false);
			}


			// Bounding box and octree are rebuilt synchronously here instead of being queued.
			DoTriangulationWork();
			DoOctreeWork();
			NotifyPropertyChanged("numTriangles");
			NotifyPropertyChanged("ChordErrorCalcTime");
			NotifyPropertyChanged("OctreeNumVoxels");
			NotifyPropertyChanged("PreProcessingTime");
			IsUpToDate = true;

			//flag to continue
			isReportingProgress = true;
			// reportSimplification applies to one run only; SimplifyGeometries sets it again.
			reportSimplification = false;
		}

		private void entity_TrianglesRemoved(object sender, SimplificationEventArgs e)
		{
			InsightApp.InUIThread(() =>
				{
					UpdateProgressBarForSimplification(e.NumTrianglesRemoved);
				});
		}

		/// <summary>
		/// Draws the normal vector from a triangle visually into the 3D rendered space
		/// </summary>
		private void DrawNormals()
		{
			List<Entity> entities = new List<Entity>();

			Point3D[] verts;
			IndexTriangle t;
			Triangle tri;
			Vector3D normal;

			// Each normal is drawn 0.05 m long from the triangle centroid.
			double vectorLength = 0.05; // meters

			foreach (var e in Entities)
			{
				if (e is InsightMesh)
				{
					InsightMesh m = e as InsightMesh;
					verts = m.Vertices;

					for (int i = 0; i < m.Triangles.Length; i++)
					{
						t = m.Triangles[i];
						tri = new Triangle(verts[t.V1], verts[t.V2], verts[t.V3]);
						tri.Regen(1.0);

						Point3D center = Triangle.Centroid(tri.Vertices[0], tri.Vertices[1], tri.Vertices[2]);

						normal = tri.Normal;
						normal.Normalize();

						Line l = new Line(center, center + normal * vectorLength)
						{
							Color = Color.Blue,
							LineWeight = 2.0f,
							LineWeightMethod = colorMethodType.byEntity
						};
						entities.Add(l);
					}
				}
			}

			AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer, true, true);
		}

		/// <summary>
		/// Adds the CGLine to the geometry and places it in the indicated layer,
		/// adding the layer to the model if it doesn't exist yet.
		/// </summary>
		public bool HandleNewCGLine(CGLine s)
		{
			// Returns false and changes nothing for a null line or a line with no entities.
			if (s == null || s.Entities == null)
				return false;

			if (!Lines.Contains(s))
			{
				Lines.Add(s);
			}

			// replace with new layer if necessary
			if (!AppViewModel.Viewport.Layers.Contains(s.Layer))
				AppViewModel.Viewport.Layers.Add(s.Layer);

			// assures that the visualized entities are displayed on the right layers.
			s.Entities.ForEach((e) => e.LayerIndex = AppViewModel.Viewport.Layers.IndexOf(s.Layer));
			// Added to the viewport only when the geometry is not hidden (null counts as shown)
			// and the layer is visible.
			if (Visible != false)
				if (s.Layer.Visible)
					AppViewModel.Viewport.AddRemoveEntities(s.Entities, s.Layer, true, true);

			IsUpToDate = false;
			return true;
		}

		/// <summary>
		/// Adds the CGSurface to the geometry and places it in the indicated layer,
		/// adding the layer to the model if it doesn't exist yet.
		/// </summary>
		internal bool HandleNewCGSurface(CGSurface s)
		{
			if (s == null || s.Entity == null)
				return false;

			if (!Surfaces.Contains(s))
			{
				Surfaces.Add(s);
			}

			// replace with new layer if necessary
			if (!AppViewModel.Viewport.Layers.Contains(s.Layer))
				AppViewModel.Viewport.Layers.Add(s.Layer);

			// assures that the visualized entities are displayed on the right layers.
			s.Entity.LayerIndex = AppViewModel.Viewport.Layers.IndexOf(s.Layer);
			// The surface entity also joins Entities. This is why ContainsCAD excludes surface
			// entities and AdjustLayerIndices uses Distinct.
			Entities.Add(s.Entity);
			if (Visible != false)
				if (s.Layer.Visible)
					AppViewModel.Viewport.AddRemoveEntities(s.Entity, s.Layer, true, true);

			IsUpToDate = false;
			return true;
		}

		/// <summary>
		/// Simple bool check of the geometry to see if it contains any entities
		/// that are outside of the surfaces in the geometry.
		/// </summary>
		/// <returns>true if there is a CAD model associated.</returns>
		internal bool ContainsCAD()
		{
			// True when any entity is not a surface entity. An empty Entities returns false.
			List<Entity> cads = new List<Entity>();

			foreach (var s in Surfaces)
			{
				cads.Add(s.Entity);
			}

			bool containsCad = false;
			for (int i = 0; i < Entities.Count; i++)
			{
				if (!cads.Any((e) => e == Entities[i]))
				{
					containsCad = true;
					break;
				}
			}
			return containsCad;
		}

		/// <summary>
		/// Removes all layers in the geometry that are not being used in the viewport
		/// </summary>
		internal void RemoveUnusedLayers()
		{
			// Indices are refreshed first so RecordedLayerIndex matches the viewport positions
			// held in each entity's LayerIndex.
			SetLayerIndices();

			List<int> usedIndices = Entities.Select((e) => e.LayerIndex).Distinct().ToList();
			List<int> recordedIndices = this.LayerViewModels.Select((lvm) => lvm.RecordedLayerIndex).ToList();
			var unusedLayers = recordedIndices.Except(usedIndices).ToList();

			LayerViewModels.Where((lvm) => unusedLayers.Contains(lvm.RecordedLayerIndex)).ToList().ForEach((lvm) =>
					lvm.Remove(false));

			Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "LayerViewModels");
		}

		/// <summary>
		/// Sets the visibiliy property of the geometry based on if some of
		/// the layers are visible or not.  Call this method when forcing a visibility
		/// change on a layer: true if all layers are visible, false if none are,
		/// null otherwise.
		/// </summary>
		internal void SetVisibilityFromLayers()
		{
			// With no layers, All returns true and the geometry becomes visible.
			bool allVisible = LayerViewModels.All((l) => l.Visible);
			bool allInvisible = allVisible ? false : LayerViewModels.All((l) => !l.Visible);
			if (allVisible)
				if (Visible != true)
				{
					Visible = true;
					return;
				}
			if (allInvisible)
				if (Visible != false)
				{
					Visible = false;
					return;
				}
			if (!allVisible && !allInvisible)
				if (Visible != null)
					Visible = null;
		}


		/// <summary>
		/// Makes the color of all of the entities and layers lighter.
		/// </summary>
		internal void Lighten(object obj = null)
		{
			foreach (LayerViewModel lvm in LayerViewModels)
			{
				lvm.Color = Utilities.Lighten(lvm.Color);
			}

			foreach (var e in Entities)
				e.Color = Utilities.Lighten(e.Color);

			AppViewModel.InvalidateViewport(false);
		}

		/// <summary>
		/// Makes the color of all of the entities and layers darker.
		/// </summary>
		internal void Darken(object obj = null)
		{
			foreach (LayerViewModel lvm in LayerViewModels)
			{
				lvm.Color = Utilities.Darken(lvm.Color);
			}

			foreach (var e in Entities)
				e.Color = Utilities.Darken(e.Color);

			AppViewModel.InvalidateViewport(false);
		}

		/// <summary>
		/// Merges the layers that have similar colors to reduce the number of layers
		/// 
		/// Logic: Consider each layer not yet considered, and collect all other unconsidered layers
		/// within the distance 25 in quadratic RGB color space distance ((r1 - r2)^2 + (g1 - g2) ^2 + (b1 - b2)^2)
		/// and merge them with the current layer
		/// </summary>
		internal void MergeLayersByColor(object obj)
		{
			MergeLayersByColor();
		}

		/// <summary>
		/// Merges the layers based on color.
		/// </summary>
		/// <param name="distance">distance to select like colors.</param>
		internal void MergeLayersByColor(double distance = 25)
		{
			LayerViewModel layer;
			// A distance of 25 compares squared distances against 625 using a strict less-than.
			// Colours differing by (10,10,10) give 300 and merge; (20,20,0) gives 800 and does
			// not.
			int distanceSquared = (int)(distance * distance);
			Dictionary<LayerViewModel, List<LayerViewModel>> colorDict = new Dictionary<LayerViewModel, List<LayerViewModel>>();
			LayerViewModels.ToList().ForEach((lvm) => lvm.considered = false);
			for (int i = 0; i < LayerViewModels.Count; i++)
			{
				layer = LayerViewModels[i];
				// Greedy grouping. Each group is anchored on the first unconsidered layer, and
				// members are measured only against that anchor, not against each other.
				if (!layer.considered)
				{
					layer.considered = true;
					List<LayerViewModel> layerViewModels = LayerViewModels.Where((lvm) =>
						!lvm.considered && Utilities.ColorDistanceSquared(layer.Color, lvm.Color) < distanceSquared).ToList();
					if (layerViewModels.Count > 0)
					{
						colorDict.Add(layer, layerViewModels);
						layerViewModels.ForEach((lvm) => lvm.considered = true);
					}
				}
			}

			// Merging waits until every group is found, because MergeLayers replaces
			// LayerViewModels.
			foreach (var kvp in colorDict)
				MergeLayers(kvp.Key, kvp.Value);
		}

		/// <summary>
		/// Merge layers into a primary layer
		/// </summary>
		/// <param name="primary">Layer to keep</param>
		/// <param name="toMerge">Layers to merge</param>
		internal void MergeLayers(LayerViewModel primary, List<LayerViewModel> toMerge)
		{
			primary.MergeWith(toMerge);
			// A new collection is assigned, so the change is raised explicitly for
			// LayerViewModels.
			LayerViewModels = new ObservableCollection<LayerViewModel>(LayerViewModels.Except(toMerge));
			Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "LayerViewModels");
		}

		#region Base

		/// <summary>
		/// Notifies with the Handler
		/// </summary>
		/// <param name="propertyName">name of the changed property</param>
		internal virtual void NotifyPropertyChanged(string propertyName)
		{
			Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
		}

		/// <summary>
		/// Return name by default
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Convert all entities into InsightMesh types
		/// </summary>
		public void OnDeserialization(Object sender)
		{
			if (Entities == null)
				Entities = new List<Entity>();

			InsightMesh.ConvertToInsightMeshParallel(Entities);
			// Entries that came out null from the conversion are dropped.
			Entities.RemoveAll((e) => e == null);

			if (Entities.Count > 0)
			{
				// Each partition covers the index range [Item1, Item2).
				Parallel.ForEach(Utilities.CreatePartitioner(Entities, ProjectOptions.parallelOptions.MaxDegreeOfParallelism, 1), (part, loopState) =>
				{
					for (int i = part.Item1; i < part.Item2; i++)
					{
						{
							Entity e = Entities[i];
							InsightMesh mesh = e as InsightMesh;
							if (mesh != null)
							{
								mesh.GenerateTriangleToGraphicEdgeConnectivity();
							}
							else if (!(e is Text))
							{
								e.Regen(0.01);
								e.UpdateBoundingBox(null, null);
							}
						}
					}
				});
			}

			// Fields are written directly so IsUpToDate and the project are not touched during
			// load.
			octreeMaxVoxels = 50000;

			// Reapplies the stored colour method to the rebuilt entities and layers.
			ColorMethod = colorMethod;

			CalcBoundingBox();

			octreeLevels = DefaultOctreeLevelsForGeometry;

			// Collections that deserialize as null are replaced with empty ones.
			if (Lines == null)
				Lines = new ObservableCollection<CGLine>();

			if (Surfaces == null)
				Surfaces = new ObservableCollection<CGSurface>();

			if (Images == null)
				Images = new ObservableCollection<CGImage>();

			// A label is created only when none was restored. It is placed at a random mesh
			// vertex, on the UI thread.
			InsightApp.InUIThread(() =>
			{
				if (GeometryLabel == null)
				{
					// Chose randomly
					GeometryLabel = ProjectOptions.DefaultLabel(GetRandomPoint(), Name, false, false);
				}
			});
		}

		/// <summary>
		/// Called specifically from the serialization method from Project to 
		/// help us add entities after the deserialization handled all the
		/// entity stuff.
		/// </summary>
		internal void AddEntitiesAfterDeserialization()
		{
			LayerViewModels.ToList().ForEach((lvm) => { lvm.SetGeometry(this); });

			// Within a group of same-named layers the first keeps its name and the rest are made
			// unique against this geometry's names.
			List<IGrouping<string, LayerViewModel>> dupeLayerViewModelGroups = LayerViewModels.GroupBy((lvm) => lvm.Name).Where((grp) => grp.Count() > 1).ToList();
			List<string> layerNames = LayerViewModels.Select((lvm) => lvm.Name).ToList();

			foreach (var grp in dupeLayerViewModelGroups)
			{
				List<LayerViewModel> dupeLayerViewModels = grp.ToList();
				for (int i = 1; i < dupeLayerViewModels.Count; i++)
				{
					dupeLayerViewModels[i].Name = Utilities.MakeNameUnique(dupeLayerViewModels[i].Name, layerNames);
				}
			}

			// if our app data already has a layer with this name, we need to make the names unique
			var existingLayerNames = AppViewModel.Viewport.Layers.Select((lyr) => lyr.Name).ToList();
			var dupeNames = LayerViewModels.Select((lvm) => lvm.Name).Intersect(existingLayerNames).ToList();
			var dupe = new List<LayerViewModel>();

			foreach (string duplicateName in dupeNames)
			{
				dupe = LayerViewModels.Where((lvm) => lvm.Name == duplicateName).ToList();
				foreach (LayerViewModel d in dupe)
				{
					d.Name = Utilities.MakeNameUnique(d.Name, existingLayerNames);
				}
			}

			// Load Layers
			int layerStartAdditionIndex = AppViewModel.Viewport.Layers.Count;

			AppViewModel.Viewport.Layers.AddRange(LayerViewModels.Select((l) => l.Layer).ToList());

			// make sure that our starting index isn't less than what we expect
			// and adjust the indices of the layerviewmodels
			var layerIndexDict = new Dictionary<int, int>(LayerViewModels.Count);

			// A repeated recorded index is moved above the maximum so Add does not throw. Example:
			// 3, 5, 5 become 3, 5, 6. Entities recorded on 5 then map to the first of those
			// layers.
			int maxVal = 0;
			if (LayerViewModels.Count > 0)
				maxVal = LayerViewModels.Max((lvm) => lvm.RecordedLayerIndex);

			for (int i = 0; i < LayerViewModels.Count; i++)
			{
				if (layerIndexDict.ContainsKey(LayerViewModels[i].RecordedLayerIndex))
				{
					maxVal += 1;
					LayerViewModels[i].RecordedLayerIndex = maxVal;
				}
				layerIndexDict.Add(LayerViewModels[i].RecordedLayerIndex, layerStartAdditionIndex + i);
			}

			AdjustLayerIndices(layerIndexDict);

			// ADD ENTITIES TO VIEWPORT (images, lines)
			// Images
			AppViewModel.Viewport.AddEntities((Images.Select((img) => img.Picture)).ToList(), null, false);

			foreach (CGLine l in Lines)
			{
				AppViewModel.Viewport.AddEntities(l.Entities, null, false);
			}

			// Each layer's own Visible is reassigned to push its state to the viewport, with
			// communicateVisible off.
			Parallel.ForEach(LayerViewModels, (l) =>
			{
				l.communicateVisible = false;
				l.Visible = l.Visible;
				l.communicateVisible = true;
			});

			// Geometry visibility is derived from the layers only after their states have been
			// applied.
			SetVisibilityFromLayers();

			GeometryLabel = ProjectOptions.DefaultLabel(GeometryLabel, true, false);
			GeometryLabel.Visible = Visible != false && LabelVisible;
			// Runs the setter again. This adds the entities to the viewport (entitiesAdded is
			// false after load) and syncs layers and label.
			Visible = Visible; //hack to get geometry to update the viewmodel
		}

		/// <summary>
		/// Shows the vertices of all enabled geometries
		/// </summary>
		internal static void ShowAllVertices()
		{
			foreach (Geometry geo in Project.Current.Geometry.Where((g) => g.Enabled))
			{
				geo.ShowVertices();
			}
		}

		/// <summary>
		/// Gets the bounding box extremities of all enabled geometries that are not hidden
		/// </summary>
		internal static List<Point3D> GetAllVertices()
		{
			List<Point3D> vertices = new List<Point3D>();
			foreach (Geometry geo in Project.Current.Geometry.Where((g) => g.Enabled))
			{
				if (geo.Visible != false)
				{
					vertices.AddRange(geo.GetPointList());
				}
			}
			return vertices;
		}

		[Browsable(false)]
		public bool IsValid
		{
			get { return isvalid; }
			set
			{
				isvalid = value;
				NotifyPropertyChanged("IsValid");
			}
		}

		[Browsable(false)]
		public string Error
		{
			// IDataErrorInfo always reports no error.
			get { return null; }
		}

		public string this[string columnName]
		{
			get { return null; }
		}
		#endregion
		#endregion
	}
}
