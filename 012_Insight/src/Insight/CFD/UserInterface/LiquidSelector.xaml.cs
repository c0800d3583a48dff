/*
 * Lets the user pick a liquid, either through the bound SelectedLiquid property or from a fluid
 * database viewer opened by a button. Selections made in that viewer are copied into
 * SelectedLiquid only when the chosen fluid has liquid data. The control keeps one viewer
 * reference in associatedViewer and reuses that window while it is still loaded. Event handlers
 * are attached after the viewer is shown and are removed when it closes or when this control stops
 * being visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for LiquidSelector.xaml
    /// </summary>
    public partial class LiquidSelector : UserControl
    {
        /// <summary>
        /// Property for <see cref="SelectedLiquid"/>.
        /// </summary>
        public static readonly DependencyProperty SelectedLiquidProperty = DependencyProperty.Register("SelectedLiquid", typeof(Fluid), typeof(LiquidSelector));

        /// <summary>
        /// The currently selected liquid.
        /// </summary>
        public Fluid SelectedLiquid
        {
            get
            {
                return (Fluid)GetValue(SelectedLiquidProperty);
            }
            set
            {
                SetValue(SelectedLiquidProperty, value);
            }
        }

        /// <summary>
        /// Property for <see cref="ShowDatabase"/>.
        /// </summary>
        public static readonly DependencyProperty ShowDatabaseProperty = DependencyProperty.Register(
            "ShowDatabase", typeof(bool), typeof(LiquidSelector), new PropertyMetadata(true));

        /// <summary>
        /// If false, the fluids database button will be hidden.
        /// </summary>
        public bool ShowDatabase
        {
            get
            {
                return (bool)GetValue(ShowDatabaseProperty);
            }
            set
            {
                SetValue(ShowDatabaseProperty, value);
            }
        }

        /// <summary>
        /// The viewer opened from this control, or null. Viewer_Closed only detaches handlers and
        /// leaves this field set, so the IsLoaded check in the click handler decides whether the
        /// window is reused or replaced.
        /// </summary>
        FluidDatabaseViewer associatedViewer;

        /// <summary>
        /// Creates a new <see cref="LiquidSelector"/>
        /// </summary>
        public LiquidSelector()
        {
            InitializeComponent();
        }

        private void buttonFluidsDatabase_Click(object sender, RoutedEventArgs e)
        {
            if (associatedViewer != null)
            {
                // A loaded viewer is restored from minimized and focused instead of opening a
                // second window.
                if (associatedViewer.IsLoaded == true)
                {
                    if (associatedViewer.WindowState == WindowState.Minimized)
                    {
                        associatedViewer.WindowState = WindowState.Normal;
                    }

                    associatedViewer.Focus();
                    return;
                }
                else
                {
                    // The old viewer is no longer loaded, so its handlers are detached before it
                    // is replaced and its events can no longer change SelectedLiquid.
                    UnhookViewerEvents(associatedViewer);
                }
            }

            associatedViewer = new FluidDatabaseViewer(false);
            // Opens the viewer on its DIPPR liquids tab before showing it.
            associatedViewer.tabItem_DIPPR_liquids.IsSelected = true;
            associatedViewer.Show();

            HookUpToViewer(associatedViewer);
        }

        private void Viewer_Closed(object sender, System.EventArgs e)
        {
            UnhookViewerEvents(sender as FluidDatabaseViewer);
        }

        private void Viewer_SelectionChanged(object sender, System.EventArgs e)
        {
            Fluid f = (sender as FluidDatabaseViewer).SelectedFluid;
            // An empty selection, or a fluid without liquid data, leaves SelectedLiquid unchanged.
            if (f != null && f.HasLiquidData)
            {
                SelectedLiquid = f;
            }
        }

        void HookUpToViewer()
        {
            HookUpToViewer(associatedViewer);
        }

        void UnhookViewerEvents()
        {
            UnhookViewerEvents(associatedViewer);
        }

        void HookUpToViewer(FluidDatabaseViewer viewer)
        {
            if (viewer != null)
            {
                viewer.SelectionChanged += Viewer_SelectionChanged;
                viewer.Closed += Viewer_Closed;
            }
        }

        void UnhookViewerEvents(FluidDatabaseViewer viewer)
        {
            if (viewer != null)
            {
                viewer.Closed -= Viewer_Closed;
                viewer.SelectionChanged -= Viewer_SelectionChanged;
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the Visibility property rather than the new value in e. The viewer window is
            // not closed here; it is only detached from this control and forgotten, so the next
            // click opens a fresh one.
            if (Visibility != System.Windows.Visibility.Visible && associatedViewer != null)
            {
                UnhookViewerEvents(associatedViewer);
                associatedViewer = null;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
