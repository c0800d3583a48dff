/*
 * Lets the user edit a project's wind rose and draws it on a canvas. The rose has a probability
 * for each wind direction, a distribution of wind speed bins for each direction, a calm
 * probability and a surface roughness. Every edit goes through the current project's WindRose and
 * then through Refresh or Draw, which rebuild all canvas shapes from scratch. Draw has to run its
 * steps in order: GetDims fills the canvas sizes, and DrawAxes computes the ring scale that
 * DrawQuads and DrawText then read. The control listens to the rose's ValuesChanged event and
 * moves that handler whenever the rose object is replaced, so it always tracks the rose in use.
 */
using Insight.CFD;
using Insight.Common;
using Insight.Maths;
using Insight.Risk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Insight.UserInterface.RiskAnalysis
{
    public partial class WindFrequencyManager : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Roses kept by direction count, so switching between 4, 8 and 12 directions brings back
        /// the earlier edits instead of a new rose.
        /// </summary>
        WindRose rose4, rose8, rose12;
        WindProbability selectedWindSpeedProbability;

        public WindProbability SelectedWindProbability
        {
            get
            {
                // Falls back to the first direction of the rose, but only when a project exists;
                // without a project this stays null.
                if (selectedWindSpeedProbability == null && CFDProject.CurrentCFDProject != null)
                { selectedWindSpeedProbability = CurrentWindRose[0]; }
                return selectedWindSpeedProbability;
            }
            set { selectedWindSpeedProbability = value; PropertyChanged.Raise(this, "SelectedWindProbability"); }
        }

        public WindRose CurrentWindRose
        {
            get { return CFDProject.CurrentCFDProject?.WindRose; }
        }

        bool windSpeedsLinked = true;

        public bool WindSpeedsLinked
        {
            get { return windSpeedsLinked; }
            set
            {
                windSpeedsLinked = value;
                PropertyChanged.Raise(this, "WindSpeedsLinked");
                // The rose re-links or unlinks the speed distributions, using the selected
                // direction as the source, and the canvas is redrawn to match.
                CurrentWindRose.LinkWindSpeedProbabilities(windSpeedsLinked, SelectedWindProbability);
                Draw();
            }
        }

        public WindFrequencyManager()
        {
            // Runs before InitializeComponent so that the backing field holds the rose's own
            // linked state rather than the default of true when the XAML is built.
            if (CurrentWindRose != null) { windSpeedsLinked = CurrentWindRose.AreWindSpeedsLinked(); }
            InitializeComponent();

            windRoseCanvas.SizeChanged += WindRoseCanvas_SizeChanged;

            // Surface Roughness
            if (CurrentWindRose != null && CurrentWindRose.SurfaceRoughness.Value != 0.01)
                foreach (object item in roughnessCombobox.Items)
                    if (double.Parse((item as ComboBoxItem).Tag.ToString(), CultureInfo.CreateSpecificCulture("en-US")) == CurrentWindRose.SurfaceRoughness.Value)
                    {
                        (item as ComboBoxItem).IsSelected = true;
                        break;
                    }

            if (CurrentWindRose != null) CurrentWindRose.ValuesChanged += WindRose_ValuesChanged;
        }

        void WindRose_ValuesChanged(object sender, EventArgs e)
        {
            // Detached while handling, so that notifications raised by NotifyChanged or Draw do
            // not re-enter this handler, and attached again at the end.
            CurrentWindRose.ValuesChanged -= WindRose_ValuesChanged;
            if (CurrentWindRose != null) CurrentWindRose.NotifyChanged("IsValid");
            if (SelectedWindProbability != null) SelectedWindProbability.NotifyChanged("WindSpeedProbabilityDistributionIsValid");
            Draw();
            CurrentWindRose.ValuesChanged += WindRose_ValuesChanged;
        }

        private void normalizeWindProbabilities_Click(object sender, RoutedEventArgs e)
        {
            CFDProject.CurrentCFDProject.NormalizeWindDirectionProbabilities();
            // Normalizing changes the probabilities, so project risk is recomputed before the
            // grids and the canvas are refreshed.
            CFDProject.CurrentCFDProject.HandleRiskChanged();
            Refresh();
        }

        private void normalizeWindSpeedProbabilities_Click(object sender, RoutedEventArgs e)
        {
            SelectedWindProbability.NormalizeWindSpeedProbabilities();
            CFDProject.CurrentCFDProject.HandleRiskChanged();
            Refresh();
        }

        private void NormalizeAll()
        {
            CFDProject.CurrentCFDProject.NormalizeWindDirectionProbabilities();
            // Normalizes direction probabilities first and then the speed bins of every direction,
            // the same steps the two buttons take one at a time.
            CurrentWindRose.ForEach(wp => wp.NormalizeWindSpeedProbabilities());
            CFDProject.CurrentCFDProject.HandleRiskChanged();
            Refresh();
        }

        private void addWindSpeedRange_Click(object sender, RoutedEventArgs e)
        {
            var newWSProb = new WindSpeedProbability();
            SelectedWindProbability.WindSpeedProbability.Add(newWSProb);
            // The new empty bin is spread from the selected direction to the others, following the
            // rose's linking rules.
            CurrentWindRose.LinkWindSpeeds(SelectedWindProbability);
            Refresh();
        }

        private void removeWindSpeedRange_Click(object sender, RoutedEventArgs e)
        {
            var selectedWSProb = dataGrid_Speed.SelectedItem as WindSpeedProbability;
            if (selectedWSProb != null)
            {
                // Refuses to remove the last bin, so each direction keeps at least one speed
                // range.
                if (SelectedWindProbability.WindSpeedProbability.Count == 1)
                {
                    InsightApp.IssueInfo("At least one wind speed range must be defined in the project.", "Invalid Remove Request");
                    return;
                }
                SelectedWindProbability.WindSpeedProbability.Remove(selectedWSProb);
                CurrentWindRose.LinkWindSpeeds(SelectedWindProbability);
                // Both notifications are raised by hand so that the bound list and its validity
                // indicator update after the removal.
                SelectedWindProbability.NotifyChanged("WindSpeedProbability");
                SelectedWindProbability.NotifyChanged("WindSpeedProbabilityDistributionIsValid");
                Refresh();
            }
        }

        private void sortWindSpeedRange_Click(object sender, RoutedEventArgs e)
        {
            SelectedWindProbability.SortWindSpeeds();
            CurrentWindRose.LinkWindSpeeds(SelectedWindProbability);
            Refresh();
        }

        /// <summary>
        /// Items.Refresh re-reads the bound collections, which picks up in-place changes such as
        /// normalizing or sorting.
        /// </summary>
        void Refresh()
        {
            dataGrid_Direction.Items.Refresh();
            dataGrid_Speed.Items.Refresh();
            Draw();
        }

        private void validateButton_Click(object sender, RoutedEventArgs e) => ValidateDistributions();

        /// <summary>
        /// Collects every problem it finds instead of stopping at the first one. When silent is
        /// true no dialog appears and only the result is returned. Returns true when no check
        /// fails. When problems are found and not silent, a Yes answer normalizes everything
        /// through NormalizeAll.
        /// </summary>
        private bool ValidateDistributions(bool silent = false)
        {
            var sb = new StringBuilder();
            sb.AppendLine("The following issues were found:");
            sb.AppendLine();

            bool somethingWrong = false;

            if (CurrentWindRose.Any(wp => wp == 0))
            {
                sb.AppendLine("Some wind directions have zero probability.");
                somethingWrong = true;
            }

            if (CurrentWindRose.Any(wp => wp.WindSpeedProbability.Any(ws => ws == 0)))
            {
                sb.AppendLine("Some wind speeds have zero probability.");
                somethingWrong = true;
            }

            if (CurrentWindRose.Any(wp => wp > 1))
            {
                sb.AppendLine("Some wind directions have probabilities greater than one.");
                somethingWrong = true;
            }

            if (CurrentWindRose.Any(wp => wp.WindSpeedProbability.Any(ws => ws > 1)))
            {
                sb.AppendLine("Some wind speeds have probabilities greater than one.");
                somethingWrong = true;
            }

            // The sum check reads the project's rose directly. It is the same object that
            // CurrentWindRose returns.
            if (!CFDProject.CurrentCFDProject.WindRose.IsValid)
            {
                sb.AppendLine("Wind direction probabilities do not add to 100%.");
                somethingWrong = true;
            }

            if (CurrentWindRose.Any(wr => !wr.WindSpeedProbabilityDistributionIsValid))
            {
                sb.AppendLine("Some wind speed probabilities do not add to 100%, or the reference wind speed is out of range.");
                somethingWrong = true;
            }

            if (!silent)
            {
                if (somethingWrong)
                {
                    sb.AppendLine();
                    sb.AppendLine("Normalize probability disributions now?");
                    if (InsightApp.IssueYesNoQuestion(sb.ToString(), "Probability Validation") == MessageBoxResult.Yes)
                    { NormalizeAll(); }
                }
                else
                { InsightApp.IssueInfo("No issues were found with the probability distributions.", "Probability Validation"); }
            }

            return !somethingWrong;
        }

        void LinkWindSpeedProbabilities()
        {
            // When linked, every other direction is given the selected direction's list itself, so
            // a change to one bin shows in every direction. When unlinked, each direction gets its
            // own DeepClone of the list so it can be edited separately.
            if (WindSpeedsLinked)
                CurrentWindRose.Where(wp => wp != SelectedWindProbability).ToList().ForEach(wp => wp.WindSpeedProbability = SelectedWindProbability.WindSpeedProbability);
            else
                CurrentWindRose.Where(wp => wp != SelectedWindProbability).ToList().ForEach(wp => wp.WindSpeedProbability = SelectedWindProbability.WindSpeedProbability.DeepClone());
        }

        private void WindRoseCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        { if (Visibility == Visibility.Visible) Draw(); }

        private void buttonFourDirections_Click(object sender, RoutedEventArgs e)
        { NewWindRose(4); }

        private void buttonEightDirections_Click(object sender, RoutedEventArgs e)
        { NewWindRose(8); }

        private void buttonTwelveDirections_Click(object sender, RoutedEventArgs e)
        { NewWindRose(12); }

        private void NewWindRose(int size)
        {
            // Asking for the current direction count does nothing, so the rose in use and its
            // edits stay as they are.
            if (CurrentWindRose.Count != size)
            {
                WindRose newRose;
                if (size == 4 && rose4 != null) newRose = rose4;
                else if (size == 8 && rose8 != null) newRose = rose8;
                else if (size == 12 && rose12 != null) newRose = rose12;
                else
                {
                    newRose = new WindRose(size, false);
                    // Populate wind speed distribution for new rose 
                    foreach (var wp in newRose)
                    {
                        // Directions are matched by compass angle. For example, going from 4 to 8
                        // directions gives the N, E, S and W directions of the new rose the old
                        // speed lists, and leaves the diagonal directions with their defaults.
                        var matchingWp = CurrentWindRose.FirstOrDefault(w => w.CompassAngle == wp.CompassAngle);
                        if (matchingWp != null) wp.WindSpeedProbability = matchingWp.WindSpeedProbability;
                    }
                    // With a null source, the new rose applies the current linked setting by its
                    // own rules.
                    newRose.LinkWindSpeedProbabilities(WindSpeedsLinked, null);
                }

                // Save these in case user toggles between 12, 8, and 4
                if (CurrentWindRose.Count == 4) { rose4 = CurrentWindRose; }
                else if (CurrentWindRose.Count == 8) { rose8 = CurrentWindRose; }
                else if (CurrentWindRose.Count == 12) { rose12 = CurrentWindRose; }

                // The handler is moved from the old rose to the new one: detached before the swap,
                // and attached after it because CurrentWindRose then returns the new rose.
                CurrentWindRose.ValuesChanged -= WindRose_ValuesChanged;
                CFDProject.CurrentCFDProject.WindRose = newRose;
                Draw();
                // Risk results depend on the wind rose, so all of them are recomputed after the
                // swap.
                CFDProject.CurrentCFDProject.UpdateAllRisk(true);
                CurrentWindRose.ValuesChanged += WindRose_ValuesChanged;
            }
        }

        private void Draw()
        {
            // Refreshes the validity indicator of the selected direction on every redraw, even
            // when the canvas is not there yet.
            SelectedWindProbability.NotifyChanged("WindSpeedProbabilityDistributionIsValid");

            // The canvas may not exist yet while the XAML is still loading, so drawing is skipped
            // then.
            if (windRoseCanvas != null && windRoseCanvas.Children != null)
            {
                Clear();
                GetDims();
                DrawAxes();
                DrawQuads();
                DrawText();
            }
        }

        void GetDims()
        {
            canvasWidth = windRoseCanvas.ActualWidth;
            canvasHeight = windRoseCanvas.ActualHeight;
            // The centre sits one margin below the middle of the canvas, which leaves room above
            // the top ring for the SITE NORTH label. For example, a 400×300 canvas with margin 10
            // gives a centre of (200, 160) and a maxRadius of 150 − 15 = 135.
            center = new Point(0.5 * canvasWidth, 0.5 * canvasHeight + margin);
            maxRadius = 0.5 * Math.Min(canvasWidth, canvasHeight) - 1.5 * margin;
        }

        void Clear() { windRoseCanvas.Children.Clear(); }

        void AddShapes(List<Shape> shapes)
        {
            if (shapes != null)
                foreach (var shape in shapes)
                    windRoseCanvas.Children.Add(shape);
        }

        double canvasWidth, canvasHeight, maxRadius, margin = 10;
        Point center;

        #region Axes
        List<Shape> axes;
        List<Shape> quads;

        /// <summary>
        /// Set by DrawAxes and read by DrawQuads and DrawText to turn percentages into pixels and
        /// to place the ring labels.
        /// </summary>
        double maxRadialValue;
        int numRadials;
        double increment;

        void DrawAxes()
        {
            double lineThickness = 1;
            Color lineColor = Colors.LightGray;

            increment = 0;
            numRadials = int.MaxValue;
            // The outer ring must hold the longest petal. A petal's length is its direction
            // percentage plus the calm disc it starts from.
            var maxVal = CurrentWindRose.Max(wd => wd.PercentValue) + CurrentWindRose.CalmProbability.PercentValue;
            // Steps the ring spacing up by 5 until no more than five rings are needed. For
            // example, with maxVal = 37, a spacing of 5 needs 8 rings and a spacing of 10 needs 4,
            // so the outer ring is at 40.
            while (numRadials > 5)
            {
                increment += 5;
                numRadials = (int)Math.Ceiling(maxVal / increment);
            }
            maxRadialValue = Math.Round(numRadials * increment);
            // If the longest petal would nearly touch the outer ring, the spacing grows by 1. For
            // example, maxVal = 39.5 is within 1 of 40, so the spacing becomes 11 and the outer
            // ring moves to 44.
            if (Math.Abs(maxRadialValue - maxVal) < .1 * increment)
            {
                increment += 1;
                maxRadialValue = Math.Round(numRadials * increment);
            }

            //                                           
            //              Global North                    
            //                  ^
            //                  |
            //                  |
            //      |           *           /               
            //        \         |         /                  
            //          \   O   |   O   /                    
            //            `.    |    .'                       
            //              \   |   /                         
            //                `\|/'                           
            //         --------------------> Inclined North
            //                 /|\
            //                / | \
            //              .'  |  `.
            //            /  O  |  O  \
            //          /       |       \
            //        /         |         \

            axes = new List<Shape>();
            double r1;
            for (int i = 1; i <= numRadials; i++)
            {
                // The rings are evenly spaced in pixels, and ring i stands for i × increment
                // percent.
                r1 = (double)i / numRadials * maxRadius;
                if (r1 > 0) { var p1 = new Path { Data = new EllipseGeometry(center, r1, r1) }; axes.Add(p1); }
            }

            // Global north cross
            double rotation = double.IsNaN(CurrentWindRose.GlobalOffset) ? 0 : Utilities.deg2rad(-CurrentWindRose.GlobalOffset);
            var offset = 0.25 * margin;
            var r = maxRadius + offset;
            var a = Math.Cos(rotation) * r; 
            var b = Math.Sin(rotation) * r;
            var p2 = new Path { Data = new LineGeometry(new Point(center.X - a, center.Y + b), new Point(center.X + a, center.Y - b)) };
            var p3 = new Path { Data = new LineGeometry(new Point(center.X - b, center.Y - a), new Point(center.X + b, center.Y + a)) };
            axes.Add(p2); axes.Add(p3);

            // Inclined north cross
            var p4 = new Path { Data = new LineGeometry(new Point(center.X - r, center.Y), new Point(center.X + r, center.Y)) };
            var p5 = new Path { Data = new LineGeometry(new Point(center.X, center.Y - r), new Point(center.X, center.Y + r)) };
            axes.Add(p4); axes.Add(p5);

            // On all these axes lines
            axes.ForEach(p =>
            {
                p.StrokeThickness = lineThickness;
                p.Stroke = new SolidColorBrush(lineColor);
                p.StrokeDashArray = new DoubleCollection(new double[2] { 2, 2 });
            });

            AddShapes(axes);
        }

        #endregion
        #region Text

        void DrawText()
        {
            double textSize = 11;

            // Inclined north adjustment
            double northAngle = double.IsNaN(CurrentWindRose.GlobalOffset) ? 0 : Utilities.deg2rad(CurrentWindRose.GlobalOffset);
            double inclinedNorth = Math.Cos(northAngle) * maxRadius;
            double inclinedEast = Math.Sin(northAngle) * maxRadius;

            // Global north
            windRoseCanvas.Children.Add(GetTextBlock("SITE NORTH", new Point(center.X, center.Y - maxRadius - 15), textSize,
                (HorizontalAlignment)System.Enum.Parse(typeof(HorizontalAlignment), "Center"), (VerticalAlignment)System.Enum.Parse(typeof(VerticalAlignment), "Top")));

            // Compass
            windRoseCanvas.Children.Add(GetTextBlock("NORTH", new Point(center.X + inclinedEast, center.Y - inclinedNorth), textSize,
                (HorizontalAlignment)System.Enum.Parse(typeof(HorizontalAlignment), "Center"), (VerticalAlignment)System.Enum.Parse(typeof(VerticalAlignment), "Top")));
            windRoseCanvas.Children.Add(GetTextBlock("SOUTH", new Point(center.X - inclinedEast, center.Y + inclinedNorth), textSize,
                (HorizontalAlignment)System.Enum.Parse(typeof(HorizontalAlignment), "Center"), (VerticalAlignment)System.Enum.Parse(typeof(VerticalAlignment), "Top")));
            windRoseCanvas.Children.Add(GetTextBlock("EAST", new Point(center.X + inclinedNorth, center.Y + inclinedEast), textSize,
                (HorizontalAlignment)System.Enum.Parse(typeof(HorizontalAlignment), "Left"), (VerticalAlignment)System.Enum.Parse(typeof(VerticalAlignment), "Top")));
            windRoseCanvas.Children.Add(GetTextBlock("WEST", new Point(center.X - inclinedNorth, center.Y - inclinedEast), textSize,
                (HorizontalAlignment)System.Enum.Parse(typeof(HorizontalAlignment), "Right"), (VerticalAlignment)System.Enum.Parse(typeof(VerticalAlignment), "Top")));

            // Radial distances and labels 
            for (int i = 1; i <= numRadials; i++)
            {
                double r = (double)i / numRadials * maxRadius;
                // The "%" format multiplies by 100, so i × increment is scaled down by 0.01 first.
                // For example, ring 1 with a spacing of 10 gives 0.1 and shows as "10.0 %".
                windRoseCanvas.Children.Add(GetTextBlock((i * increment * 0.01).ToString("0.0# %"),
                    new Point(center.X + r * Math.Cos(Math.PI / 4), center.Y - r * Math.Cos(Math.PI / 4)), textSize - 1,
                    (HorizontalAlignment)System.Enum.Parse(typeof(HorizontalAlignment), "Center"), (VerticalAlignment)System.Enum.Parse(typeof(VerticalAlignment), "Center")));
            }

        }

        TextBlock GetTextBlock(string text, Point p1, double fontsize, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            var textBlock = new TextBlock { Text = text, FontSize = fontsize, Foreground = new SolidColorBrush(Colors.Black), Background = new SolidColorBrush(Colors.Transparent) };
            Size measuredText = MeasureString(textBlock, text);
            // Moves the block back by half its measured size, so the text is centred on p1 instead
            // of starting there.
            textBlock.Margin = new Thickness(p1.X - 0.5 * measuredText.Width, p1.Y - 0.5 * measuredText.Height, 0, 0);
            textBlock.HorizontalAlignment = horizontalAlignment;
            textBlock.VerticalAlignment = verticalAlignment;
            return textBlock;
        }

        #endregion

        private void exportButton_Click(object sender, RoutedEventArgs e) => CurrentWindRose.Export();

        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            WindRose newRose = WindRose.Import();
            // Only a rose that is not null and not empty replaces the current one. An import with
            // 4, 8 or 12 directions also takes that size's cache slot.
            if (newRose != null && newRose.Count > 0)
            {
                if (newRose.Count == 4)
                    rose4 = newRose;
                else if (newRose.Count == 8)
                    rose8 = newRose;
                else if (newRose.Count == 12)
                    rose12 = newRose;

                CFDProject.CurrentCFDProject.WindRose = newRose;
                Draw();
                CFDProject.CurrentCFDProject.UpdateAllRisk(true);

                // Setting SelectedIndex raises SelectionChanged, which writes the selected
                // roughness back onto the rose once the control is loaded. If no Tag matches
                // exactly, the combobox keeps its old selection.
                for (int i = 0; i < roughnessCombobox.Items.Count; i++)
                    if (double.Parse((roughnessCombobox.Items[i] as ComboBoxItem).Tag.ToString(), CultureInfo.CreateSpecificCulture("en-US")) == newRose.SurfaceRoughness.Value)
                    {
                        roughnessCombobox.SelectedIndex = i;
                        break;
                    }

                // Starts listening to the imported rose, which CurrentWindRose now returns.
                CurrentWindRose.ValuesChanged += WindRose_ValuesChanged;
            }
        }

        Size MeasureString(TextBlock block, string candidate)
        {
            // Measures with the block's own font settings, so the size matches what the TextBlock
            // will show.
            FormattedText formattedText = new FormattedText(
                candidate,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(block.FontFamily, block.FontStyle, block.FontWeight, block.FontStretch),
                block.FontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        private void roughnessCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The IsLoaded check keeps selection changes made during construction, whether from
            // the XAML or from the constructor's search, from being written back onto the rose.
            if (IsLoaded)
                CurrentWindRose.SurfaceRoughness = new LengthPoint(double.Parse((roughnessCombobox.SelectedItem as ComboBoxItem).Tag.ToString(), CultureInfo.CreateSpecificCulture("en-US")));
        }

        #region Wind Rose Drawing

        /// <summary>
        /// Draws one ring segment per speed bin per direction, working outward from the calm disc.
        /// Each segment's radial depth is the direction's Value times the bin's PercentValue. The
        /// segment is drawn at the direction's compass angle plus GlobalOffset, with a fixed sweep
        /// of 15° whatever the number of directions.
        /// </summary>
        void DrawQuads()
        {
            // Drawing metrics
            double sweepAngle = 15;

            // What is the max number of wind speed quads we need to draw?
            var maxNumQuads = CurrentWindRose.Max(w => w.WindSpeedProbability.Count);

            // Set up the color classification
            ColorMap cm = new ColorMap(Colormap.Viridis, maxNumQuads);

            // Loop through the rose and create a quad per interval
            quads = new List<Shape>();
            foreach (var windDirection in CurrentWindRose)
            {
                var r1 = CurrentWindRose.CalmProbability.PercentValue; // In units of probability (%)
                var r2 = CurrentWindRose.CalmProbability.PercentValue;   // In units of probability (%)
                for (int i = 0; i < windDirection.WindSpeedProbability.Count; i++)
                {
                    // For example, with a calm of 5, a direction Value of 0.2 and bins with
                    // PercentValue 50, 30 and 20, the outer radii are 15, 21 and 25 in ring units.
                    r2 += windDirection.Value * windDirection.WindSpeedProbability[i].PercentValue;

                    // Convert from units of probability to pixel value
                    var quad = GetQuad(r1 * maxRadius / maxRadialValue, r2 * maxRadius / maxRadialValue, windDirection.CompassAngle + CurrentWindRose.GlobalOffset, sweepAngle);
                    // Colours are picked by bin index from a map sized to the largest bin count,
                    // so the same bin index has the same colour in every direction.
                    quad.Fill = new SolidColorBrush(Utilities.ColorConversion(cm.Colors[i]));
                    quad.Stroke = new SolidColorBrush(Colors.Black);
                    quad.StrokeThickness = 1;
                    quads.Add(quad);

                    r1 = r2; // Inner becomes outer for next wind speed bin
                }
            }

            // Create a quad for cumulative calm 
            if (CurrentWindRose.CalmProbability.Value > 0)
            {
                var quad = new Path();
                var radius = CurrentWindRose.CalmProbability.PercentValue * maxRadius / maxRadialValue;
                quad.Data = new EllipseGeometry(center, radius, radius);
                quad.Fill = new SolidColorBrush(Colors.White);
                quad.StrokeThickness = 1;
                quad.Stroke = new SolidColorBrush(Colors.Gray);
                quads.Add(quad);
            }

            AddShapes(quads);
        }

        Polygon GetQuad(double r1, double r2, double compassAngle, double sweepAngle)
        {
            var polygon = new Polygon();

            double arcAngle = Utilities.deg2rad(sweepAngle);
            // Converts a compass bearing to a math angle: 0° points up and 90° points right.
            // Because y is negated below, the bearings run clockwise on screen.
            double northOffset = Utilities.deg2rad(90 - compassAngle);   // Offset to make it run north at the top
            // Points spread across the sweep, centred on the direction, give the arcs on both
            // edges of the segment.
            var angles = Utilities.linspace(-0.5 * arcAngle + northOffset, 0.5 * arcAngle + northOffset, 10, true);

            //8--9------10
            //|         /|
            //| .  .  .  |
            //|/         |
            //6--7-------5
            //         . |
            //     .     |
            // .         |
            //4----------3
            //| .        |
            //|          |
            //|          |
            //2----------1
            //|          |
            //|          |
            //|          |
            //0----------11
            // Have to add in order for Polygon shape function to work

            // Add inner
            for (int i = 0; i < angles.Length; i++)
                polygon.Points.Add(new Point(r1 * Math.Cos(angles[i]) + center.X, -r1 * Math.Sin(angles[i]) + center.Y));

            // Add outer in reverse
            for (int i = angles.Length - 1; i >= 0; i--)
                polygon.Points.Add(new Point(r2 * Math.Cos(angles[i]) + center.X, -r2 * Math.Sin(angles[i]) + center.Y));

            // Close it off
            polygon.Points.Add(new Point(polygon.Points[0].X, polygon.Points[0].Y));

            return polygon;
        }

        #endregion

    }
}
