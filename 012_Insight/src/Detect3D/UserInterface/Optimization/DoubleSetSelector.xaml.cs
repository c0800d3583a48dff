using Insight;
using Insight.Optimization;
using Detect3D.UserInterface.Optimization;
using Insight.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Globalization;

namespace Detect3D.UserInterface.Optimization
{
	/// <summary>
	/// Interaction logic for DoubleSetSelector.xaml
	/// </summary>
	public partial class DoubleSetSelector : UserControl, INotifyPropertyChanged
	{
        #region Properties

        /// <summary>
        /// The set is the DataContext itself, so assigning DoubleSet replaces the DataContext.
        /// </summary>
        public DoubleSet DoubleSet { get { return this.DataContext as DoubleSet; } set { this.DataContext = value; } }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(Double), typeof(DoubleSetSelector));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(Double), typeof(DoubleSetSelector));
        public static readonly DependencyProperty StepValueProperty = DependencyProperty.Register("StepValue", typeof(Double), typeof(DoubleSetSelector));

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double StepValue
        {
            get { return (double)GetValue(StepValueProperty); }
            set { SetValue(StepValueProperty, value); }
        }

        /// <summary>
        /// UpdateListValueString writes this field directly, so refreshing the text does not
        /// re-parse it or raise ValueChanged.
        /// </summary>
        string listValueString = "";
        public string ListValueString
        {
            get { return listValueString; }
            set
            {
                listValueString = value;

                List<Double> list = new List<Double>();
                // Only false (no numbers at all) keeps the current set; true or null (some entries
                // dropped) replaces it. For example, "1, x, 3" gives the set {1, 3}.
                if (OverwriteWithCSV(listValueString, out list) != false)
                {
                    DoubleSet = new DoubleSet(list);
                    
                }

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ListValueString");
                // Raised even when the text held no numbers and the set was kept.
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        #endregion Properties

        #region Constructors

        internal DoubleSetSelector()
        {
            InitializeComponent();

            // The control is not a DoubleSet, so DoubleSet reads null here and the list text
            // starts empty.
            DataContext = this;
            UpdateListValueString();
        }

        #endregion Constructors

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        internal event EventHandler ValueChanged;

        #endregion Events

        private void OverWriteButton_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the whole set with values spaced from MinValue to MaxValue by StepValue,
            // then rewrites the text from the new set.
            DoubleSet = new DoubleSet(Utilities.SpacedValues(MinValue, MaxValue, StepValue));
            UpdateListValueString();
            ValueChanged?.Invoke(this, new EventArgs());
        }

        private void UpdateListValueString()
        {
            if (DoubleSet != null)
                listValueString = ConvertToCSV(DoubleSet);
            else
                listValueString = "";
            
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ListValueString");
        }

        // Convert a DoubleSet object into a comma separated value string e.g. 1,2.5,4
        internal string ConvertToCSV(DoubleSet doubleSet)
        {
            // Each double is written with ToString under the invariant culture.
            return string.Join(",", doubleSet.Select(d => d.ToString(CultureInfo.InvariantCulture)));
        }

        /// If there is a set of numbers separated by commas (whitespace is allowed) it will be
        /// converted into a list of 'values' and the method will return true.  If there are also non values
        /// in the csv string, they will be dropped, the method will return null.
        /// If the string contains no values, the method returns false (and the new list will be empty).
        internal bool? OverwriteWithCSV(string csv, out List<Double> values)
        {
            // Always a fresh list, so a false result hands back an empty list rather than a
            // partial one.
            values = new List<Double>();

            if (!string.IsNullOrWhiteSpace(csv))
            {
                // Split keeps empty entries, so "1,,2" has three parts, only two of which parse,
                // and the result is null.
                string[] locNames = csv.Split(',');
                foreach (string locName in locNames)
                {
                    Double val;
                    if (Double.TryParse(locName.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)) // String can be converted into a valid value
                        values.Add(val);
                }

                if (values.Count > 0 && values.Count == locNames.Length) // all strings are values
                    return true;
                if (values.Count > 0) // some values, but also some weird ones in csv
                    return null;
            }
            // No values
            return false;
        }

        private void doubleSetSelectorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the control becomes visible with a non-empty set. Min and Max come
            // from the first and last values, and Step from the first gap only. For example, {2,
            // 4, 6} gives 2, 6 and 2, and a single value gives Step 5.
            if (DoubleSet != null && (bool)e.NewValue && DoubleSet.Count > 0)
            {
                MinValue = DoubleSet.First();
                MaxValue = DoubleSet.Last();

                StepValue = (DoubleSet.Count > 1 ? DoubleSet[1] - DoubleSet[0] : 5);

                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MinValue");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "MaxValue");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "StepValue");

                UpdateListValueString();
            }
        }
    }
}
