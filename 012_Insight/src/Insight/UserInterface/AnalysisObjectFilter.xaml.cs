/*
 * Holds a filter string in the FilterText dependency property so it can be bound. Unchecking
 * magButton or calling Reset clears the string, Escape in the text box unchecks magButton, and the
 * text box takes keyboard focus when it becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System;
using Xceed.Wpf.Toolkit;
using Insight.CFD;

namespace Insight.UserInterface
{
    public partial class AnalysisObjectFilter : UserControl
    {
        // FilterTextProperty
        internal static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register(
            "FilterText", typeof(string), typeof(AnalysisObjectFilter));

        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }

        public AnalysisObjectFilter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reset the FilterText property
        /// </summary>
        private void MagButton_Unchecked(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        internal void Reset()
        {
            // Sets an empty string rather than null; MagButton_Unchecked also calls this.
            FilterText = "";
        }

        /// <summary>
        /// Apply focus to the textbox for entering a new FilterText value
        /// </summary>
        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box.Visibility == Visibility.Visible)
            {
                // Focus is queued at Render priority, so it runs after the visibility change has
                // been processed rather than inside the change notification.
                box.Dispatcher.BeginInvoke(
                    new Action(() => { Keyboard.Focus(box); }),
                    DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Uncheck the magnifying glass button (i.e. close the window)
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                magButton.IsChecked = false;
            }
        }
    }
}
