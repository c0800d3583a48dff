/*
 * An editor window for the risk grades of the current project, which together form its performance
 * standard. Each button works directly on Project.Current.RiskGrades to add, remove or reorder
 * entries. After a change it calls NotifyRiskGradesChanged so bindings to the list refresh.
 * Import, export and saving the standard as the machine default are passed on to the project.
 * SelectedRiskGrade is read from the grid every time it is used rather than stored.
 */
using Insight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for PerformanceStandardEditor.xaml
    /// </summary>
    public partial class PerformanceStandardEditor : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// This is null when the grid has no selection or its selected item is not a RiskGrade.
        /// </summary>
        public RiskGrade SelectedRiskGrade { get { return riskGradeDataGrid.SelectedItem as RiskGrade; } }

        internal PerformanceStandardEditor()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;                        
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Committing and then cancelling ends any cell edit still open, so a pending edit is
            // committed before the window goes away.
            riskGradeDataGrid.CommitEdit();
            riskGradeDataGrid.CancelEdit();
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }
        private void buttonAddNew_Click(object sender, RoutedEventArgs e)
        {
            // A new default RiskGrade is appended at the end of the list.
            Project.Current.RiskGrades.Add(new RiskGrade());
            this.NotifyRiskGradesChanged();
        }
        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedRiskGrade != null)
            {
                // Removal is done by the grade itself rather than through the list here.
                this.SelectedRiskGrade.Remove();
                this.NotifyRiskGradesChanged();
            }

        }
        /// <summary>
        /// The selected grade swaps places with the one above it. For [A, B, C] with B selected at
        /// index 1, the list becomes [B, A, C] and B is selected again at index 0. At index 0
        /// nothing moves, but the change notice is still raised.
        /// </summary>
        private void button_MoveUp(object sender, RoutedEventArgs e)
        {
            if (this.SelectedRiskGrade != null)
            {
                int index = Project.Current.RiskGrades.IndexOf(this.SelectedRiskGrade);

                if (index > 0)
                {
                    // The neighbour is saved first, because the next line overwrites its slot.
                    RiskGrade riskGrade = Project.Current.RiskGrades[index - 1];
                    Project.Current.RiskGrades[index - 1] = this.SelectedRiskGrade;
                    Project.Current.RiskGrades[index] = riskGrade;

                    this.riskGradeDataGrid.SelectedItem = Project.Current.RiskGrades[index - 1];
                }
                NotifyRiskGradesChanged();
            }
            else
            {
                MessageBox.Show("Please select a risk grade to move.", "Move Selection", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// This mirrors button_MoveUp downward. For [A, B, C] with B selected, the list becomes [A,
        /// C, B]. The last entry is left in place.
        /// </summary>
        private void button_MoveDown(object sender, RoutedEventArgs e)
        {
            if (this.SelectedRiskGrade != null)
            {
                int index = Project.Current.RiskGrades.IndexOf(this.SelectedRiskGrade);

                if (index < Project.Current.RiskGrades.Count - 1)
                {
                    RiskGrade riskGrade = Project.Current.RiskGrades[index + 1];
                    Project.Current.RiskGrades[index + 1] = this.SelectedRiskGrade;
                    Project.Current.RiskGrades[index] = riskGrade;

                    this.riskGradeDataGrid.SelectedItem = Project.Current.RiskGrades[index + 1];
                }
                NotifyRiskGradesChanged();
            }
            else
            {
                MessageBox.Show("Please select a risk grade to move.", "Move Selection", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            Project.Current.ImportPerformanceStandard();
        }
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            Project.Current.ExportPerformanceStandard();
        }
        private void NotifyRiskGradesChanged()
        {
            // The event is raised with Project.Current as sender and "RiskGrades" as the property
            // name, not with this window.
            NotifyPropertyChanged.Raise(this.PropertyChanged, Project.Current, "RiskGrades");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void buttonMakeDefault_Click(object sender, RoutedEventArgs e)
        {
            // The project's save runs only when the user answers Yes.
            if(InsightApp.IssueYesNoWarning("This action will overwrite the default performance standard for new projects on this machine.\n\nContinue?", "Default Overwrite Confirmation") == MessageBoxResult.Yes)
            {
                Project.Current.SaveDefaultPerformanceStandard(true);
            }

        }
    }
}
