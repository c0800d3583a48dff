using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using Detect3D.GasMapping;
using Detect3D.FireMapping;
using Detect3D.Octrees;
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Geometry;
using Insight.Maths;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
using devDept.Geometry;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;

namespace Detect3D
{
    /// <summary>
    /// Base for all placed detectors. Subclasses supply the name, the coverage and model geometry,
    /// the point visibility test and background regeneration. Each drawn part (field, model,
    /// plumbline, label) is shown only when its own flag and the Visible flag are both true. The
    /// part flags are kept when Visible turns off, so Visible can restore them later.
    /// </summary>
    [Serializable]
    public abstract class Detector : IDeserializationCallback, ITranslate, IHighlight, IInfoLabel, INotifyPropertyChanged
	{
        internal bool fovVisible = true;

        protected bool modelVisible = true;

        public bool visible = true;

        /// <summary>
        /// Alpha 128 makes disabled parts half transparent light grey. Both the field and the model
        /// use it.
        /// </summary>
        protected Color DisabledColor = Color.FromArgb(128, Color.LightGray);
		#region member variables

		protected bool labelVisible;
		protected Color entityColor;
		protected bool isReportingProgress;
        protected bool plumblineVisible;
        [NonSerialized]
        protected List<LeaderAndText> plumblineLabels;
        [NonSerialized]
		protected bool updatingInParallel;
		protected DetectorGroup group;
		protected DeviceColorSystem deviceColorMethod;
        [NonSerialized]
        internal bool infoLabelVisible;
        [NonSerialized]
        protected bool communicateUpToDate = true;
		private bool isBlocked;
		private string notes = "";
		private StickyNoteCollection stickyNotes = new StickyNoteCollection();

		[NonSerialized]
		private LeaderAndText detectorInfoLabel;
		/// <summary>
		/// These lists are not serialized and their initializers do not run on deserialization.
		/// They stay null until AddEntitiesAfterDeserialization regenerates them.
		/// </summary>
		[NonSerialized] List<Entity> entities = new List<Entity>();
        [NonSerialized] List<Entity> modelEntities = new List<Entity>();
        [NonSerialized] List<Entity> plumblineEntity = new List<Entity>();
		protected LengthPoint3D origin;

		#endregion member variables

        #region Public Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public abstract string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the default color of the model.
		/// </summary>
		/// <value>The default color of the model.</value>
		[Browsable(false)]
		internal abstract Color DefaultModelColor
		{
			get;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Detector"/> is highlighted.
		/// </summary>
		/// <value><c>true</c> if highlighted; otherwise, <c>false</c>.</value>
		[Category("Appearance"), DisplayName("Highlight"), Description("Highlights the detector in the main window.")]
		public abstract bool Highlighted
		{
			get;
            set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Detector"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		[Category("Information"), DisplayName("Enabled"), Description("If the detector is disabled it does not contribute to the coverage of the fire zone.")]
		public abstract bool Enabled
		{
			get;
			set;
		}

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Detector"/> is up to date.
        /// </summary>
        /// <value><c>true</c> if [up to date]; otherwise, <c>false</c>.</value>
		public abstract bool IsUpToDate
        {
            get;
            set;
        }

		/// <summary>
		/// Gets or sets the group that the detector belongs to.
		/// </summary>
		/// <value>The group.</value>
		[Category("Information"), DisplayName("Group"), Description("The group that the detector belongs to.")]
		public DetectorGroup Group
		{
			get
			{
				return group;
			}

			set
			{
				// Recolouring below reads the new group, so the assignment must come before
				// RecolorGroup.
				if (value != null) value.PropertyChanged -= Group_PropertyChanged;
				group = value;
				NotifyPropertyChanged("Group");
				RecolorGroup();
				// With this subscription, a later change to the group's Color recolours this
				// detector through Group_PropertyChanged.
				if (group != null) group.PropertyChanged += Group_PropertyChanged;
			}
		}

        [PropertyOrder(5), Category("Information"), DisplayName("Comments"), Description("Can be used to set notes for this detector, including installation notes or other. Comments are included in the detector layout reports."), Editor(typeof(TextEditor), typeof(TextEditor))]
		public virtual string Notes
		{
			get
			{
				return notes;
			}
			set
			{
				notes = value;
				NotifyPropertyChanged("Notes");
			}
		}

		[Browsable(false)]
		public StickyNoteCollection StickyNotes
		{
			get
			{
				return stickyNotes;
			}
			set
			{
				stickyNotes = value;
				NotifyPropertyChanged("StickyNotes");
			}
		}

		#endregion Public Properties
		

		#region Internal Properties

		[Browsable(false)]
		internal List<Entity> Entities
		{
			get
			{
				return entities;
			}

			set
			{
				entities = value;
			}
		}

        [Browsable(false)]
        internal List<Entity> ModelEntities
        {
            get
            {
                return modelEntities;
            }

            set
            {
                modelEntities = value;
            }
        }

        [Category("Appearance"), DisplayName("Show Label"), Description("Sets whether the label is shown for the detector. Visible must be set to True for this to have an effect.")]
        public bool LabelVisible
        {
            get
            {
                return labelVisible;
            }

            set
            {
                labelVisible = value;
                // labelVisible keeps the requested state on its own. The label is drawn only while
                // the detector is also visible.
                AppViewModel.Viewport.SetLabelVisibility(DetectorLabel, value && visible, true);
                this.RaiseAndRefreshPropertyGrid("LabelVisible");
            }
        }

		[Category("Appearance"), DisplayName("Device Color Method"), Description("Set how the device is colored.")]
		public DeviceColorSystem DeviceColorMethod
		{
			get
			{
				return deviceColorMethod;
			}

			set
			{
				deviceColorMethod = value;
				RaiseAndRefreshPropertyGrid("DeviceColorMethod");
				RecolorGroup();
			}
		}

		internal void RecolorGroup()
		{
			// Model entities take the group or default colour. The field entities are left alone
			// and are coloured through EntityColor/CheckColor.
			var color = ModelColor;
			var cims = ModelEntities;
			for (int i = 0; i < cims.Count; ++i)
				cims[i].Color = Enabled ? color : DisabledColor;
			if (DetectorLabel != null)
				DetectorLabel.Color = Enabled ? LabelTextColor : Color.Gray;
			AppViewModel.InvalidateViewport();
		}

		internal Color ModelColor
		{
			get
			{
				// Group with no group falls back to the type's default colour, so a detector is
				// never left without one.
				if (DeviceColorMethod == DeviceColorSystem.Group)
				{
					if (Group != null) return Group.Color;
				}

				return DefaultModelColor;
			}
		}

		internal Color LabelTextColor
		{
			get
			{
				if (DeviceColorMethod == DeviceColorSystem.Group)
				{
					if (Group != null) return Group.Color;
				}

				return Color.Black;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [information label visible]
		/// </summary>
		/// <value><c>true</c> if [information label visible]; otherwise, <c>false</c>.</value>
		[Browsable(false)]
		public bool InfoLabelVisible
		{
			get
			{
				return infoLabelVisible;
			}
			set
			{
				infoLabelVisible = value;
				AppViewModel.Viewport.SetLabelVisibility(InfoLabel, value && visible, true);
			}
		}

		/// <summary>
		/// Gets the points that locate the detector used in the picking process.
		/// </summary>
		/// <value>The points.</value>
		[Browsable(false)]
		public virtual List<LengthPoint3D> HoverPoints
		{
			get
			{
				// A new single-point list is built on every read, so callers may change it freely.
				return new List<LengthPoint3D>(1) { Origin };
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the detector model is shown in the main window.
		/// </summary>
		/// <value><c>true</c> if model is visible; otherwise, <c>false</c>.</value>
		[Category("Appearance"), DisplayName("Show Model"), Description("Displays an object representing the detector model in the main window. Visible must be set to True for this to have an effect.")]
		public bool ModelVisible
		{
			get
			{
				return modelVisible;
			}

			set
			{
                modelVisible = value;
                // Added only when the detector itself is visible. A hidden detector keeps the flag
                // so Visible can restore the model.
                AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, modelVisible && visible, true);
                NotifyPropertyChanged("ModelVisible");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Detector"/> is blocked.
		/// </summary>
		/// <value><c>true</c> if blocked; otherwise, <c>false</c>.</value>
		[Browsable(false)]
		public bool IsBlocked
		{
			get
			{
				return isBlocked;
			}
			set
			{
				isBlocked = value;
				NotifyPropertyChanged("IsBlocked");
			}
		}

		/// <summary>
		/// Gets or sets the entity that is generated to draw the plumbline.
		/// </summary>
		/// <value>The plumbline entity.</value>
		[Browsable(false)]
		internal List<Entity> PlumblineEntity
        {
            get
            {
                return plumblineEntity;
            }

            set
            {
                plumblineEntity = value;
            }
        }

        /// <summary>
        /// Gets or sets the custom data.
        /// </summary>
        /// <value>The custom data.</value>
        [Browsable(false)]
		internal object CustomData { get; set; }
		
        /// <summary>
        /// Gets or sets the detector label.
        /// </summary>
        /// <value>The detector label.</value>
        [Browsable(false)]
		internal LeaderAndText DetectorLabel { get; set; }

		/// <summary>
		/// Gets or sets the information label.
		/// </summary>
		/// <value>The information label.</value>
		[Browsable(false)]
		public LeaderAndText InfoLabel
		{
			get
			{
				return detectorInfoLabel;
			}
			set
			{
				detectorInfoLabel = value;
			}
		}

		/// <summary>
		/// Gets or sets the preview label.
		/// </summary>
		/// <value>The preview label.</value>
		[Browsable(false)]
		internal LeaderAndText PreviewLabel { get; set; }
		
        /// <summary>
        /// Gets the layer reserved for detectors.
        /// </summary>
        /// <value>The layer.</value>
        [Browsable(false)]
		internal devDept.Eyeshot.Layer Layer
		{
			get
			{
                return Detect3D.ViewModels.AppViewModel.Viewport.DetectorLayer;
			}
		}

        /// <summary>
        /// Gets a value indicating whether this detector is in the project.
        /// </summary>
        /// <value><c>true</c> if in project; otherwise, <c>false</c>.</value>
        [Browsable(false)]
		internal bool InProject
		{
			get
			{
                // A linear search over all detectors. It is false when no project is open.
                return Project.Current != null && Project.Current.AllDetectors.Contains(this);
			}
		}

		#endregion Properties

		#region Commands

        /// <summary>
        /// Gets the remove command.
        /// </summary>
        /// <value>The remove command.</value>
        [Browsable(false)]
		public ICommand RemoveCommand
		{
			get
			{
                return new DelegateCommand(Remove);
			}
		}

        /// <summary>
        /// Gets the regen command.
        /// </summary>
        /// <value>The regen command.</value>
		[Browsable(false)]
		public ICommand RegenCommand
		{
			get
			{
				return new DelegateCommand(RegenInBackground);
			}
		}

        /// <summary>
        /// Gets the disable command.
        /// </summary>
        /// <value>The disable command.</value>
		[Browsable(false)]
        public ICommand DisableCommand
		{
			get
			{
                return new DelegateCommand(Disable);
			}
		}

        /// <summary>
        /// Gets the enable command.
        /// </summary>
        /// <value>The enable command.</value>
        [Browsable(false)]
		public ICommand EnableCommand
		{
			get
			{
                return new DelegateCommand(Enable);
			}
		}

        /// <summary>
        /// Gets the look at command.
        /// </summary>
        /// <value>The look at command.</value>
        [Browsable(false)]
		public ICommand LookAtCommand
		{
			get
			{
                return new DelegateCommand(LookAt);
			}
		}

		/// <summary>
		/// Gets the toggle label command.
		/// </summary>
		/// <value>The toggle label command.</value>
		[Browsable(false)]
        public ICommand ToggleLabelCommand
		{
			get
			{
                return new DelegateCommand(ToggleLabel);
			}
		}

		/// <summary>
		/// Gets the toggle fov command.
		/// </summary>
		/// <value>The toggle fov command.</value>
		[Browsable(false)]
        public ICommand ToggleFOVCommand
		{
			get
			{
                return new DelegateCommand(ToggleFOV);
			}
		}

        /// <summary>
        /// Gets the set group command.
        /// </summary>
        /// <value>The set group command.</value>
		[Browsable(false)]
        public ICommand SetGroupCommand
		{
			get
			{
                return new DelegateCommand(SetGroup);
			}
		}

        /// <summary>
        /// Gets the clear group command.
        /// </summary>
        /// <value>The clear group command.</value>
        [Browsable(false)]
        public ICommand ClearGroupCommand
        {
            get
            {
                return new DelegateCommand(ClearGroup);
            }
        }

        #endregion Commands


        #region Location Properties

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		[PropertyOrder(7), Category("Location and Orientation"), DisplayName("Location"), Description("The location of the detector."), Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
		public virtual LengthPoint3D Origin
		{
			get
			{
                return origin;
            }

			set
			{
                // Invalid points are dropped without notice, and the previous origin stays.
                if (value.IsValid())
                {
                    origin = value;
                    NotifyPropertyChanged("Origin");
                    if (DetectorLabel != null)
                        DetectorLabel.AnchorPoint = new Point3D(origin.X, origin.Y, origin.Z);
                    // Marks the coverage stale so the next regen rebuilds the geometry for the new
                    // location. The labels move at once.
                    IsUpToDate = false;

                    //Move labels with detector.
                    if (InfoLabel != null)
                    {
                        InfoLabel.AnchorPoint = new Point3D(origin.X, origin.Y, origin.Z);
                        UpdateDetectorInfoText();
                    }
                    // Blockage depends on position, so it is re-tested after every accepted move.
                    TestDetectorBlockage();
				}
			}
		}
        /// <summary>
        /// Gets or sets a value indicating whether [field of influence is visible].
        /// </summary>
        /// <value><c>true</c> if [field of influence is visible]; otherwise, <c>false</c>.</value>
   
        [Category("Appearance"), DisplayName("Show Field of Influence"), Description("Displays the influence field for the detector. Visible must be set to True for this to have an effect.")]
        public virtual bool FOVVisible
        {
            get
            {
                return fovVisible;
            }

            set
            {
                fovVisible = value;
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, fovVisible && visible, true);
                RaiseAndRefreshPropertyGrid("FOVVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the detector is visible in the main window.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        [Category("Appearance"), Description("The visibility of the detector in the main window.")]
		public virtual bool Visible
		{
			get
			{
				return visible;
			}

			set
			{
				// Visibility changes are ignored while progress is being reported, so entities are
				// not added or removed in the middle of a regeneration.
				if (isReportingProgress)
					return;
				visible = value;
				if (!visible)
				{
					// Disable everything
					AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, true);
                    AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, false, true);
                    AppViewModel.Viewport.AddRemoveEntities(PlumblineEntity, Layer, false, true);
                    if (plumblineLabels != null)
                        plumblineLabels.ForEach(l =>
                        {
                            // The Contains check lets this run when the labels were never added.
                            if (AppViewModel.Viewport.Labels.Contains(l))
                                AppViewModel.Viewport.Labels.Remove(l);
                        });
                    if (DetectorLabel != null)
                        AppViewModel.Viewport.SetLabelVisibility(DetectorLabel, false, true);
				}
				else
				{
					// Turn things back on that are meant to be displayed.
                    AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, fovVisible, true);
                    AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, modelVisible, true);
                    AppViewModel.Viewport.AddRemoveEntities(PlumblineEntity, Layer, plumblineVisible, true);
                    if (plumblineLabels != null && plumblineVisible)
                        plumblineLabels.ForEach(l => AppViewModel.Viewport.Labels.Add(l));
                    if (DetectorLabel != null && labelVisible)
                        AppViewModel.Viewport.SetLabelVisibility(DetectorLabel, true, true);
				}
				NotifyPropertyChanged("Visible");
			}
		}

        /// <summary>
        /// Gets or sets the color of the graphical entity.
        /// </summary>
        /// <value>The color of the entity.</value>
        [Category("Appearance"), DisplayName("Color"), Description("The color of the field-of-influence in the main window.")]
		public virtual Color EntityColor
		{
			get
			{
				return entityColor;
			}

			set
			{
				entityColor = value;
				
                // Disabled colour first, then highlight on top, so a highlighted disabled detector
                // still shows the highlight colour. Project.Current must be set when Highlighted
                // is true.
                Color c = Enabled ? entityColor : DisabledColor;

                if (Highlighted)
					c = Project.Current.ProjectSettings.AutoHighlightColor;

				if (Entities != null)
                    Entities.ForEach(e => { e.Color = c; });
				AppViewModel.InvalidateViewport();
				NotifyPropertyChanged("EntityColor");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the plumbline (the line dropped from the detector to the floor) is visible.
		/// </summary>
		/// <value><c>true</c> if plumlineVisible; otherwise, <c>false</c>.</value>
		[Category("Appearance"), DisplayName("Show Plumbline"), Description("Displays an plumbline, which provides a vertical reference point for the height of the detector above the nearest surface vertically below the detector.")]
		public virtual bool PlumblineVisible
		{
			get
			{
				return plumblineVisible;
			}
			set
			{
				// No change? Exit
				if (plumblineVisible != value)
				{
					plumblineVisible = value;

					// When the detector is hidden only the flag changes. The Visible setter and
					// AddEntities later draw or skip the plumbline from that flag.
					if (Visible)
					{
						// Detector is visible, change the plumbline
						if (plumblineVisible)
							// We want the plumbline visible
							AddPlumblineEntities();
						else
							// We want the plumbline invisible
							RemovePlumblineEntities();
					}
				}
				NotifyPropertyChanged("PlumlineVisible");
			}
        }
        #endregion Location Properties

        #region Serialization

        public virtual void OnDeserialization(object sender)
		{
			// Non-serialized fields come back as their type defaults, not their initializers. This
			// flag is set again by hand.
			communicateUpToDate = true;
			InsightApp.InUIThread(() =>
			{
				// DetectorLabel is serialized, so it must be non-null here. Label styling is
				// marshalled to the UI thread.
				DetectorLabel.Fill = true;
				DetectorLabel.FillColor = Color.FromArgb(220, Color.White);
			});

			if (!Enabled)
			{
				DetectorLabel.Color = Color.Gray;
				DetectorLabel.FillColor = Color.FromArgb(100, Color.White);
			}
			if (StickyNotes == null)
				StickyNotes = new StickyNoteCollection();
		}

		#endregion Serialization
        
		#region Internal Methods

		internal void AddEntitiesAfterDeserialization()
		{
			// Entity lists are null after deserialization and must be generated before anything is
			// added to the viewport.
			GenerateAllEntities(entityColor);

            // A line gas detector anchors its label at the midpoint of its line. All others anchor
            // at the origin. The saved text and offset carry over to the new label.
            if (this is LineGasDetector)
                DetectorLabel = ProjectOptions.DefaultLabel((this as LineGasDetector).MidPoint, DetectorLabel.Text, DetectorLabel.Offset, false, false) ;
            else
                DetectorLabel = ProjectOptions.DefaultLabel(new Point3D(origin.X, origin.Y, origin.Z), DetectorLabel.Text , DetectorLabel.Offset, false, false);

            // The current Name replaces the saved label text, so the label matches any renaming
            // done during load.
            DetectorLabel.Text = Name;
			if (!Enabled)
			{
				DetectorLabel.FillColor = Color.FromArgb(100, Color.White);
				DetectorLabel.Color = Color.Gray;
			}

			// The info label copies DetectorLabel's anchor, so it must be created after
			// DetectorLabel is rebuilt.
			CreateDetectorInfoLabel();

			AddEntities(false);
			if (this is FlameDetector)
			{
				((FlameDetector)this).AffirmModel();
				((FlameDetector)this).CheckDisplayAzimuthSync();
			}

			DetectorLabel.Visible = Visible && LabelVisible;
			TestDetectorBlockage();
            // Recolouring comes last so the newly generated model entities receive the group or
            // disabled colour.
            RecolorGroup();
		}

		#endregion

		/// <summary>
		/// Previews this detector.
		/// </summary>
		public void Preview()
		{
            List<Entity> previewEntities = GetPreviewEntities();
            AppViewModel.Viewport.AddRemoveEntities(previewEntities, AppViewModel.Viewport.PreviewLayer, true, true);
            if (PreviewLabel != null)
            {
                PreviewLabel.AnchorPoint = Origin;
                PreviewLabel.Visible = true;
            }
            AppViewModel.InvalidateViewport();
			UpdatePreviewLabelForBlockage();
		}

		private List<Entity> GetPreviewEntities()
		{
			List<Entity> rv = new List<Entity>();
			// The field is drawn at half-transparent red. The model is forced to solid red by
			// entity, so the preview ignores group and layer colours.
			rv.AddRange(GenerateEntities(Color.FromArgb(128, Color.Red), true));
            List<Entity> model = GenerateModelEntities();
            foreach(Entity m in model)
            {
                m.ColorMethod = colorMethodType.byEntity;
                m.Color = Color.Red;
            }
			rv.AddRange(model);

			return rv;
		}

		internal static void PreviewMany(List<Detector> detectors)
		{
            // All previews are collected first and added to the preview layer in one call, not one
            // call per detector.
            List<Entity> previewEntities = new List<Entity>();
			foreach (var d in detectors)
			{
                previewEntities.AddRange(d.GetPreviewEntities());
				if (d.PreviewLabel != null)
				{
					d.PreviewLabel.Text = d.Name;
					d.PreviewLabel.AnchorPoint = d.Origin;
				}
			}
            // Labels are shown only after every anchor and text is set.
            detectors.ForEach(d => 
            {
                if(d.PreviewLabel != null)
                    d.PreviewLabel.Visible = true;
            });
            AppViewModel.Viewport.AddRemoveEntities(previewEntities, AppViewModel.Viewport.PreviewLayer, true, true);
        }

		#region Calculations and Findings

        /// <summary>
        /// Calculates if a point is seen by the detector, and returns the distance the point is from the detector.
        /// Returns -1 if the point is not seen at all.
        /// </summary>
        /// <param name="X">The X.</param>
        /// <param name="Y">The Y.</param>
        /// <param name="Z">The Z.</param>
        /// <returns>System.Int32.</returns>
		internal abstract int CalcVisibilityOfPoint(ref double X, ref double Y, ref double Z, ref CoverageReference reference);

		/// <summary>
		/// Calculates if a point is seen by the detector, and returns the distance the point is from the detector.
		/// Returns -1 if the point is not seen at all.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>System.Int32.</returns>
		internal int CalcVisibilityOfPoint(Point3DLite point, ref CoverageReference reference)
		{
			// The coordinates are copied into locals, so the ref overload cannot change the
			// caller's point.
			var X = point.X;
			var Y = point.Y;
			var Z = point.Z;
			return CalcVisibilityOfPoint(ref X, ref Y, ref Z, ref reference);
		}

		internal int CalcVisibilityOfPoint(Point3D point, ref CoverageReference reference)
		{
			var X = point.X;
			var Y = point.Y;
			var Z = point.Z;
			return CalcVisibilityOfPoint(ref X, ref Y, ref Z, ref reference);
		}

        internal abstract VoxelType VoxelFOVIntersection(ZoneVoxel voxel, CoverageReference reference);
		
		internal void Disable(object param)
		{
            Enabled = false;
		}

		internal void Enable(object param)
		{
            Enabled = true;
		}

		#endregion Calculations and Findings
        
		#region Transformations and Rotations

		public void Translate(double dx, double dy, double dz, bool update = false)
		{
			Translation xform = new Translation(dx, dy, dz);
			Transform(xform, update);
		}

		/// <summary>
		/// Rotates the specified angle.
		/// </summary>
		/// <param name="angle">The angle.</param>
		/// <param name="axis">The axis.</param>
		/// <param name="center">The center.</param>
		/// <param name="update">if set to <c>true</c> [update].</param>
		public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
		{
			Rotation xform = new Rotation(angle, axis, center);
			Transform(xform, update);
		}

		#endregion Transformations and Rotations

		#region Regen

        internal abstract void RegenInBackground(object param);

		/// <summary>
		/// Every detector but the last regenerates without notifying the project. Only the last
		/// uses the notifying regen, so the project hears once per batch. An empty list does
		/// nothing.
		/// </summary>
		internal static void RegenGroupNotifyLast(List<Detector> detectors)
		{
			var count = detectors.Count;
			for (var i = 0; i < count; i++)
			{
				if (i != count - 1)
				{
					detectors[i].RegenWithoutProjectNotifyInBackground(null);
				}
				else
				{
					detectors[i].RegenInBackground(null);
				}
			}
		}

		#endregion

		#region Remove Commands

		/// <summary>
		/// Removes from project, removing the entity from viewport.
		/// </summary>
		/// <param name="param">The param.</param>
		public virtual void Remove(object param = null)
		{
            if (RemoveWithoutNotify())
                NotifyProject();
		}
        
		internal abstract bool RemoveWithoutNotify();

        internal abstract void NotifyProject();

		#endregion Remove Commands

		#region Misc

		internal void MakeNameUnique(List<Detector> detectorList)
		{
			if (detectorList == null || detectorList.Count == 0)
				return;
			// Renames until no detector in the list has this name. A trailing "(n)" with n an
			// integer is incremented, for example "FD (3)" becomes "FD (4)". Any other name gets "
			// (1)" appended: "FD" becomes "FD (1)" and "FD (x)" becomes "FD (x) (1)". A null or
			// empty list leaves the name unchanged.
			var makingUnique = true;
			while (makingUnique)
			{
				makingUnique = detectorList.Any(g => g.Name.Equals(Name));
				if (makingUnique)
				{
					// Name conflict, automatically renamed sensor based on number increment.
					var posOpenParen = Name.LastIndexOf('(');
					var posCloseParen = Name.LastIndexOf(')');
					var num = posCloseParen - posOpenParen - 1;

					int number;
					// The "(" must not be the first character, ")" must be the last, and at least
					// one character must lie between them. A bare "(2)" therefore becomes "(2)
					// (1)".
					if (posOpenParen > 0 && posCloseParen == Name.Length - 1 && num > 0)
					{
						// TryParse accepts a leading sign, so "FD (-1)" becomes "FD (0)".
						if (!int.TryParse(Name.Substring(posOpenParen + 1, num), out number))
						{
							Name += " (1)";
						}
						else
						{
							Name = Name.Substring(0, posOpenParen + 1) + (number + 1) + ")";
						}
					}
					else
					{
						Name += " (1)";
					}
				}
			}

		}

		/// <summary>
		/// Generates the entities and updates what is displayed.
		/// </summary>
		internal void RefreshEntities()
		{
			// Remove the old entities
			RemoveEntities(false);
			// Generate the new entities
			if (Enabled)
				GenerateAllEntities(entityColor);
			else
				GenerateAllEntities(DisabledColor);
			// Add the new entities
			AddEntities(false);
			// Update the viewport
			AppViewModel.InvalidateViewport();
		}

		/// <summary>
		/// Sets the highlight.
		/// </summary>
		/// <param name="on">if set to <c>true</c> [on].</param>
		public void Highlight(bool on, bool othersOff = true)
		{
			// Others are cleared only when turning on. Turning off never touches other detectors.
			if (on && othersOff)
				Project.Current.UnhighlightAllExcept(this);
			Highlighted = on;
		}

		#endregion MISC

        #region Color Helper Methods

		/// <summary>
		/// Checks to make sure the color passed is the meant color, makes sure that the object isn't kindof highlighted or kindof disabled.
		/// </summary>
		/// <param name="c">The c.</param>
		/// <returns>Color.</returns>
		internal Color CheckColor(Color c)
		{
			// Disabled wins over the given colour. An enabled gas detector whose reference
			// alignment check fails is also drawn in the disabled colour. Highlight overrides
			// both.
			var res = Enabled ? c : DisabledColor;
			if (Enabled)
			{
                // Test for referecence alignment
				if(this is PointGasDetector)                
					if (!(this as PointGasDetector).CheckReferenceAlignment())
					    res = DisabledColor;
                if(this is LineGasDetector)
                    if (!(this as LineGasDetector).CheckReferenceAlignment())
                        res = DisabledColor;
            }

            if (Highlighted)
				res = Project.Current.ProjectSettings.AutoHighlightColor;

			return res;
		}
        #endregion Color Helper Methods

        #region Misc 3

		internal void LookAt(object param)
		{
            ViewCamera cam = new ViewCamera(Name + " cam", false, Origin, 10, AppViewModel.Viewport.Camera.Rotation, AppViewModel.Viewport.Camera.ProjectionMode, AppViewModel.Viewport.Camera.FocalLength, AppViewModel.Viewport.Camera.ZoomFactor, true);
			Project.Current.SelectedCamera = cam;
		}

		internal void ToggleLabel(object param)
		{
			LabelVisible = !LabelVisible;
		}

		internal void ToggleFOV(object param)
		{
			FOVVisible = !FOVVisible;
		}

        private void ClearGroup(object obj)
        {
            SetGroup(null);
        }

		private void SetGroup(object obj)
		{
			DetectorGroup g = obj as DetectorGroup;
			// Reassigning the same group is a no-op, which avoids a redundant notification and
			// recolour. A parameter that is not a DetectorGroup clears the group.
			if (ReferenceEquals(g, Group))
				return;
			Group = g;
		}

        /// <summary>
        /// Raises the and refresh property grid.
        /// </summary>
        /// <param name="property">The property.</param>
		private void RaiseAndRefreshPropertyGrid(string property)
		{
            NotifyPropertyChanged(property);
            AppViewModel.CurrentBase.AssertObject(this);
        }

		#endregion Misc 3

		#region compass entities

		internal List<Entity> GenerateAzimuthCompassEntities()
		{
			return GenerateAzimuthCompassEntities(Color.White);
		}

		internal List<Entity> GenerateDeclinationCompassEntities()
		{
			return GenerateDeclinationCompassEntities(Color.White);
		}

		internal List<Entity> GenerateElevationCompassEntities()
		{
			return GenerateElevationCompassEntities(Color.White);
		}

		internal List<Entity> GenerateAzimuthCompassEntities(Color color)
		{
			// Lifts the azimuth compass plane 0.01 above the detector origin, parallel to XY.
			Vector3D offset = new Vector3D(0, 0, 0.01);
			Plane plane = new Plane(Origin + offset, Vector3D.AxisZ);

			if (Project.Current.ProjectSettings.AzimuthSystem == AzimuthSystem.ClockwiseFromY)
			{
				return GenerateCompassEntities(plane, color, 0, 359); 
			}
			else
			{
				// In the non-heading system the plane turns 90° about Z. With reverse and offset
				// 360, a tick at 45° is labelled 315°.
				plane.Rotate(Math.PI / 2, Vector3D.AxisZ, Origin);
                return GenerateCompassEntities(plane, color, 0, 359, true, 360);
			}
		}

		internal virtual List<Entity> GenerateDeclinationCompassEntities(Color color)
		{
			return GenerateCompassEntities(Plane.ZX, color, -90, 90, true);
		}

		internal virtual List<Entity> GenerateElevationCompassEntities(Color color)
		{
			return GenerateCompassEntities(Plane.ZX, color, 90, -90);
		}

        /// <summary>
        /// Generates the compass entities: a graduated arc with angle labels and a direction arrow.
        /// </summary>
        /// <param name="plane">The plane the compass is drawn on.</param>
        /// <param name="color">The color of the entities.</param>
        /// <param name="startAngle">The start angle in degrees.</param>
        /// <param name="endAngle">The end angle in degrees.</param>
        /// <param name="reverse">if set to <c>true</c> the angle labels and the arrow are reversed.</param>
        /// <param name="offset">The offset added to non-zero angle labels.</param>
        /// <param name="textRotation">The rotation of the labels in degrees.</param>
        /// <returns></returns>
        protected List<Entity> GenerateCompassEntities(Plane plane, Color color, int startAngle = 0, int endAngle = 359, bool reverse = false, int offset = 0, int textRotation = 0)
		{
			List<Entity> rv = new List<Entity>();
			try
			{
				// Arc radius 2. Major ticks run from 1.2 to 2.4 with labels at 2.8. Minor ticks
				// run from 1.8 to 2.2.
				var fov = 2;
				var wid = 0.4;
				var handTickInc = 5;
				var handTickY = 0.2;
				var arrowHeadInc = 1.618;
				var bigTickJut = wid;
				var bigTickDistInc = 45;
				Text text;
 
				rv.Add(new Arc(plane, Point2D.Origin, fov, Utilities.deg2rad(startAngle), Utilities.deg2rad(endAngle)));

				// Major ticks every 45° from startAngle up to endAngle inclusive: 0..359 gives 0,
				// 45, ..., 315, with no second tick at 360 over 0. Ticks are drawn only when
				// startAngle is not greater than endAngle.
				for (var deg = startAngle; deg <= endAngle; deg += bigTickDistInc)
				{
                    Point2D pt1 = Utilities.pol2cart(fov - 2 * wid, Utilities.deg2rad(deg));
                    Point2D pt2 = Utilities.pol2cart(fov + wid, Utilities.deg2rad(deg));
                    rv.Add(new Line(plane, pt1, pt2));

                    pt1 = Utilities.pol2cart(fov + wid + bigTickJut, Utilities.deg2rad(deg));
					int val = deg;
					// Reverse negates the label and the offset is added only to non-zero values,
					// so 0 stays "0°". With reverse and offset 0, -90 is labelled 90°.
					if (reverse)
						val = -val;
					if (val != 0)
						val += offset;
					text = new Text(plane, pt1, val + "°", 0.3, textAlignment.MiddleCenter);
                    if (textRotation != 0)
                    {
                        text.Rotate(Utilities.deg2rad(textRotation), plane.AxisZ, text.InsertionPoint);
                    }
					rv.Add(text);
					for (var inc = handTickInc; inc < bigTickDistInc; inc += handTickInc)
					{
						// Minor ticks every 5° between major ticks, never past endAngle. For
						// -90..90 none are drawn after 90.
						if (deg + inc <= endAngle)
						{
							pt1 = Utilities.pol2cart(fov - handTickY, Utilities.deg2rad(deg + inc));
							pt2 = Utilities.pol2cart(fov + handTickY, Utilities.deg2rad(deg + inc));
							rv.Add(new Line(plane, pt1, pt2));
						}
					}
				}


				var xLoc = 4.0;
				var arrowAngle = 20.0;
				var arrowSize = 0.4;
				var arrowHeadAngle = arrowAngle + 10;
				// The head is (1 + 1.618) × 0.4 ≈ 1.047 wide at radius 4, against a shaft 0.4
				// wide. The tip sits 10° further along than the head base (30° against 20°).
				var totalArrowSize = (1 + arrowHeadInc) * arrowSize;
				// Reverse mirrors the arrow to point the other way round the compass.
				if (reverse)
				{
					arrowAngle = -arrowAngle;
					arrowHeadAngle = -arrowHeadAngle;
				}

				var arrowBottom1 = new Point2D(xLoc - 0.5 * arrowSize, 0);
				var arrowBottom2 = new Point2D(xLoc + 0.5 * arrowSize, 0);
				var arrowOutOuter = Utilities.pol2cart(xLoc + 0.5 * arrowSize, Utilities.deg2rad(arrowAngle));
				var arrowHeadOuter = Utilities.pol2cart(xLoc + 0.5 * totalArrowSize, Utilities.deg2rad(arrowAngle));
				var arrowHeadPoint = Utilities.pol2cart(xLoc, Utilities.deg2rad(arrowHeadAngle));
				var arrowHeadInner = Utilities.pol2cart(xLoc - 0.5 * totalArrowSize, Utilities.deg2rad(arrowAngle));
				var arrowInnerOuter = Utilities.pol2cart(xLoc - 0.5 * arrowSize, Utilities.deg2rad(arrowAngle));

				var ahLine1 = new Line(plane, arrowBottom1, arrowBottom2);
				var ouLine = new Line(plane, arrowOutOuter, arrowHeadOuter);
				var headLine = new Line(plane, arrowHeadOuter, arrowHeadPoint);
				var inLine = new Line(plane, arrowHeadPoint, arrowHeadInner);
				var hlLine = new Line(plane, arrowHeadInner, arrowInnerOuter);

				rv.Add(ahLine1);
				rv.Add(ouLine);
				rv.Add(headLine);
				rv.Add(inLine);
				rv.Add(hlLine);

				if (!reverse)
				{
					rv.Add(new Arc(plane, Point2D.Origin, arrowBottom2, arrowOutOuter));
					rv.Add(new Arc(plane, Point2D.Origin, arrowBottom1, arrowInnerOuter));
				}
				else
				{
					rv.Add(new Arc(plane, Point2D.Origin, arrowOutOuter, arrowBottom2));
					rv.Add(new Arc(plane, Point2D.Origin, arrowInnerOuter, arrowBottom1));
				}


				// Tail runs inward from (3.8, 0) by 0.4 × 1.618 ≈ 0.647, ending at about (3.153,
				// 0).
				rv.Add(new Line(plane, arrowBottom1, Point2D.Subtract(arrowBottom1, new Vector2D(arrowSize * arrowHeadInc, 0))));


				// Colour, weight and line type are set by entity, so the compass ignores layer
				// settings.
				foreach (var entity in rv)
				{
					entity.Color = color;
					entity.ColorMethod = colorMethodType.byEntity;
					entity.LineWeight = 2;
					entity.LineWeightMethod = colorMethodType.byEntity;
					entity.LineTypeMethod = colorMethodType.byEntity;
				}
			}
			catch (Exception)
			{

			}
			return rv;
		}
		#endregion compass entities

		internal abstract string GetDetectorInfoString();

		internal void CreateDetectorInfoLabel()
		{
			// Anchored at DetectorLabel's anchor, so DetectorLabel must exist first. A -30 offset
			// with TopRight alignment places it left of the detector.
			InfoLabel = ProjectOptions.DefaultLabel(new Point3D(DetectorLabel.AnchorPoint.X, DetectorLabel.AnchorPoint.Y, DetectorLabel.AnchorPoint.Z), GetDetectorInfoString(), new Vector2D(-30, 0), Color.White, Color.FromArgb(150, Color.Black), FontStyle.Bold, true, false);
			InfoLabel.Alignment = ContentAlignment.TopRight;
			InfoLabel.Selectable = false;
		}

		/// <summary>
		/// Created on first use. Later calls only refresh the text.
		/// </summary>
		internal void UpdateDetectorInfoText()
		{
			if(InfoLabel == null)
				CreateDetectorInfoLabel();
			else
				InfoLabel.Text = GetDetectorInfoString();
        }

        internal abstract void NotifyPropertyChanged(string propertyName);

        public abstract event PropertyChangedEventHandler PropertyChanged;
        
		/// <summary>
		/// Groups the action.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e == null)
				return;
            // The sender is compared to the current group, so a Color change from any other group
            // is ignored. Other property changes are ignored too.
            if (e.PropertyName == "Color" && ReferenceEquals(sender as DetectorGroup, Group))
				RecolorGroup();
		}

		internal virtual void GenerateAllEntities(Color color)
        {
            // The field colour passes through CheckColor, so disabled, alignment and highlight
            // rules apply. The model gets its colour later from RecolorGroup.
            Entities = GenerateEntities(CheckColor(color));
            ModelEntities = GenerateModelEntities();
        }

        internal abstract List<Entity> GenerateEntities(Color color, bool forPreview = false);

        internal abstract List<Entity> GenerateModelEntities();

        /// <summary>
        /// Removes the entities.
        /// </summary>
        /// <param name="autoInvalidate">if set to <c>true</c> [automatic invalidate].</param>
        protected virtual void RemoveEntities(bool autoInvalidate = true)
		{
			// Entities of a hidden detector were already taken out by the Visible setter. They are
			// removed here only when they could be shown.
			if (Visible)
			{
                if(PlumblineVisible)
                    RemovePlumblineEntities(false);
				if (FOVVisible)
                    AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, autoInvalidate);
                if (ModelVisible)
                    AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, false, autoInvalidate);
				
			}
			// Be sure to remove regardless of state of FOVvisible.
			AppViewModel.Viewport.SetLabelVisibility(DetectorLabel, false, true);
        }

		/// <summary>
		/// Adds the entities.
		/// </summary>
		/// <param name="autoInvalidate">if set to <c>true</c> [automatic invalidate].</param>
		protected virtual void AddEntities(bool autoInvalidate = true)
		{
			if (Visible)
			{
                if (FOVVisible && Entities != null)
                    AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, autoInvalidate);
                if (ModelVisible)
                    AppViewModel.Viewport.AddRemoveEntities(ModelEntities, Layer, true, autoInvalidate);
			}
			LabelVisible = labelVisible;
            if (Visible && PlumblineVisible)
                AddPlumblineEntities();
		}

        protected virtual void AddPlumblineEntities(bool autoInvalidate = true)
        {
            // The previous plumbline is removed before the new one is generated. Otherwise
            // repeated calls would stack lines in the viewport.
            if (PlumblineEntity != null)
            {
                PlumblineEntity.ForEach(e =>
                {
                    if (AppViewModel.Viewport.Entities.Contains(e))
                        AppViewModel.Viewport.AddRemoveEntities(e, Layer, false, false);
                });
            }
            PlumblineEntity = this.GeneratePlumbLineEntities();
            AppViewModel.Viewport.AddRemoveEntities(PlumblineEntity, Layer, true, autoInvalidate);
            AddNewPlumlineLabels();
            if(autoInvalidate)
                AppViewModel.InvalidateViewport();
        }

        /// <summary>
        /// Removes the plumbline entities from the associated viewport.
        /// </summary>
        /// <param name="autoInvalidate">if set to <c>true</c> [automatic invalidate].</param>
        protected virtual void RemovePlumblineEntities(bool autoInvalidate = true)
        {
            if (PlumblineEntity != null)
                AppViewModel.Viewport.AddRemoveEntities(this.PlumblineEntity, this.Layer, false, autoInvalidate);
            // The Contains check tolerates labels that were never added or were already removed.
            if(plumblineLabels != null)
                plumblineLabels.ForEach(l =>
                {
                    if (AppViewModel.Viewport.Labels.Contains(l))
                        AppViewModel.Viewport.Labels.Remove(l);
                });
            AppViewModel.InvalidateViewport();
        }

		protected virtual void WorkCompletedWithoutProjectNotify()
		{
			// Update the entities
			RefreshEntities();
			// Update the viewport
			AppViewModel.InvalidateViewport();
			// Say that the detector is up to date
			IsUpToDate = true;
		}

        protected abstract void WorkCompleted();

		internal abstract void Transform(Transformation xform, bool update);

		protected virtual void DoWork()
		{
		}

		/// <summary>
		/// Recalculates the reach/techreach of the detector.
		/// </summary>
		/// <param name="param">The param.</param>
		protected virtual void Regen(object param)
		{
			if (!IsUpToDate)
			{
				// Regenerates only when stale. The same remove, generate, add order as
				// RefreshEntities applies.
				RemoveEntities();
                GenerateAllEntities(entityColor);
				IsUpToDate = true;
				AddEntities();
			}
        }

        internal virtual void RegenWithoutProjectNotify(object param = null)
        {
            if (!IsUpToDate)
            {
                RemoveEntities();
                GenerateAllEntities(entityColor);
                IsUpToDate = true;
                AddEntities();
            }
        }


        internal abstract void RegenWithoutProjectNotifyInBackground(object param = null);

		/// <summary>
		/// Handlers are not serialized and are null after loading.
		/// </summary>
		[field: NonSerialized]
		internal event EventHandler OnNotUpToDate;

		protected virtual void DetectorIsNotUpToDate(EventArgs e)
		{
			var handler = OnNotUpToDate;
			handler?.Invoke(this, e);
		}

        /// <summary>
        /// Returns the coordinates of all the detector's visible vertices.
        /// </summary>
        /// <returns></returns>
        internal static List<Point3D> GetAllVertices()
        {
            List<Point3D> pts = new List<Point3D>();

            // Only visible detectors contribute. Project.Current must be set.
            foreach (var detector in Project.Current.FireProject.FlameDetectors)
            {
                if(detector.Visible)
                    pts.AddRange(detector.GetPointList());
            }

            foreach(var detector in Project.Current.GasProject.AllGasDetectors)
            {
                if(detector.Visible)
                    pts.AddRange(detector.GetPointList());
            }

            return pts;
        }

        internal virtual List<Point3D> GetPointList()
        {
            List<Point3D> rv = new List<Point3D>(1);
            // The origin comes first, then one point per plumbline line.
            rv.Add(new Point3D(Origin.X, Origin.Y, Origin.Z));
            AddPlumblinePickPoint(rv);
            return rv;
        }

        protected void AddPlumblinePickPoint(List<Point3D> pickPoints)
        {
            // Try to add the plumbline attached to the detectors. 
            if(PlumblineVisible && PlumblineEntity != null)
            {
                foreach(Entity e in PlumblineEntity)
                {
                    Line l = e as Line;
                    if(l != null)
                    {
                        // Get just above the zone.
                        Point3D pt = l.EndPoint - 0.000001 * l.EndTangent;
                        pickPoints.Add(new Point3D(pt.X, pt.Y, pt.Z));
                    }
                }
            }
        }

        protected virtual List<Entity> GeneratePlumbLineEntities()
        {
            // Casts 100 units straight down. If the intersection throws, the factor stays 1 and
            // the line drops the full 100. A factor of 0.035 ends it 3.5 below the origin.
            Vector3D down = new Vector3D(0, 0, -100);
            double rayIntersect = 1;
            try
            {
                rayIntersect = Geometry.RayIntersection(Origin, down, false);
            }
            catch (Exception)
            {
            }
            Point3D intersect = Origin + rayIntersect * down;
            Point3D.Distance(Origin, intersect);
            List<Entity> ent = new List<Entity>(1);

            // The ray must stay the first entity, because AddNewPlumlineLabels reads element 0 as
            // a Line to size its label.
            Line theRay = new Line(Origin, intersect)
            {
                LineWeight = 2,
                LineWeightMethod = colorMethodType.byEntity
            };
            ent.Add(theRay);

            // A small sphere of radius 0.06 marks the point where the ray meets the surface.
            Mesh intersectTick = Mesh.CreateSphere(0.06, 10, 10);
            intersectTick.Translate(new Vector3D(Point3D.Origin, intersect));
            ent.Add(intersectTick);

            // Assign Colors
            foreach (Entity e in ent)
            {
                e.Color = Color.Black;
                e.ColorMethod = colorMethodType.byEntity;
            }

            return ent;
        }

        protected virtual void AddNewPlumlineLabels()
        {
            // Old labels are taken out before new ones are made, so toggling does not leave stale
            // distances behind.
            if (this.plumblineLabels != null)
                plumblineLabels.ForEach(l =>
                {
                    if (AppViewModel.Viewport.Labels.Contains(l))
                        AppViewModel.Viewport.Labels.Remove(l);
                });
            if(PlumblineEntity.Count > 0)
            {
                Line theRay = PlumblineEntity[0] as Line;
                plumblineLabels = new List<LeaderAndText>(1);
                // Shows the plumbline length at its midpoint, formatted as a length.
                plumblineLabels.Add(new LeaderAndText(theRay.MidPoint, new LengthPoint(theRay.Length()).ToString(), new Font("Tahoma", 8.25f, FontStyle.Bold), Color.Black, new Vector2D(0, 0)));

                plumblineLabels.ForEach(l =>
                {
                    l.Visible = true;
                    l.Fill = true;
                    l.FillColor = Color.FromArgb(220, Color.White);
                    l.Alignment = ContentAlignment.MiddleCenter;
                    AppViewModel.Viewport.Labels.Add(l);
                });
                AppViewModel.InvalidateViewport();
            }
        }

        internal virtual void TestDetectorBlockage()
        {
            // The base type is never blocked. Subtypes override this with a real test.
            this.IsBlocked = false;
        }

		internal virtual void UpdatePreviewLabelForBlockage()
        {
        }

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			return Name;
        }

        internal virtual double DistanceTo(double x, double y, double z)
        {
            return Origin.DistanceTo(x, y, z);
        }

        internal double DistanceTo(Point3D p)
        {
            return DistanceTo(p.X, p.Y, p.Z);
        }

        internal double DistanceTo(Point3DLite p)
        {
            return DistanceTo(p.X, p.Y, p.Z);
        }

        protected Detector()
		{
		}
		
	}
}
