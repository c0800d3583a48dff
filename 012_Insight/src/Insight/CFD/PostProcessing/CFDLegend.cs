/*
 * Draws a colour-scale legend for one linked visual into the OpenGL viewport, and holds the
 * legend's user-editable settings. Each Redraw call recomputes the whole layout into
 * non-serialized scratch fields. It picks the colour map, measures the formatted tick labels
 * through GetTickTextDimensions and GetFormat, sizes and places the strip relative to the
 * viewport, then draws the outline, tick lines, numbers, colour quads and captions. The link to a
 * visual is held in AssociatedVisual; FindNewAssociatedVisual and NotifyOfVisualVisibilityChange
 * re-point it as visuals are shown or hidden, and every assignment notifies all project visuals.
 * Most property setters raise PropertyChanged and invalidate the viewport, so the next Redraw
 * picks up the change, while fonts are cached per text role.
 */
namespace Insight.CFD.PostProcessing
{
    using System.Windows.Forms;
    using OpenGL;
    using System;
    using Insight.ViewModels;
    using Insight.PostProcessing;
    using Insight.Risk;
    using Insight.Risk.PostProcessing;
    using System.Linq;
    using System.Collections.Generic;
    using System.Drawing;
    using System.ComponentModel;
    using Insight.UserInterface;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// A class the defines a graphical representation of a parameter that is visualised in the 3D view.
    /// </summary>
    [Serializable]
    [DisplayName("Legend")]
    public class CFDLegend : INotifyPropertyChanged
    {
        // defaults
        int minFontSize = 6;
        /// <summary>
        /// Redraw resets minFontSize, minMargin, legendStripMargin and tickLength on every call, so
        /// the values written by Redraw are the ones layout uses.
        /// </summary>
        int minMargin = 10;
        int legendStripMargin = 20;
        int tickLength = 10;
        bool visible = true;
        // overall size factors
        double heightFactor = 1.0;
        double widthFactor = 1.0;
        // labels and sub-labels
        bool autoLabel = true;
        string title = "Title text", subtitle = "Sub-Title text", footer = "Footer text";
        bool showTitle = true, showSubtitle = true;
        /// <summary>
        /// The fields marked NonSerialized are per-draw scratch state written by Redraw. They are
        /// not persisted and hold nothing meaningful until the first Redraw has run.
        /// </summary>
        [NonSerialized] int numQuads, numTicks, legendFromBorder, subtitleHeight, titlePlace;
        [NonSerialized] int maxWidth, maxHeight, tickStep;
        [NonSerialized] double targetHeight, levelQuadHeight, legendHeight, legendWidth;
        [NonSerialized] double legendRight, legendLeft, legendBottom, legendTop;
        [NonSerialized] double tickLeft, tickRight;
        [NonSerialized] double[] tickValues;
        [NonSerialized] double tickSpacing;
        [NonSerialized] string footerString, titleString, subtitleString;
        [NonSerialized] PostVariable variable;
        [NonSerialized] ColorMap map;
        [NonSerialized] bool useDefaultMap, isRight, isContour;
        [NonSerialized] Color levelColor;
        [NonSerialized] Color[] colors;
        /// <summary>
        /// Resolves the shared application viewport on each access; its Width and Height in pixels
        /// drive all legend sizing.
        /// </summary>
        internal InsightViewport Viewport { get { return AppViewModel.Viewport; } }

        int numIntervals = 20;
        Color textColor = Color.White;
        Color textBackingColor = Color.Transparent;
        float fontSize = 11;
        /// <summary>
        /// Font family name passed to GetCachedFont; it is also compared against each cached font
        /// so that a change here forces the font to be rebuilt.
        /// </summary>
        [Browsable(false)] public string fontString = "Segoe UI";
        NumberFormat format = NumberFormat.General;
        int precision = 2;
        bool autoformat = true;

        /// <summary>
        /// Used by GetFormat only when Autoformat is off and Format is not Exponential; the value
        /// is a .NET numeric format prefix to which Precision is appended, so General with
        /// precision 2 gives "f2".
        /// </summary>
        static Dictionary<NumberFormat, string> NumberFormatStrings = new Dictionary<NumberFormat, string>(2)
        {
            { NumberFormat.Scientific, "e" },
            { NumberFormat.General, "f" }
        };

        // Methods

        /// <summary> Initializes a new instance of the  <see cref="CFDLegend"/> class.</summary>
        public CFDLegend()
        {

        }

        /// <summary>
        /// Measures every tick label with the same format string Redraw will print, and returns the
        /// largest pixel width and height. Redraw calls it with its own fields as the out targets.
        /// Because GetFormat reads map, the map must be assigned before this call.
        /// </summary>
        void GetTickTextDimensions(double[] tickValues, out int maxWidth, out int maxHeight)
        {
            string[] strings = new string[tickValues.Length];

            maxWidth = 0;
            maxHeight = 0;
            System.Drawing.Font font = Font;
            Size size;

            for (int i = 0; i < tickValues.Length; i++)
            {
                size = TextRenderer.MeasureText(tickValues[i].ToString(GetFormat(tickValues[i])), font);

                if (size.Height > maxHeight)
                    maxHeight = size.Height;

                if (size.Width > maxWidth)
                    maxWidth = size.Width;
            }
        }

        /// <summary>
        /// Draws only when the legend is visible, the project has visuals, and the linked visual
        /// exists, is visible and is not constant-coloured. Otherwise nothing is drawn.
        /// </summary>
        internal void Redraw()
        {
            // Only draw if visible, the project has visuals and visuals have been drawn.
            if (Visible && CFDProject.CurrentCFDProject.HasVisuals && AssociatedVisual != null && AssociatedVisual.Visible && AssociatedVisual.ColorMethod != ColorStyle.Constant)
            {
                //------------------------------------------------------------------------------------
                #region Colormap constants

                isContour = AssociatedVisual is CFDContour;

                minFontSize = 6;
                minMargin = 10;

                legendStripMargin = 10;

                tickLength = 10;

                // Inside this branch AssociatedVisual is already non-null, so useDefaultMap
                // follows ForceDefault. When set, it also makes the captions fall back to the
                // custom Title, Subtitle and Footer texts.
                useDefaultMap = AssociatedVisual == null || ForceDefault;
                map = useDefaultMap ? CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap : AssociatedVisual.Map;

                // A contour gets one colour quad per interval and one more tick than quads. Any
                // other visual gets a 128-quad gradient, with NumIntervals + 1 ticks drawn over
                // it.
                numQuads = isContour ? (AssociatedVisual as CFDContour).NumIntervals : 128;
                numTicks = isContour ? numQuads + 1 : NumIntervals + 1;
                // The tick loops index tickValues from 0 to numTicks - 1, so this call must return
                // at least numTicks values.
                tickValues = map.GetValues(numTicks - 1);

                GetTickTextDimensions(tickValues, out maxWidth, out maxHeight);

                isRight = Placement == LegendPlacement.Right;

                // The height is 40% of the viewport times HeightFactor, clamped to 10–80% of the
                // viewport. Example for an 800 px viewport: factor 1 gives 320, factor 3 gives 960
                // clamped to 640, and factor 0.1 gives 32 raised to 80.
                targetHeight = (int)(0.4 * Viewport.Height * HeightFactor);
                if (targetHeight < 0.1 * Viewport.Height)
                    targetHeight = (int)(0.1 * Viewport.Height);

                if (targetHeight > 0.8 * Viewport.Height)
                    targetHeight = (int)(0.8 * Viewport.Height);

                // Each quad gets an equal share of the height, for example 320 / 128 = 2.5 px.
                // legendHeight is recomputed from the quads so the strip and the tick spacing use
                // the same total.
                levelQuadHeight = targetHeight / numQuads;
                legendHeight = levelQuadHeight * numQuads;

                // The width is 40 px times WidthFactor, kept between 10 px and 10% of the viewport
                // width. On a 1200 px viewport the largest width is 120.
                legendWidth = (int)(40.0 * WidthFactor);
                if (legendWidth < 10.0)
                    legendWidth = 10.0;
                if (legendWidth > 0.1 * Viewport.Width)
                    legendWidth = (int)(0.1 * Viewport.Width);

                legendFromBorder = 75;

                // Reserves enough room between the viewport edge and the strip for the widest tick
                // label plus both margins. With maxWidth 70 this gives 10 + 70 + 10 = 90,
                // replacing the default 75.
                if (legendFromBorder < legendStripMargin + maxWidth + minMargin)
                    legendFromBorder = legendStripMargin + maxWidth + minMargin;

                if (isRight)
                {
                    // For right placement the strip's right edge sits legendFromBorder pixels in
                    // from the viewport's right edge. For left placement its left edge sits that
                    // far in from x = 0.
                    legendRight = Viewport.Width - legendFromBorder;
                    legendLeft = legendRight - legendWidth;
                }
                else
                {
                    legendLeft = legendFromBorder;
                    legendRight = legendLeft + legendWidth;
                }

                // Centres the strip vertically, truncating to whole pixels; y grows upward, so
                // legendTop is the higher edge.
                legendBottom = (int)(0.5 * Viewport.Height - 0.5 * legendHeight);
                legendTop = legendBottom + legendHeight;

                // Draws a closed black frame around the strip; the fifth vertex returns to the
                // start to close the LineStrip.
                gl.Color4d(0, 0, 0, 1.0);
                gl.LineWidth(1);
                gl.Begin(PrimitiveType.LineStrip);
                gl.Vertex2d(legendLeft, legendBottom); gl.Vertex2d(legendRight, legendBottom);
                gl.Vertex2d(legendRight, legendTop); gl.Vertex2d(legendLeft, legendTop);
                gl.Vertex2d(legendLeft, legendBottom);
                gl.End();

                #endregion

                #region Draw ticks and numbers

                // Spaces the ticks evenly over the strip so that the first tick falls on
                // legendBottom and the last on legendTop.
                tickSpacing = legendHeight / (numTicks - 1);

                // Only contours thin their ticks. When labels would overlap, every tickStep-th
                // tick is drawn. Example: 21 ticks over 320 px gives a spacing of 16, and with a
                // label height of 19, ceil(19 / 16) = 2, so every other tick is drawn.
                tickStep = 1;
                if (isContour)
                {
                    if (tickSpacing < maxHeight)
                        tickStep = (int)Math.Ceiling(maxHeight / tickSpacing);
                }

                // The tick lines use the label text colour, converted from 0–255 channels to the
                // 0–1 range that Color4d expects.
                gl.Color4d(TextColor.R / 255.0, TextColor.G / 255.0, TextColor.B / 255.0, TextColor.A / 255.0);
                gl.Begin(PrimitiveType.Lines);

                // Ticks stick out tickLength pixels on the side where the numbers are drawn and
                // span the strip's full width.
                tickLeft = isRight ? legendLeft : (legendLeft - tickLength);
                tickRight = isRight ? (legendRight + tickLength) : legendRight;

                for (int level = 0; level < numTicks; level += tickStep)
                {
                    gl.Vertex2d(tickLeft, legendBottom + level * tickSpacing);
                    gl.Vertex2d(tickRight, legendBottom + level * tickSpacing);
                }

                gl.End();

                for (int level = 0; level < numTicks; level += tickStep)
                {
                    // Labels sit legendStripMargin + maxWidth away from the strip. On the right
                    // they are right-aligned to that x, and on the left they are left-aligned to
                    // it, so the label column stays flush whatever the label widths.
                    if (isRight)
                        Viewport.DrawText((int)(legendRight + legendStripMargin + maxWidth), (int)(legendBottom + level * tickSpacing), tickValues[level].ToString(GetFormat(tickValues[level])),
                            Font, TextColor, TextBackingColor, ContentAlignment.MiddleRight);
                    else
                        Viewport.DrawText((int)(legendLeft - legendStripMargin - maxWidth), (int)(legendBottom + level * tickSpacing), tickValues[level].ToString(GetFormat(tickValues[level])),
                            Font, TextColor, TextBackingColor, ContentAlignment.MiddleLeft);
                }

                #endregion

                #region Draw quadrilaterals

                gl.Begin(PrimitiveType.Quads);

                // Contours ask the map for exactly numQuads colours. Other visuals index
                // map.Colors directly from 0 to 127, which relies on it holding at least 128
                // entries.
                colors = isContour ? map.GetColors(numQuads) : map.Colors;

                // Fills the quads bottom-up, so colour index 0 is at legendBottom, next to the
                // first tick value.
                for (int level = 0; level < numQuads; level++)
                {
                    levelColor = colors[level];
                    gl.Color4d(levelColor.R / 255.0, levelColor.G / 255.0, levelColor.B / 255.0, levelColor.A / 255.0);
                    gl.Vertex2d(legendLeft, legendBottom + level * levelQuadHeight);
                    gl.Vertex2d(legendRight, legendBottom + level * levelQuadHeight);
                    gl.Vertex2d(legendRight, legendBottom + (level + 1) * levelQuadHeight);
                    gl.Vertex2d(legendLeft, legendBottom + (level + 1) * levelQuadHeight);
                }
                gl.End();

                #endregion

                #region Draw title, sub-title and name details

                variable = GetPostVariable();

                #region Change captions based on variable

                // The captions are cleared first, so a visual without a variable, or of any other
                // type, gets empty automatic captions rather than stale ones from the last draw.
                titleString = "";
                subtitleString = "";
                footerString = "";
                if (variable != null)
                {
                    if (AssociatedVisual is CFDVisual)
                    {
                        titleString = variable.Name;
                        subtitleString = variable.UnitString;
                        footerString = AssociatedVisual.Name;
                    }
                    else if (AssociatedVisual is RiskVisual)
                    {
                        var visual = AssociatedVisual as RiskVisual;

                        // Risk titles combine the comparison sign, the exceedance threshold and
                        // the unit of the risk visual's variable. The subtitle names the
                        // aggregated quantity, and any other DataType leaves it empty.
                        titleString = "Exceedance of " + (visual.ExceedanceType == ExceedanceType.GreaterThan ? "> " : "< ") +
                            visual.Exceedance.ToString() + " " + visual.Variable.UnitString;

                        if (visual.DataType == RiskDataType.Scenario)
                            subtitleString = "Scenario Count";
                        else if (visual.DataType == RiskDataType.Frequency)
                            subtitleString = "Frequency, [ 1/yr ]";
                        else if (visual.DataType == RiskDataType.Risk)
                            subtitleString = "Risk, [ 1/yr ]";
                        else if (visual.DataType == RiskDataType.Probability)
                            subtitleString = "Probability, [ % ]";

                        footerString = AssociatedVisual.Name;
                    }
                }

                // The custom texts replace the automatic ones whenever AutoLabel is off or the
                // default map is forced.
                titleString = AutoLabel && !useDefaultMap ? titleString : title;
                subtitleString = AutoLabel && !useDefaultMap ? subtitleString : subtitle;
                footerString = AutoLabel && !useDefaultMap ? footerString : footer;

                #endregion

                // Captions are anchored to the strip's outer edge, on the viewport side it sits
                // nearest. Their alignment grows them inward from that edge: right-aligned for a
                // right legend, left-aligned for a left one.
                titlePlace = (int)(isRight ? legendRight : legendLeft);

                var offset = 5;

                // The footer hangs below the strip, 5 px down, with its top edge at that point.
                if (ShowFooter)
                    Viewport.DrawText(titlePlace, (int)(legendBottom - offset), footerString, FooterFont, TextColor, TextBackingColor, isRight
                        ? ContentAlignment.TopRight : ContentAlignment.TopLeft);

                if (ShowSubtitle)
                    Viewport.DrawText(titlePlace, (int)(legendTop + offset), subtitleString, SubTitleFont, TextColor, TextBackingColor, isRight
                        ? ContentAlignment.BottomRight : ContentAlignment.BottomLeft);

                // The title is stacked above the subtitle using the subtitle's measured height.
                // When the subtitle is hidden or blank the height is 0, so the title sits at
                // legendTop + 10.
                subtitleHeight = ShowSubtitle && !string.IsNullOrWhiteSpace(subtitleString)
                    ? TextRenderer.MeasureText(subtitleString, SubTitleFont).Height : 0;

                if (ShowTitle)
                    Viewport.DrawText(titlePlace, (int)(legendTop + offset + subtitleHeight + offset), titleString, TitleFont, TextColor, TextBackingColor, isRight
                        ? ContentAlignment.BottomRight : ContentAlignment.BottomLeft);

                #endregion
            }
        }

        /// <summary>
        /// Returns null when no visual is linked, which Redraw treats as having no automatic
        /// captions.
        /// </summary>
        PostVariable GetPostVariable()
        {
            if (AssociatedVisual == null)
                return null;

            return AssociatedVisual.Variable;
        }

        /// <summary>
        /// Links the first visible CFD visual. Failing that it links the first CFD visual even if
        /// hidden, and it leaves the link null when the project has none.
        /// </summary>
        internal void FindNewAssociatedVisual()
        {
            AssociatedVisual = CFDProject.CurrentCFDProject.AllCFDVisuals.FirstOrDefault(v => v.Visible);

            if (AssociatedVisual == null && CFDProject.CurrentCFDProject.AllCFDVisuals.Count > 0)
                AssociatedVisual = CFDProject.CurrentCFDProject.AllCFDVisuals[0];
        }

        /// <summary>
        /// With Autoformat on, a map whose largest absolute bound is below 0.1 switches to exponent
        /// notation with Precision decimals, for example "0.00e+00". Otherwise the significant
        /// digits grow with magnitude: at Precision 2, 1234 gives "g4", 150 gives "g3" and 7 gives
        /// "g2". Negative values always take the last branch because the comparison is signed.
        /// </summary>
        string GetFormat(double value)
        {
            if (Autoformat)
            {
                if (map != null && Math.Max(Math.Abs(map.MaxValue), Math.Abs(map.MinValue)) < 0.1)
                    return "0." + new string('0', Precision) + "e+00";
                if (value >= Math.Pow(10, Precision + 1))
                    return "g" + (Precision + 2).ToString();
                else if (value >= Math.Pow(10, Precision))
                    return "g" + (Precision + 1).ToString();
                else
                    return "g" + Precision.ToString();
            }
            else if (Format == NumberFormat.Exponential)
            {
                // Exponential uses a custom pattern rather than the dictionary, which holds only
                // Scientific and General.
                return "0." + new string('0', Precision) + "e+00";
            }
            else
                return NumberFormatStrings[Format] + Precision.ToString();
        }

        /// <summary>
        /// Acts only when auto-update is on and the visual belongs to the project. If the linked
        /// visual was hidden, the link moves to the first visible visual of the same family, CFD
        /// visuals or risk contours, and stays put when none is visible. If another visual was
        /// shown while the link is empty or hidden, that visual becomes the link.
        /// </summary>
        internal void NotifyOfVisualVisibilityChange(InsightVisual visual)
        {
            if (AutoUpdateLinkedVisual && visual.InProject)
            {
                if (visual == AssociatedVisual)
                {
                    if (!visual.Visible)
                    {
                        if (visual is CFDVisual)
                        {
                            if (CFDProject.CurrentCFDProject.AllCFDVisuals.Any(v => v.Visible))
                                AssociatedVisual = CFDProject.CurrentCFDProject.AllCFDVisuals.FirstOrDefault(v => v.Visible);
                        }
                        else if (visual is RiskVisual)
                        {
                            if (CFDProject.CurrentCFDProject.RiskContours.Any(v => v.Visible))
                                AssociatedVisual = CFDProject.CurrentCFDProject.RiskContours.FirstOrDefault(v => v.Visible);
                        }
                    }
                }
                else
                {
                    if (AssociatedVisual == null || !AssociatedVisual.Visible)
                    {
                        if (visual.Visible)
                            AssociatedVisual = visual;
                    }
                }
            }
        }

        /// <summary>
        /// Raises IsLinkedToLegend on every project visual, not only CFD ones. This lets both the
        /// previously linked visual and the newly linked one refresh their state.
        /// </summary>
        internal void NotifyOfAssociatedVisualChange()
        {
            foreach (var v in CFDProject.CurrentCFDProject.AllVisuals)
                v.NotifyChanged("IsLinkedToLegend");
        }

        #region Legend Properties

        /// <summary>The visual entity (contour, vectors etc.) currently linked to the legend.</summary>
        [Category("Linked Visual"), DisplayName("Visual"), Description("The visual entity (contour, vectors etc.) currently linked to the legend."),
            Editor(typeof(CFDVisualSelector), typeof(CFDVisualSelector))]
        public InsightVisual AssociatedVisual
        {
            get { return associatedVisual; }
            // Each assignment, even of the same visual, raises the change, schedules a viewport
            // redraw and notifies all visuals. Callers such as NotifyOfVisualVisibilityChange
            // therefore trigger all three.
            set
            {
                associatedVisual = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AssociatedVisual");
                AppViewModel.InvalidateViewport(false);
                NotifyOfAssociatedVisualChange();
            }
        }
        InsightVisual associatedVisual = null;

        /// <summary>Updates the legend when visuals are switched on and off.</summary>
        [Category("Linked Visual"), DisplayName("Auto-Update"), Description("Updates the legend when visuals are switched on and off.")]
        public bool AutoUpdateLinkedVisual
        {
            get { return autoUpdateLinkedVisual; }
            // Turning auto-update on while no visual is linked tries to link the first visible CFD
            // visual. The link stays null if none is visible.
            set
            {
                autoUpdateLinkedVisual = value;
                if (autoUpdateLinkedVisual && AssociatedVisual == null)
                    AssociatedVisual = CFDProject.CurrentCFDProject.AllCFDVisuals.FirstOrDefault(v => v.Visible);

                // Raise the property change event
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoUpdateLinkedVisual");
            }
        }
        /// <summary>Forces the legend to use the default color map, regardless of the linked visual.</summary>
        [Category("Linked Visual"), DisplayName("Force Default"), Description("Forces the legend to use the default color map, regardless of the linked visual."), Browsable(false)]
        public bool ForceDefault
        {
            get { return false; }
            set { forceDefault = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ForceDefault"); }
        }

        /// <summary>
        /// These fields are serialized with the legend, unlike the NonSerialized scratch fields
        /// above.
        /// </summary>
        bool autoUpdateLinkedVisual;
        bool forceDefault;
        LegendPlacement placement;
        bool showFooter;

        /// <summary>
        /// The placement of the legend in the main window.
        /// </summary>
        [Category("Appearance"), Description("The placement of the legend in the main window.")]
        [PropertyOrder(2)]
        public LegendPlacement Placement { get { return placement; } set { placement = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Placement"); AppViewModel.InvalidateViewport(false); } }

        /// <summary>
        /// Checked first in Redraw; when false, nothing of the legend is drawn.
        /// </summary>
        [PropertyOrder(1)]
        [Category("Appearance")]
        public bool Visible { get { return visible; } set { visible = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> A multiplier to the default height of the legend. A value of 1 returns to the default setting. </summary>
        [PropertyOrder(3)]
        [Category("Appearance"), DisplayName("Height Factor"), Description("A multiplier to the default height of the legend. A value of 1 returns to the default setting.")]
        public double HeightFactor
        {
            get { return heightFactor; }
            set
            {
                heightFactor = value;
                // Values below 0.1 are raised to 0.1. Redraw still clamps the resulting height to
                // 10–80% of the viewport.
                if (heightFactor < 0.1) heightFactor = 0.1;

                NotifyPropertyChanged.Raise(PropertyChanged, this, "HeightFactor");
                AppViewModel.InvalidateViewport(false);
            }
        }

        /// <summary> A multiplier to the default height of the legend. A value of 1 returns to the default setting. </summary>
        [PropertyOrder(4)]
        [Category("Appearance"), DisplayName("Width Factor"), Description("A multiplier to the default height of the legend. A value of 1 returns to the default setting.")]
        public double WidthFactor
        {
            get { return widthFactor; }
            set
            {
                widthFactor = value;
                // Values below 0.1 are raised to 0.1. Redraw additionally keeps the width between
                // 10 px and 10% of the viewport width.
                if (widthFactor < 0.1) widthFactor = 0.1;

                NotifyPropertyChanged.Raise(PropertyChanged, this, "WidthFactor");
                AppViewModel.InvalidateViewport(false);
            }
        }

        /// <summary> Sets whether the labels are automatically generated from the associated visual. </summary>
        [PropertyOrder(1)]
        [Category("Labels"), DisplayName("Auto-Label"), Description("Sets whether the labels are automatically generated from the associated visual.")]
        public bool AutoLabel { get { return autoLabel; } set { autoLabel = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoLabel"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets the title of the legend. </summary>
        [PropertyOrder(2)]
        [Category("Labels"), DisplayName("Custom Title"), Description("Sets the title of the legend.")]
        public string Title { get { return title; } set { title = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Title"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets the sub-title of the legend. </summary>
        [PropertyOrder(3)]
        [Category("Labels"), DisplayName("Custom Sub-Title"), Description("Sets the sub-title of the legend.")]
        public string Subtitle { get { return subtitle; } set { subtitle = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Subtitle"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets the footer of the legend. </summary>
        [PropertyOrder(4)]
        [Category("Labels"), DisplayName("Custom Footer"), Description("Sets the footer of the legend.")]
        public string Footer { get { return footer; } set { footer = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Footer"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets whether the title of the legend is visible. </summary>
        [PropertyOrder(5)]
        [Category("Labels"), DisplayName("Show Title"), Description("Sets whether the title of the legend is visible.")]
        public bool ShowTitle { get { return showTitle; } set { showTitle = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ShowTitle"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets whether the sub-title of the legend is visible. </summary>
        [PropertyOrder(6)]
        [Category("Labels"), DisplayName("Show Sub-Title"), Description("Sets whether the sub-title of the legend is visible.")]
        public bool ShowSubtitle { get { return showSubtitle; } set { showSubtitle = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ShowSubtitle"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets whether the footer of the legend is visible. </summary>
        [PropertyOrder(7)]
        [Category("Labels"), DisplayName("Show Footer"), Description("Sets whether the footer of the legend is visible.")]
        public bool ShowFooter { get { return showFooter; } set { showFooter = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ShowFooter"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets the number of intervals used for continuous color maps. </summary>
        [Category("Ticks"), DisplayName("Number of Intervals"), Description("Sets the number of intervals used for continuous color maps.")]
        public int NumIntervals { get { return numIntervals; } set { numIntervals = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "NumIntervals"); } }

        /// <summary> Sets the color of the text label. </summary>
        [Category("Text")]
        [DisplayName("Color")]
        public System.Drawing.Color TextColor { get { return textColor; } set { textColor = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "TextColor"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets the background color of the text label. </summary>
        [Category("Text")]
        [DisplayName("Backing Color")]
        public System.Drawing.Color TextBackingColor { get { return textBackingColor; } set { textBackingColor = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "TextBackingColor"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets the font size of the text label. </summary>
        [Category("Text")]
        [DisplayName("Font Size")]
        public float FontSize { get { return fontSize; } set { fontSize = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "FontSize"); NotifyPropertyChanged.Raise(PropertyChanged, this, "Font"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> The font used by the text label. </summary>
        [Browsable(false)]
        public System.Drawing.Font Font { get { return GetCachedFont(ref fontCache, Math.Max(FontSize, minFontSize)); } }
        /// <summary>
        /// Separate caches keep one Font object per text role. Being NonSerialized, they start null
        /// after deserialization and are rebuilt on first use.
        /// </summary>
        [NonSerialized] System.Drawing.Font fontCache, footerFontCache, titleFontCache, subTitleFontCache;

        /// <summary>
        /// Returns the cached font, replacing and disposing it when the requested size or the
        /// family in fontString differs. A caller holding an earlier Font from this method may find
        /// it disposed after a font setting changes.
        /// </summary>
        System.Drawing.Font GetCachedFont(ref System.Drawing.Font cache, float size)
        {
            // Example with FontSize 11: the title and tick labels use 11, the subtitle 10 and the
            // footer 9. With FontSize 7 the footer becomes max(5, 6) = 6.
            if (cache == null || cache.Size != size || cache.OriginalFontName != fontString)
            {
                if (cache != null) cache.Dispose();
                cache = new System.Drawing.Font(fontString, size);
            }
            return cache;
        }

        /// <summary> The font used by the footer label. </summary>
        [Browsable(false)]
        public System.Drawing.Font FooterFont { get { return GetCachedFont(ref footerFontCache, Math.Max(FontSize - 2, minFontSize)); } }

        /// <summary> The font used by the title label. </summary>
        [Browsable(false)]
        public System.Drawing.Font TitleFont { get { return GetCachedFont(ref titleFontCache, Math.Max(FontSize, minFontSize)); } }

        /// <summary> The font used by the sub-title label. </summary>
        [Browsable(false)]
        public System.Drawing.Font SubTitleFont { get { return GetCachedFont(ref subTitleFontCache, Math.Max(FontSize - 2 + 1, minFontSize)); } }

        /// <summary> Sets the number format style. </summary>
        [Category("Number")]
        [DisplayName("Format")]
        public NumberFormat Format { get { return format; } set { format = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Format"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Sets the number of decimal places in the number format. </summary>
        [Category("Number")]
        public int Precision { get { return precision; } set { precision = value; if (precision < 0) precision = 0; if (precision > 10) precision = 10; NotifyPropertyChanged.Raise(PropertyChanged, this, "Precision"); AppViewModel.InvalidateViewport(false); } }

        /// <summary> Automatically format the numbers based on the value. </summary>
        [Category("Number")]
        [DisplayName("Auto-format")]
        public bool Autoformat { get { return autoformat; } set { autoformat = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Autoformat"); AppViewModel.InvalidateViewport(false); } }

        #region property change events

        // Property change events

        /// <summary>
        /// Occurs when the value of a property changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #endregion
    }
}
