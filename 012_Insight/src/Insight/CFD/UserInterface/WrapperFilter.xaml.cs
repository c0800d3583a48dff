/*
 * Holds a text filter behind a magnifier toggle. FilterText is a dependency property, unchecking
 * the toggle empties it, and pressing Escape in the text box unchecks the toggle.
 */
namespace Insight.CFD.UserInterface
{
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for WrapperFilter.xaml
    /// </summary>
    public partial class WrapperFilter : UserControl
    {
        /// <summary>
        /// Identifies the <see cref="FilterText"/> dependency property.
        /// </summary>
        internal static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register("FilterText", typeof(string), typeof(WrapperFilter));

        /// <summary>
        /// Gets or sets the filter text.
        /// </summary>
        /// <value>
        /// The filter text.
        /// </value>
        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }

        public WrapperFilter()
        {
            InitializeComponent();
        }

        private void MagButton_Unchecked(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        internal void Reset()
        {
            // Clears to an empty string rather than null. Reset is internal, so other code in the
            // assembly can call it too.
            FilterText = "";
        }

        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box.Visibility == Visibility.Visible)
            {
                // Focus is queued at Render priority rather than set at once, so it is requested
                // after the visibility change has been processed.
                box.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(() => { Keyboard.Focus(box); }));
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape does not edit the text here; it only unchecks magButton.
            if (e.Key == Key.Escape)
                magButton.IsChecked = false;
        }
    }
}
