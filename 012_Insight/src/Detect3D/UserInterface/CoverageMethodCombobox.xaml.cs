/*
 * A combo box used as an Xceed PropertyGrid editor for a FireCoverageMethod value, mapping list
 * positions 0, 1 and 2 to Point, VariableBox and Box. The Value dependency property and the combo
 * selection are kept in step both ways: a new Value moves the selection through SelectedMethod,
 * and a user selection writes Value back. Each change also raises a change notice for
 * SelectedIndex, so bindings on it update.
 */
using Insight;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.Windows.Data;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for CoverageMethodCombobox.xaml
    /// </summary>
    public partial class CoverageMethodCombobox : UserControl, ITypeEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Binds two-way by default and starts at Point. OnFireCoverageMethodChanged runs on each
        /// change of the value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(FireCoverageMethod), typeof(CoverageMethodCombobox),
                new FrameworkPropertyMetadata(FireCoverageMethod.Point, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFireCoverageMethodChanged));

        public FireCoverageMethod Value
        {
            get { return (FireCoverageMethod)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        internal FireCoverageMethod SelectedMethod
        {
            get
            {
                // Any index other than 0 or 1, including -1 when nothing is selected, reads as
                // Box.
                if (cboxMethod.SelectedIndex == 0)
                {
                    return FireCoverageMethod.Point;
                }
                else if (cboxMethod.SelectedIndex == 1)
                {
                    return  FireCoverageMethod.VariableBox;
                }
                else
                {
                    return FireCoverageMethod.Box;
                }
            }
            set
            {
                // The selection only moves when it differs, which stops the selection handler from
                // writing Value back in a loop. An enum value outside the three listed leaves the
                // index unchanged.
                if (value != SelectedMethod)
                {
                    if (value == FireCoverageMethod.Point)
                    {
                        cboxMethod.SelectedIndex = 0;
                    }
                    else if (value == FireCoverageMethod.VariableBox)
                    {
                        cboxMethod.SelectedIndex = 1;
                    }
                    else if (value == FireCoverageMethod.Box)
                    {
                        cboxMethod.SelectedIndex = 2;
                    }
                }
            }
        }

        /// <summary>
        /// This reads the combo directly and has no change event of its own, so NotifyChanged
        /// raises one for it.
        /// </summary>
        public int SelectedIndex 
        { 
            get { return cboxMethod.SelectedIndex; }
        }

        public CoverageMethodCombobox()
        {
            InitializeComponent();
        }

        private static void OnFireCoverageMethodChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var temp = (CoverageMethodCombobox)sender;
            // Syncing is skipped while the named combo field is not yet assigned, but the change
            // notice below is still raised.
            if (temp != null && temp.cboxMethod != null)
            {
                temp.SelectedMethod = (FireCoverageMethod)e.NewValue;
            }
            temp.NotifyChanged();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // Binds Value to the grid item's Value, one-way for read-only properties so that combo
            // edits are not written back. The same control instance is then returned as the
            // editor.
            var binding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };

            BindingOperations.SetBinding(this, CoverageMethodCombobox.ValueProperty, binding);
            return this;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboxMethod.SelectedIndex == 0)
            {
                // Each write is guarded by a comparison, so a Value that already matches the
                // selection raises no further change callback.
                if (Value != FireCoverageMethod.Point)
                {
                    Value = FireCoverageMethod.Point;
                }
            }
            else if (cboxMethod.SelectedIndex == 1)
            {
                if (Value != FireCoverageMethod.VariableBox)
                {
                    Value = FireCoverageMethod.VariableBox;
                }
            }
            else if (cboxMethod.SelectedIndex == 2)
            {
                if (Value != FireCoverageMethod.Box)
                {
                    Value = FireCoverageMethod.Box;
                }
            }
            NotifyChanged();
        }

        internal void NotifyChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedIndex");
        }
    }
}
