/*
 * Lets the user manage the scheduler of the CFDProject held in DataContext: buttons move, remove
 * or promote the selected SolverWork rows of the scheduled grid, or queue simulations from the
 * other grid. The remove and queue buttons act on every row of their grid when nothing is
 * selected. The move and remove handlers do nothing without a project.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Insight;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for Scheduler.xaml
    /// </summary>
    public partial class Scheduler : UserControl
    {
        /// <summary>
        /// This is null whenever DataContext is not a CFDProject, which is why the handlers check
        /// it first.
        /// </summary>
        internal CFDProject project { get { return DataContext as CFDProject; } }
        public Scheduler() { InitializeComponent(); }
        private void buttonSchedule_Click(object sender, RoutedEventArgs e)
        {
            popupSchedule.IsOpen = true;
            // Closing the popup unchecks the toggle button, keeping the two in step.
            popupSchedule.Closed += (object senderClosed, System.EventArgs eClosed) => { buttonSchedule.IsChecked = false; };
        }
        private List<SolverWork> getSelectedItems()
        {
            return dataGrid_Scheduled.SelectedItems.Cast<Insight.SolverWork>().ToList();
        }
        private void moveSelectedUp_Click(object sender, RoutedEventArgs e)
        {
            if (project != null)
                project.Scheduler.MoveItems(getSelectedItems(), true, true);
            // Marking the event handled stops the routed click from bubbling to parent elements.
            e.Handled = true;
        }
        private void moveSelectedDown_Click(object sender, RoutedEventArgs e)
        {
            if (project != null)
                project.Scheduler.MoveItems(getSelectedItems(), false, true);
            e.Handled = true;
        }
        private void removeSelected_Click(object sender, RoutedEventArgs e)
        {
            if (project != null)
            {
                List<SolverWork> selectedItems = getSelectedItems();
                // With no rows selected, removal applies to every scheduled row.
                if (selectedItems.Count == 0)
                    selectedItems = dataGrid_Scheduled.Items.Cast<Insight.SolverWork>().ToList();
                // Simulations are taken off the schedule only when RemoveItems reports success.
                if (selectedItems != null && project.Scheduler.RemoveItems(selectedItems, true))
                    selectedItems.ForEach(sw => sw.Wrapper.Simulation.RemoveFromSchedule());
            }
            e.Handled = true;
        }
        private void moveSelectedToSchedule_Click(object sender, RoutedEventArgs e)
        {
            List<CFDSimulationWrapper> selectedItems = dataGrid_OtherSimulations.SelectedItems.Cast<CFDSimulationWrapper>().ToList();
            // With no rows selected, every simulation in the other grid is queued, one wrapper at
            // a time.
            if (selectedItems.Count == 0)
                selectedItems = dataGrid_OtherSimulations.Items.Cast<CFDSimulationWrapper>().ToList();
            if (selectedItems != null)
                selectedItems.ForEach(w => project.Scheduler.AddToQueue(w, false));
            e.Handled = true;
        }
        private void moveSelectedToTop_Click(object sender, RoutedEventArgs e)
        {
            if (project != null)
                project.Scheduler.MoveItemsToTop(getSelectedItems(), true);
            e.Handled = true;
        }
    }
}
