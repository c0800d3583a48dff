/*
 * Holds one project's default units, geometry color and update mode, plus its display settings:
 * viewport background, highlight and label style. Most setters store the field, raise a
 * notification through the abstract NotifyPropertyChanged, and then push the change to the
 * viewport only while this instance is the current project's settings and a viewport exists. The
 * white and black flags override the gradient colors, and clearing them reapplies the stored
 * colors through the color setters. The static DefaultLabel overloads build labels from the
 * current project's settings, with fallbacks when there is none. OnDeserialization,
 * RevertToDefaults and ApplySettings run values through the setters so restored values reach the
 * viewport.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using Insight.Common;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.ViewModels;
using System.Threading.Tasks;
using Insight.UserInterface;

namespace Insight
{
    /// <summary>
    /// Represents a set of default computational parameters and display option settings.
    /// </summary>
    [Serializable, DisplayName("Project Options"), XmlType(Namespace = "InsightOptions")]
    public abstract class ProjectOptions
    {

        #region Fields

        /// <summary>
        /// Backing field for UpdateSetting. AutoUpdate is derived from it and has no field of its
        /// own.
        /// </summary>
        private UpdateOptions updateSetting;

        // Simulation defaults
        private LengthUnit defaultLengthUnit = LengthUnit.meters;
        private VelocityUnit defaultVelocityUnit = VelocityUnit.metersPerSecond;
        private PressureUnit defaultPressureUnit;
        private TemperatureUnit defaultTemperatureUnit;
        private TimeUnit defaultTimeUnit;

        // Model display settings
        private Color defaultGeometryColor = Color.White;
        /// <summary>
        /// A new instance starts with the running product's gradient, looked up in per-product
        /// tables.
        /// </summary>
        protected Color backgroundTop = InsightProductSettings.DefaultTopColor[InsightAppSetup.ThisProduct];
        protected Color backgroundBottom = InsightProductSettings.DefaultBottomColor[InsightAppSetup.ThisProduct];
        /// <summary>
        /// The setters keep at most one of these true, because turning one on writes false straight
        /// into the other field.
        /// </summary>
        protected bool whiteBackground;
        protected bool blackBackground;
        private bool autoHighlightObjects;
        /// <summary>
        /// An alpha of 210 out of 255 makes highlights slightly transparent.
        /// </summary>
        private Color autoHighlightColor = Color.FromArgb(210, Color.Red);

        // Display settings
        private Color labelFillColor = Color.FromArgb(220, Color.White);
        private Color labelTextColor = Color.Black;
        /// <summary>
        /// 8.25 also appears in the DefaultLabel fallback, OnDeserialization and RevertToDefaults.
        /// The setter passes values through Limit with bounds 4 and 20.
        /// </summary>
        private float labelFontSize = 8.25f;
        private bool labelBold = true;
        private bool labelAutoHide = false;

        /// <summary>
        /// Shared by all instances. Math.Round rounds halves to even, so 8 cores give 6, 6 cores
        /// give 4.5 and then 4, 2 cores give 1.5 and then 2, and 1 core gives 0.75 and then 1.
        /// </summary>
        internal static ParallelOptions parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = (int)Math.Round(Environment.ProcessorCount * 0.75) };

        #endregion // Fields

        #region Public Properties

        /// <summary>
        /// Compares by reference against the open project's settings. It is false when no project
        /// is open, and that gates every viewport update below.
        /// </summary>
        [Browsable(false)]
        public bool IsActive => Project.Current?.ProjectSettings == this;

        [Category("Analysis"), DisplayName("Update"), Description("The update settings option. Use Manual for increased control of updating."), Browsable(false)]
        public UpdateOptions UpdateSetting
        {
            get
            {
                return updateSetting;
            }
            set
            {
                updateSetting = value;
                NotifyPropertyChanged("UpdateSetting");
                // AutoUpdate is derived from this value, so its listeners are notified too.
                NotifyPropertyChanged("AutoUpdate");
            }
        }

        [Browsable(false)]
        public bool AutoUpdate
        {
            get
            {
                // Any value other than Automatic reads as false.
                return UpdateSetting == UpdateOptions.Automatic;
            }
            set
            {
                // Goes through UpdateSetting so that both notifications fire.
                if (value)
                {
                    UpdateSetting = UpdateOptions.Automatic;
                }
                else
                {
                    UpdateSetting = UpdateOptions.Manual;
                }
            }
        }

        #region Defaults

        [Category("Defaults"), DisplayName("Length Unit"), Description("The unit of length auto-selected when inputting coordinates."), Editor(typeof(UnitSelector), typeof(UnitSelector))]
        public LengthUnit DefaultLengthUnit
        {
            get
            {
                return defaultLengthUnit;
            }
            set
            {
                defaultLengthUnit = value;
                NotifyPropertyChanged("DefaultLengthUnit");
            }
        }

        /// <summary>
        /// XmlIgnore keeps this out of XML output, so only ApplySettings, RevertToDefaults or the
        /// setter change it after construction.
        /// </summary>
        [Category("Defaults"), DisplayName("Velocity Unit"), Description("The unit of velocity auto-selected unit when inputting velocities."), Editor(typeof(VelocityUnitSelector), typeof(VelocityUnitSelector)), Browsable(false), XmlIgnore]
        public VelocityUnit DefaultVelocityUnit
        {
            get
            {
                return defaultVelocityUnit;
            }
            set
            {
                defaultVelocityUnit = value;
                NotifyPropertyChanged("DefaultVelocityUnit");
            }
        }

        [Category("Defaults"), DisplayName("Geometry Color"), Description("The color of the geometry when none is selected, or the 'Project Default' color method is selected."), XmlElement(Type = typeof(XmlColor))]
        public Color DefaultGeometryColor
        {
            get
            {
                return defaultGeometryColor;
            }
            set
            {
                // Compared before assignment, so the recolor below runs only on a real change,
                // although the notification always fires.
                var colorChanged = defaultGeometryColor != value;
                defaultGeometryColor = value;
                NotifyPropertyChanged("DefaultGeometryColor");
                if (colorChanged)
                {
                    // RecolorProjectDefault works on Project.Current whether or not this instance
                    // is active.
                    RecolorProjectDefault();
                }

            }
        }

        /// <summary>
        /// Pressure, temperature and time have no initializer, so they start at their enum's zero
        /// value.
        /// </summary>
        [Category("Defaults"), DisplayName("Default Pressure Unit"), Description("The auto-selected unit when inputting pressures."), Browsable(false), XmlIgnore]
        public PressureUnit DefaultPressureUnit
        {
            get
            {
                return defaultPressureUnit;
            }
            set
            {
                defaultPressureUnit = value;
                NotifyPropertyChanged("DefaultPressureUnit");
            }
        }

        [Category("Defaults"), DisplayName("Default Temperature Unit"), Description("The auto-selected unit when inputting temperatures."), Browsable(false), XmlIgnore]
        public TemperatureUnit DefaultTemperatureUnit
        {
            get
            {
                return defaultTemperatureUnit;
            }
            set
            {
                defaultTemperatureUnit = value;
                NotifyPropertyChanged("DefaultTemperatureUnit");
            }
        }

        [Category("Defaults"), DisplayName("Default Time Unit"), Description("The auto-selected unit when inputting times."), Browsable(false), XmlIgnore]
        public TimeUnit DefaultTimeUnit
        {
            get
            {
                return defaultTimeUnit;
            }
            set
            {
                defaultTimeUnit = value;
                NotifyPropertyChanged("DefaultTimeUnit");
            }
        }

        #endregion // Defaults

        #region Display

        [Category("Display"), DisplayName("Top Color"), Description("Sets the background color at the top of the main window."), XmlElement(Type = typeof(XmlColor))]
        public virtual Color BackgroundTop
        {
            get
            {
                return backgroundTop;
            }
            set
            {
                // The field is stored even while a solid background is on, so clearing that flag
                // can restore this color later.
                backgroundTop = value;

                // While a solid background is on, this return skips both the viewport update and
                // the notification.
                if (WhiteBackground || BlackBackground)
                { return; }

                if (IsActive && AppViewModel.Viewport != null)
                {
                    AppViewModel.Viewport.Background.TopColor = backgroundTop;
                    AppViewModel.InvalidateViewport(false);
                }
                NotifyPropertyChanged("BackgroundTop");
            }
        }

        [Category("Display"), DisplayName("Bottom Color"), Description("Sets the background color at the bosttom of the main window."), XmlElement(Type = typeof(XmlColor))]
        public virtual Color BackgroundBottom
        {
            get
            {
                return backgroundBottom;
            }
            set
            {
                // Same flow as BackgroundTop: store the value, stop if a solid override is on,
                // otherwise update the active viewport.
                backgroundBottom = value;

                if (WhiteBackground || BlackBackground)
                { return; }

                if (IsActive && AppViewModel.Viewport != null)
                {
                    AppViewModel.Viewport.Background.BottomColor = backgroundBottom;
                    AppViewModel.InvalidateViewport(false);
                }
                NotifyPropertyChanged("BackgroundBottom");
            }
        }

        [Category("Display"), DisplayName("White Background"), Description("Sets the main window background to white, over-riding the top and bottom color settings.")]
        public bool WhiteBackground
        {
            get { return whiteBackground; }
            set
            {
                whiteBackground = value;
                if (whiteBackground)
                {
                    // Writes the field rather than the property, so the black setter's
                    // re-application of the gradient does not run.
                    blackBackground = false;

                    if (IsActive && AppViewModel.Viewport != null)
                    {
                        AppViewModel.Viewport.Background.TopColor = Color.White;
                        AppViewModel.Viewport.Background.BottomColor = Color.White;
                        AppViewModel.InvalidateViewport(false);
                    }
                }
                else
                {
                    // If black is still on, these setters return early and the black fill stays.
                    // Otherwise the stored gradient goes back to the viewport.
                    BackgroundBottom = backgroundBottom;
                    BackgroundTop = backgroundTop;
                }
                // Both flags are notified because setting one can clear the other.
                NotifyPropertyChanged("WhiteBackground");
                NotifyPropertyChanged("BlackBackground");
            }
        }

        [Category("Display"), DisplayName("Black Background"), Description("Sets the main window background to black, over-riding the top and bottom color settings.")]
        public bool BlackBackground
        {
            get { return blackBackground; }
            set
            {
                blackBackground = value;
                if (blackBackground)
                {
                    // Mirrors WhiteBackground: the white field is cleared directly so its setter
                    // does not run.
                    whiteBackground = false;

                    if (IsActive && AppViewModel.Viewport != null)
                    {
                        AppViewModel.Viewport.Background.TopColor = Color.Black;
                        AppViewModel.Viewport.Background.BottomColor = Color.Black;
                        AppViewModel.InvalidateViewport(false);
                    }
                }
                else
                {
                    // Restores the gradient unless white is still on, in which case the color
                    // setters return early.
                    BackgroundBottom = backgroundBottom;
                    BackgroundTop = backgroundTop;
                }
                NotifyPropertyChanged("WhiteBackground");
                NotifyPropertyChanged("BlackBackground");
            }
        }

        [Category("Display"), DisplayName("Auto-Highlight"), Description("Automatically highlights selected objects in the main window.")]
        public bool AutoHighlightObjects
        {
            get
            {
                return autoHighlightObjects;
            }
            set
            {
                autoHighlightObjects = value;

                // Highlights are cleared only when the feature is turned off on the active
                // project, by calling UnhighlightAllExcept with null.
                if (!autoHighlightObjects && IsActive)
                {
                    Project.Current.UnhighlightAllExcept(null);
                }

                NotifyPropertyChanged("AutoHighlightObjects");
            }
        }

        [Category("Display"), DisplayName("Highlight Color"), Description("The color of highlighted objects."), XmlElement(Type = typeof(XmlColor))]
        public Color AutoHighlightColor
        {
            get
            {
                return autoHighlightColor;
            }
            set
            {
                autoHighlightColor = value;
                NotifyPropertyChanged("AutoHighlightColor");

                // Existing highlights on the active project are recolored so they pick up the new
                // color.
                if (IsActive)
                {
                    Project.Current.RecolorHighlights();
                }
            }
        }

        [Category("Labels"), DisplayName("Fill Color"), Description("The color used as the background fill for each label."), XmlElement(Type = typeof(XmlColor))]
        public Color LabelFillColor
        {
            get
            {
                return labelFillColor;
            }
            set
            {
                // The old color is captured so that only labels still using the previous default
                // fill change. For example, if the old fill was white at alpha 220, a label with
                // that fill takes the new color, while a red-filled label keeps red.
                var initialColor = labelFillColor;
                labelFillColor = value;
                NotifyPropertyChanged("LabelFillColor");

                if (IsActive && AppViewModel.Viewport != null)
                {
                    // Only LeaderAndText labels carry the fill and text properties this setter
                    // changes.
                    foreach (var label in AppViewModel.Viewport.Labels.Where(lb => lb is LeaderAndText).Select(lb => lb as LeaderAndText))
                    {
                        if (label.FillColor == initialColor)
                        {
                            label.FillColor = labelFillColor;
                        }
                    }
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Labels"), DisplayName("Font Color"), Description("The color of the text for each label."), XmlElement(Type = typeof(XmlColor))]
        public Color LabelTextColor
        {
            get
            {
                return labelTextColor;
            }
            set
            {
                // As with the fill color, only labels whose text color still equals the old
                // default are changed.
                var initial = labelTextColor;
                labelTextColor = value;
                NotifyPropertyChanged("LabelTextColor");

                if (IsActive && AppViewModel.Viewport != null)
                {
                    foreach (var label in AppViewModel.Viewport.Labels.Where(lb => lb is LeaderAndText).Select(lb => lb as LeaderAndText))
                    {
                        if (label.Color == initial)
                        {
                            label.Color = labelTextColor;
                        }
                    }
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Labels"), DisplayName("Font Size"), Description("The size of the text for each label.")]
        public float LabelFontSize
        {
            get
            {
                return labelFontSize;
            }
            set
            {
                // The value passed through Limit, not the raw input, is what gets stored and
                // applied to labels.
                labelFontSize = value.Limit(4f, 20f);
                NotifyPropertyChanged("LabelFontSize");

                if (IsActive && AppViewModel.Viewport != null)
                {
                    // Every LeaderAndText label gets a new Font with its own family and style but
                    // this size, so sizes set on single labels are overwritten.
                    foreach (var label in AppViewModel.Viewport.Labels)
                    {
                        if (label is LeaderAndText)
                        {
                            (label as LeaderAndText).Font = new Font((label as LeaderAndText).Font.FontFamily, labelFontSize, (label as LeaderAndText).Font.Style);
                        }
                    }
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Labels"), DisplayName("Bold"), Description("Sets whether the text is bold on the label.")]
        public bool LabelBold
        {
            get
            {
                return labelBold;
            }
            set
            {
                labelBold = value;
                NotifyPropertyChanged("LabelBold");

                if (IsActive && AppViewModel.Viewport != null)
                {
                    foreach (var label in AppViewModel.Viewport.Labels)
                    {
                        if (label is LeaderAndText)
                        {
                            // The style replaces the label's whole style, so an italic label
                            // becomes Bold or Regular, and its size is reset to labelFontSize.
                            var style = labelBold ? FontStyle.Bold : FontStyle.Regular;
                            (label as LeaderAndText).Font = new Font((label as LeaderAndText).Font.FontFamily, labelFontSize, style);
                        }
                    }
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Labels"), DisplayName("Auto-hide"), Description("Automatically hides the label if it is obscured by geometry in the 3D window.")]
        public bool LabelAutoHide
        {
            get
            {
                return labelAutoHide;
            }
            set
            {
                labelAutoHide = value;
                NotifyPropertyChanged("LabelAutoHide");

                if (IsActive && AppViewModel.Viewport != null)
                {
                    // The viewport's AutoHideLabels flag is set directly from the incoming value.
                    AppViewModel.Viewport.AutoHideLabels = value;
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        #endregion // Display

        #endregion // Public Properties

        #region Internal Methods

        /// <summary>
        /// Copies the anchor, text and offset of another label. Its colors and font are not copied;
        /// they come from the current settings.
        /// </summary>
        internal static LeaderAndText DefaultLabel(LeaderAndText another, bool add = true, bool visible = false)
        {
            return DefaultLabel(another.AnchorPoint, another.Text, another.Offset, add, visible);
        }

        internal static LeaderAndText DefaultLabel(Point3D anchor, string text, bool add = true, bool visible = false)
        {
            // Labels without an explicit offset sit 20 units along Y from the anchor.
            return DefaultLabel(anchor, text, new Vector2D(0, 20), add, visible);
        }

        internal static LeaderAndText DefaultLabel(Point3D anchor, string text, Vector2D offset, bool add = true, bool visible = false)
        {
            // Reads Project.Current rather than this instance, because the method is static. With
            // no project or settings, it falls back to black text, a white fill at alpha 220, and
            // a Regular font.
            var labelsExist = Project.Current != null && Project.Current.ProjectSettings != null;
            var textColor = labelsExist ? Project.Current.ProjectSettings.LabelTextColor : Color.Black;
            var fillColor = labelsExist ? Project.Current.ProjectSettings.LabelFillColor : Color.FromArgb(220, Color.White);
            var bold = labelsExist ? Project.Current.ProjectSettings.LabelBold : false;
            return DefaultLabel(anchor, text, offset, textColor, fillColor, bold ? FontStyle.Bold : FontStyle.Regular, add, visible);
        }

        internal static LeaderAndText DefaultLabel(Point3D anchor, string text, Vector2D offset, Color textColor, Color fillColor, FontStyle style, bool add = true, bool visible = false)
        {
            // The size is read here again, so callers of this overload that pass explicit colors
            // still get the project's font size.
            var size = Project.Current != null && Project.Current.ProjectSettings != null ? Project.Current.ProjectSettings.LabelFontSize : 8.25f;
            var label = new LeaderAndText(anchor, text, new Font("Tahoma", size, style), textColor, offset)
            {
                Visible = visible,
                Fill = true,
                FillColor = fillColor
            };

            // The label is added to the viewport only when requested and a viewport exists. It is
            // returned either way, so the caller can add it later.
            if (add && AppViewModel.Viewport != null)
            {
                AppViewModel.Viewport.AddLabel(label, visible);
            }

            return label;
        }

        /// <summary>
        /// Re-runs the background setters on the UI thread so the viewport matches the fields. For
        /// example, with white on: WhiteBackground paints white, then BlackBackground=false
        /// reapplies colors, and those setters return early, so white stays.
        /// </summary>
        internal virtual void NotifyChanged()
        {
            InsightApp.InUIThread(() =>
            {
                BackgroundTop = backgroundTop;
                BackgroundBottom = backgroundBottom;
                WhiteBackground = whiteBackground;
                BlackBackground = blackBackground;
            });

            // Raised after InUIThread is called, so listeners for the remaining properties hear
            // about them even though those values are not re-applied.
            NotifyPropertyChanged("BackgroundTop");
            NotifyPropertyChanged("BackgroundBottom");
            NotifyPropertyChanged("WhiteBackground");
            NotifyPropertyChanged("BlackBackground");
            NotifyPropertyChanged("DefaultLengthUnit");
            NotifyPropertyChanged("DefaultVelocityUnit");
            NotifyPropertyChanged("DefaultGeometryColor");
        }

        /// <inheritdoc/>
        public override string ToString() => "Project";

        #endregion // Internal Methods

        #region Internal Methods

        /// <summary>
        /// For every geometry using the ProjectDefault color method, each layer takes the RGB of
        /// DefaultGeometryColor. Faded geometry keeps its layer view model's alpha; for example, a
        /// faded layer at alpha 80 stays at 80 with the new RGB.
        /// </summary>
        internal void RecolorProjectDefault()
        {
            // Check for an active project
            if (Project.Current != null)
            {
                foreach (var g in Project.Current.Geometry.Where(g => g.ColorMethod == GeometryColorMethod.ProjectDefault))
                {
                    g.LayerViewModels.ToList().ForEach(lvm => lvm.Layer.Color = Color.FromArgb(g.Faded ? lvm.Color.A : DefaultGeometryColor.A, DefaultGeometryColor));
                }
            }
            // The viewport is invalidated even when there is no current project.
            AppViewModel.InvalidateViewport(false);
        }

        #endregion // Internal Methods

        #region Abstract Methods

        /// <summary>
        /// Each subclass decides how change notifications are delivered, and every setter above
        /// depends on it.
        /// </summary>
        internal abstract void NotifyPropertyChanged(string propertyName);

        #endregion // Abstract Methods

        #region Protected Methods

        /// <summary>
        /// Re-running the flag setters pushes the loaded background to the viewport. If both flags
        /// load as true, white wins, because the first call clears the black field before the
        /// second call reads it.
        /// </summary>
        public virtual void OnDeserialization(object sender)
        {
            WhiteBackground = whiteBackground;
            BlackBackground = blackBackground;

            // Convert old projects
            if(LabelTextColor.Name == "0")
            {
                if(LabelFillColor.Name == "0")
                {
                    LabelFillColor = Color.FromArgb(220, Color.White);
                    LabelTextColor = Color.Black;
                    LabelFontSize = 8.25f;
                    LabelBold = true;
                    LabelAutoHide = false;
                }
            }

            // A zero length unit is treated as unset. The field is written directly, so no
            // notification is raised.
            if(defaultLengthUnit == 0)
            {
                defaultLengthUnit = LengthUnit.meters;
            }

            // A fully zero color is treated as unset. Writing the field directly skips the recolor
            // and the notification.
            if(defaultGeometryColor.A == 0 && defaultGeometryColor.R == 0 && defaultGeometryColor.G == 0 && defaultGeometryColor.B == 0)
            {
                defaultGeometryColor = Color.White;
            }
        }

        /// <summary>
        /// Sets all control values to their default and immediately applies them without confirmation.
        /// </summary>
        internal virtual void RevertToDefaults(object param)
        {
            // The flags are cleared through their fields first, so the color setters below are not
            // stopped by their early return and reach the viewport. The two notifications are
            // raised explicitly afterwards.
            blackBackground = false;
            whiteBackground = false;
            BackgroundTop = InsightProductSettings.DefaultTopColor[InsightAppSetup.ThisProduct];
            BackgroundBottom = InsightProductSettings.DefaultBottomColor[InsightAppSetup.ThisProduct];
            DefaultLengthUnit = LengthUnit.meters;
            DefaultVelocityUnit = VelocityUnit.metersPerSecond;
            // Geometry is recolored only if the current color differs from white.
            DefaultGeometryColor = Color.White;
            UpdateSetting = UpdateOptions.Automatic;
            LabelFillColor = Color.FromArgb(220, Color.White);
            LabelTextColor = Color.Black;
            LabelFontSize = 8.25f;
            LabelBold = true;
            LabelAutoHide = false;

            NotifyPropertyChanged("BlackBackground");
            NotifyPropertyChanged("WhiteBackground");

            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Copies values through the setters so each change reaches the viewport. The white and
        /// black flags are not copied, so the copied gradient shows only if this instance has
        /// neither override on.
        /// </summary>
        internal virtual void ApplySettings(ProjectOptions settings)
        {
            BackgroundTop = settings.BackgroundTop;
            BackgroundBottom = settings.BackgroundBottom;
            DefaultLengthUnit = settings.DefaultLengthUnit;
            DefaultVelocityUnit = settings.DefaultVelocityUnit;
            DefaultGeometryColor = settings.DefaultGeometryColor;
            UpdateSetting = settings.UpdateSetting;

            LabelFillColor = settings.LabelFillColor;
            LabelTextColor = settings.LabelTextColor;
            LabelFontSize = settings.LabelFontSize;
            LabelBold = settings.LabelBold;
            LabelAutoHide = settings.LabelAutoHide;

            // One final redraw covers the copied values, including any setter that does not
            // invalidate on its own.
            AppViewModel.InvalidateViewport(false);
        }


        #endregion // Protected Methods
    }
}
