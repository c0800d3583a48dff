/*
 * Backs the view for one LogEntry. A mouse click toggles the entry's expanded state when it has
 * sub-messages, and otherwise forces it collapsed.
 */
using Insight.Optimization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Detect3D.UserInterface.Optimization
{
    /// <summary>
    /// Interaction logic for LogEntryUC.xaml
    /// </summary>
    public partial class LogEntryUC : UserControl
    {
        #region Constructors

        public LogEntryUC()
        {
            InitializeComponent();
        }

        #endregion Constructors
        private void logEntryUC_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LogEntry logEntryObject = this.DataContext as LogEntry;

            if (logEntryObject != null)
            {
                // An entry with no sub-messages is always set to collapsed, so it can never stay
                // expanded with nothing to show.
                if((this.DataContext as LogEntry).SubMessages.Count > 0)
                    logEntryObject.IsExpanded = !logEntryObject.IsExpanded;
                else
                    logEntryObject.IsExpanded = false;
            }  
        }

    }
}
