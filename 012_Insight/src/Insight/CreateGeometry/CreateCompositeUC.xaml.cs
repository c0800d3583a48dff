/*
 * Panel that merges lines selected in listBoxLines into one composite curve. With more than one
 * line selected, the add button builds a CompositeCurve from deep copies of the selected
 * non-composite curves. It gives the new CGLine deep copies of their entities and hands it to the
 * geometry project. Selected composite lines are left out with an info message. Selection changes
 * and visibility changes re-raise SelectionIsValid so bound UI can follow.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Insight.CreateGeometry
{
    public partial class CreateCompositeUC : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public CreateCompositeUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            Line = new CGLine(Type);
        }
        protected virtual AddLineViewModel.LineType Type { get { return AddLineViewModel.LineType.Composite; } }
        private CreateGeometryProject GeometryProject { get { return Project.Current.GeometryProject; } }

        private void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            Line = new CGLine(Type);
            // Showing or hiding the panel starts a new CGLine and selects the first listed line
            // when there is one.
            if (listBoxLines.Items.Count > 0)
                listBoxLines.SelectedIndex = 0;
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectionIsValid");
        }

        public bool SelectionIsValid
        {
            get
            {
                // At least two selected lines are needed to form a composite.
                return listBoxLines.SelectedItems.Count > 1;
            }
        }

        #region Add Line
        public event EventHandler<LineEventArgs> LineAdded;
        private CGLine line { get; set; }

        public CGLine Line { get => line; set { line = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Line"); } }

        private CompositeCurve GetComposite()
        {
            if (!SelectionIsValid)
                return null;
            List<ICurve> crvs = new List<ICurve>();
            bool hasOverlaps = false;
            // Curves are deep cloned so the composite does not share curve objects with the source
            // lines; composite lines are skipped because they cannot be nested.
            foreach (CGLine cgLine in listBoxLines.SelectedItems)
            {
                if (cgLine.Type != AddLineViewModel.LineType.Composite)
                    crvs.Add(Insight.Common.Utilities.DeepClone<ICurve>(cgLine.Line));
                else
                    hasOverlaps = true;
            }
            // The info message is shown once after the loop, however many composites were
            // selected.
            if (hasOverlaps)
                InsightApp.IssueInfo("Composite curves cannot be children of other composite curves.", "Composite Curve Info");
            // If every selected line was a composite, nothing is left and null is returned; a
            // single remaining curve still forms a composite.
            if (crvs.Count > 0)
                return new CompositeCurve(crvs, true);
            return null;
        }
        private List<Entity> GenerateEntities()
        {
            if (!SelectionIsValid)
                return null;
            List<Entity> lst = new List<Entity>();
            // Uses the same filter as GetComposite so the entities match the curves.
            foreach (CGLine cgLine in listBoxLines.SelectedItems)
            {
                if (cgLine.Type != AddLineViewModel.LineType.Composite)
                    lst.AddRange(Insight.Common.Utilities.DeepClone<List<Entity>>(cgLine.Entities));
            }
            return lst;
        }
        private void addComposite_Click(object sender, RoutedEventArgs e)
        {
            // If no composite is built the method returns with Visible still false, and the same
            // Line is used on the next attempt.
            Line.Visible = false;
            Line.Line = GetComposite();
            // Nothing is added when no composite was built.
            if (Line.Line == null)
                return;
            Line.Entities = GenerateEntities();
            Line.Visible = true;
            Line.EntityColor = System.Drawing.Color.Green;
            Line.GeomLayer = Project.Current.GeometryProject.Geometry.LayerViewModels.First(lvm => lvm == Project.Current.GeometryProject.ActiveLayer);
            Project.Current.GeometryProject.Geometry.HandleNewCGLine(Line);

            LineAdded?.Invoke(this, new LineEventArgs(Line));
            // Setting null and then a new CGLine raises two Line notifications and leaves a fresh
            // line for the next composite.
            Line = null;
            Line = new CGLine(Type);
            NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Lines");
        }
        #endregion

        private void listBoxLines_SelectionChanged_1(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectionIsValid");

        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
