/*
 * Shows one CFDSimulationWrapper taken from DataContext. It exposes a bindable MouseIsHovering
 * flag driven by mouse enter and leave, and opens the simulation on double-click. The ImageSource
 * dependency property loads an image from an application resource path into imageSimulation
 * through its change callback.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for SimulationWrapperUserControl.xaml
    /// </summary>
    public partial class SimulationWrapperUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// This is null whenever DataContext is not a CFDSimulationWrapper.
        /// </summary>
        public CFDSimulationWrapper SimulationWrapper { get { return DataContext as CFDSimulationWrapper; } }

        /// <summary>
        /// The change callback registered here loads the image as soon as the property value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(string), typeof(SimulationWrapperUserControl), new FrameworkPropertyMetadata(OnImageSourceChanged));

        private bool mouseIsHovering;

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        public bool MouseIsHovering
        {
            get { return mouseIsHovering; }
            // The setter always raises PropertyChanged, even when the value is unchanged.
            set { mouseIsHovering = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MouseIsHovering"); }
        }
        internal SimulationWrapperUserControl() { InitializeComponent(); }
        public event PropertyChangedEventHandler PropertyChanged;

        private void InvalidateMainViewport(object sender, RoutedEventArgs e)
        {
            // The false argument is passed unchanged to the app's viewport invalidation.
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }

        private void WrapperUC_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseIsHovering = false;
        }

        private void WrapperUC_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseIsHovering = true;

        }

        private void NotifyChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MouseIsHovering");
        }

        private void WrapperUC_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens without a wrapper and a simulation, and any exception from
            // ViewInController is caught and ignored, leaving the control unchanged.
            if (SimulationWrapper != null && SimulationWrapper.Simulation != null)
            {
                try
                {
                    SimulationWrapper.ViewInController(null);
                }
                catch (System.Exception)
                {

                }
            }
        }
        private static void OnImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SimulationWrapperUserControl sender2 = (SimulationWrapperUserControl)sender;
            sender2.imageSimulation.Source = new BitmapImage(new System.Uri("pack://application:,,," + e.NewValue.ToString()));
        }
    }
}
