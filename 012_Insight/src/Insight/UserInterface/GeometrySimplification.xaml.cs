/*
 * Lets the user choose a chord error limit and the geometries to re-simplify to it. The limit is
 * kept as a value plus a unit, and ChordErrorInStandard converts it to standard units on each
 * read. The Simplify button validates the limit, collects geometries from the "all" checkbox or
 * the list selection, and drops any that would not change. It then hands the rest to
 * Geometry.SimplifyGeometries and closes. The selection handlers keep the checkbox and the list in
 * step with each other.
 */
using Insight.Common;
using Insight.Common.Units;
using Insight.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Insight.UserInterface
    {
    /// <summary>
    /// Interaction logic for GeometrySimplification.xaml
    /// </summary>
    public partial class GeometrySimplification : Window, System.ComponentModel.INotifyPropertyChanged
        {
        private double chordErrorValue;
        public double ChordErrorValue
            {
            get { return chordErrorValue; }
            set { chordErrorValue = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this); }
            }

        private LengthUnit chordErrorUnit;
        public LengthUnit ChordErrorUnit
            {
            get { return chordErrorUnit; }
            set { chordErrorUnit = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this); }
            }

        /// <summary>
        /// Recomputed on every read, so a change to either the value or the unit takes effect at
        /// once.
        /// </summary>
        public double ChordErrorInStandard { get { return Units.ConvertToStandard(ChordErrorValue, ChordErrorUnit); } }

        internal GeometrySimplification()
            {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            // Starts at the largest chord error among the project's geometries, shown in mm. This
            // needs at least one geometry, since Max throws on an empty sequence.
            this.ChordErrorValue = Units.ConvertFromStandard(Project.Current.Geometry.Select(g => g.ChordError).Max(), LengthUnit.mm);
            this.ChordErrorUnit = LengthUnit.mm;
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct], UriKind.Absolute));
            }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
            {
            this.Close();
            }

        private void buttonSimplify_Click(object sender, RoutedEventArgs e)
            {
            List<Geometry.Geometry> geometryToSimplify = new List<Geometry.Geometry>();

            // Rejects zero and negative limits before anything is collected.
            if (ChordErrorInStandard <= 0)
                {
                InsightApp.IssueInfo("The chord error must be greater than 0.", "Geometry Simplification");
                return;
                }

            if (this.checkBox_AllGeometry.IsChecked == true)
                {
                geometryToSimplify = Project.Current.Geometry.ToList();
                }
            else
                {
                // With nothing selected, more than one geometry makes the user choose, and exactly
                // one is used implicitly. With no geometries the list stays empty and reaches the
                // "no simplification" message.
                if (this.listBox_Geometry.SelectedItems.Count == 0)
                    {
                    if (Project.Current.Geometry.Count > 1)
                        {
                        InsightApp.IssueInfo("Please select a geometry item to simplify from the list.", "Geometry Simplification");
                        return;
                        }
                    else if (Project.Current.Geometry.Count == 1)
                        geometryToSimplify.Add(Project.Current.Geometry[0]);
                    }

                // Items that are not geometries become null through the cast and are removed by
                // the filter below.
                for (int j = 0; j < this.listBox_Geometry.SelectedItems.Count; j++)
                    geometryToSimplify.Add(this.listBox_Geometry.SelectedItems[j] as Geometry.Geometry);
                }

            // Remove geom where chord error is greater than or equal to new limit
            geometryToSimplify.RemoveAll(g => g == null || g.ChordError >= this.ChordErrorInStandard);

            // Only geometries whose current chord error is below the new limit survive. For
            // example, with a limit of 0.2, a geometry at 0.1 is kept and one at 0.5 is dropped.
            if (geometryToSimplify.Count == 0)
                {
                InsightApp.IssueInfo("The selected geometries all have chord errors greater than, or equal to, the selected chord error, so no simplification can take place.\n\nTo simplify the selected geometries, increase the chord error.", "Geometry Simplification");
                return;
                }

            Geometry.Geometry.SimplifyGeometries(geometryToSimplify, this.ChordErrorInStandard);

            this.Close();
            }

        /// <summary>
        /// Set focus bakc to main ribbon when closing
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
            // Returns focus and activation to the main window, which must exist here.
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
            }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void listBoxGeometry_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            // The checkbox mirrors whether every list item is selected, so deselecting any item
            // unticks it.
            bool allSelected = listBox_Geometry.Items.Count == listBox_Geometry.SelectedItems.Count;
            checkBox_AllGeometry.IsChecked = allSelected;
            }

        private void checkBox_AllGeometry_Checked(object sender, RoutedEventArgs e)
            {
            // The null check covers the Checked event firing during InitializeComponent, before
            // the list box is assigned.
            if (listBox_Geometry != null)
                listBox_Geometry.SelectAll();
            }
        }
    }
