using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for StretchingTreeViewExpander.xaml
    /// </summary>
    public partial class StretchingTreeViewExpander : UserControl
    {
        /// <summary>
        /// These are registered as attached properties but are used through the instance wrappers
        /// below.
        /// </summary>
        internal static readonly DependencyProperty HeaderProperty =
            DependencyProperty.RegisterAttached("Header", typeof(object), typeof(StretchingTreeViewExpander));

        internal static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.RegisterAttached("IsExpanded", typeof(bool), typeof(StretchingTreeViewExpander));

        internal static readonly DependencyProperty HeaderItemProperty =
            DependencyProperty.RegisterAttached("HeaderItem", typeof(object), typeof(StretchingTreeViewExpander));

        internal static readonly DependencyProperty SelectedItemProperty = 
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(StretchingTreeViewExpander));

        /// <summary>
        /// Get and set the header content
        /// </summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Get and set if the item is expanded
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Get and set the item that becomes the selected item when the header is clicked
        /// </summary>
        public object HeaderItem
        {
            get { return GetValue(HeaderItemProperty); }
            set { SetValue(HeaderItemProperty, value); }
        }

        /// <summary>
        /// Get and set the selected item
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Constructor call
        /// </summary>
        public StretchingTreeViewExpander()
        {
            InitializeComponent();
            // A single placeholder child makes the tree item show its expand toggle even though
            // the real content lives elsewhere.
            headerExpander.ItemsSource = new List<object>(1) { new object() };
        }

        /// <summary>
        /// Any mouse press on the item selects HeaderItem. A null HeaderItem clears the selection.
        /// </summary>
        private void HeaderExpander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetValue(SelectedItemProperty, HeaderItem);
        }
    }
}
