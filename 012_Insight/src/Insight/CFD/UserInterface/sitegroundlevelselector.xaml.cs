using Insight.Common;
using System;
using System.ComponentModel;
using System.Windows;

namespace Insight.CFD.UserInterface
{
    public partial class SiteGroundLevelSelector : Window
    {
        /// <summary>
        /// Constructs a window that allows the user to walk to select ground level.
        /// </summary>
        public SiteGroundLevelSelector()
        {
            // The selector is owned by the main window, so it stays above it and closes with it.
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        /// <summary>
        /// Hides the window and issues confirmation.
        /// </summary>
        private void GroundSelectorUserControl_GroundLevelConfirmed(object sender, EventArgs e)
        {
            // The message reads GroundLevel from the project, so the control must store the new
            // level before raising this event.
            InsightApp.NewPunchyNotificationWindow("Ground Level Confirmation", "Ground level set to " + CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.ToNeatString(), 2);
            this.Close();
        }

        /// <summary>
        /// Resets windows to hide when re-opened.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Unchecking checkboxShow on close hides whatever the control is showing.
            this.GroundLevelUserControl.checkboxShow.IsChecked = false;
        }

        /// <summary>
        /// Maximizes the ribbon window when this window is closed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }

    }
}
