/*
 * Backs a WPF form for creating a new risk grade. The form's layout root holds a fresh RiskGrade
 * as its data context. The control offers the gas type choices and keeps a WPF colour that it
 * copies into the grade's System.Drawing colour. CreateNewDataContext builds the default grade and
 * syncs that colour; Reset clears the current grade first.
 */
using Detect3D.FireMapping;
using Insight;
using Insight.Common;
using Insight.Common.Units;
using Insight.UserInterface;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Detect3D.UserInterface
{
	/// <summary>
	/// Interaction logic for AddRiskGrade.xaml
	/// </summary>
	public partial class AddRiskGrade : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// CreateNewDataContext writes this field directly and raises the change itself, without
		/// going through the setter.
		/// </summary>
		private Color selectedcolor;

		public IEnumerable<GasType> GasTypeValues
		{
			get
			{
				// Returns every defined GasType value for the form to bind to.
				return Enum.GetValues(typeof(GasType)).Cast<GasType>();
			}
		}

		public RiskGrade RiskGrade
		{
			get
			{
				return LayoutRoot.DataContext as RiskGrade;
			}
		}

		public Color SelectedColor
		{
			get
			{
				return selectedcolor;
			}
			set
			{
				selectedcolor = value;
				if (RiskGrade != null)
				{
					// Only R, G and B are copied, so the alpha of the picked colour is dropped and
					// the grade's colour is always opaque.
					RiskGrade.Color = System.Drawing.Color.FromArgb(selectedcolor.R, selectedcolor.G, selectedcolor.B);
				}
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedColor");
			}
		}

		public AddRiskGrade()
		{
			InitializeComponent();
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				CreateNewDataContext();
			}
		}

		internal void Reset()
		{
			LayoutRoot.DataContext = null;
			CreateNewDataContext();
		}

		internal void CreateNewDataContext()
		{
			LayoutRoot.DataContext = null;
			// The default name counts the existing grades: with 3 grades the new one is "Grade
			// 04". The "00" format pads numbers below 10.
			LayoutRoot.DataContext = new RiskGrade("Grade " + (Project.Current.RiskGrades.Count + 1).ToString("00"), System.Drawing.Color.LightGray, 1, 5, 1, false, false);
			selectedcolor = System.Windows.Media.Color.FromRgb(RiskGrade.Color.R, RiskGrade.Color.G, RiskGrade.Color.B);
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedColor");
		}

		private void RiskGradeUC_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{

		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void buttonInverseSquare_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Each click opens a separate calculator window, and nothing from the grade is passed
			// to it.
			var calculator = new InverseSquareCalculator();
			calculator.Show();
		}
	}
}
