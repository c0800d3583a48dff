/*
 * Models a WPF window that lists ribbon panels with check marks. Each RibbonPanelListItem carries
 * a panel name, a ribbon panel id and a selection flag, and RibbonPanelListItemCollection is an
 * ObservableCollection of them. The window offers OK, Cancel, CheckAll and UncheckAll as routed
 * commands with matching static handlers, plus a label text. Every getter returns a constant
 * (null, or true for IsSelected), setters keep nothing, and the handlers, CloseWindow,
 * CheckPanelListItems, InitializeComponent and Connect have empty bodies.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Teigha.Customization
{
    public class RibbonPanelListItem : DependencyObject
    {
        public RibbonPanelListItem()
        {
        }

        public string PanelName {get { return null; } set {} }
        public string RibbonPanelId {get {return null; } set{} }
        /// <summary>
        /// Reports true whatever was assigned, because the setter stores nothing.
        /// </summary>
        public bool IsSelected {get {return true; } set{} }
    }

    public class RibbonPanelListItemCollection : ObservableCollection<RibbonPanelListItem>
    {
        public RibbonPanelListItemCollection()
        {
        }
    }
    public class RibbonPanelListWindow : Window , System.Windows.Markup.IComponentConnector
    {
        public RibbonPanelListWindow()
        {
        }

        /// <summary>
        /// Returns null, so callers must check it before enumerating or binding to it.
        /// </summary>
        public RibbonPanelListItemCollection PanelListItems {get { return null; }}
        public string TextBlockLabel {get {return null; }set {} }

        public RoutedCommand OK{ 
            get {
                return null;
            }
        }

        public RoutedCommand Cancel { 
            get {
                return null;
            }
        }

        public RoutedCommand CheckAll { 
            get {
                return null;
            }
        }

        public RoutedCommand UncheckAll { 
            get {
                return null;
            }
        }

        private static void OnOkCommand(object sender, ExecutedRoutedEventArgs args)
        {
        }

        private static void OnCancelCommand(object sender, ExecutedRoutedEventArgs args)
        {
        }

        private static void OnCheckAllCommand(object sender, ExecutedRoutedEventArgs args)
        {
        }

        private static void OnUncheckAllCommand(object sender, ExecutedRoutedEventArgs args)
        {
        }

        private void CloseWindow(bool bResult)
        {
        }

        private void CheckPanelListItems(bool bCheck)
        {
        }

        public virtual void InitializeComponent()
        {
        }

        /// <summary>
        /// The IComponentConnector hook that XAML loading calls with each named element's
        /// connection id; it wires nothing here.
        /// </summary>
        public void Connect(int connectionId, object target)
        {
        }
    }
}
