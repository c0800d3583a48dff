/*
 * Backs the WPF form for adding a target. A new Target is the layout root's data context, and the
 * selected TargetType is written into it and decides which inputs the form shows.
 * CreateNewDataContext removes the old target's labels, starts a fresh Point target and
 * auto-increments a numbered name. Reset calls it after clearing the context.
 */
using Detect3D.FireMapping;
using Insight;
using Insight.Common;
using Insight.Maths;
using Insight.ViewModels;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Detect3D.UserInterface
{
	/// <summary>
	/// Interaction logic for AddTarget.xaml
	/// </summary>
	public partial class AddTarget : UserControl, INotifyPropertyChanged
	{
		private TargetType selectedType;

		public Target Target
		{
			get
			{
				return LayoutRoot.DataContext as Target;
			}
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public TargetType SelectedType
		{
			get
			{
				return selectedType;
			}
			set
			{

				selectedType = value;
				// Needs a Target in the data context; CreateNewDataContext sets one before it
				// assigns this.
				Target.Type = selectedType;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedType");
				UpdateVisibility();
			}
		}

		public AddTarget()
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
			string existingName = "";
			if (Target != null)
			{
				AppViewModel.Viewport.RemoveLabel(Target.TargetLabel, false);
				AppViewModel.Viewport.RemoveLabel(Target.PreviewLabel, false);
				existingName = Target.Name;
			}
			LayoutRoot.DataContext = null;
			LayoutRoot.DataContext = new Target();

			// Every new target starts as a Point, which also hides the second point and the
			// radius.
			SelectedType = TargetType.Point;

			// A name is carried forward only if it ends in digits, and only when incrementing
			// changes it.
			if (Insight.Common.Utilities.StringHasNumbersAtEnd(existingName))
			{
				var newName = Insight.Common.Utilities.AutoIncrementNumberedString(existingName);
				if (newName != existingName)
					Target.Name = newName;
			}
		}

		private void TargetWindow_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{

		}

		public System.Windows.Visibility Point2Visibility { get; set; }
		public System.Windows.Visibility RadiusVisibility { get; set; }
		private void UpdateVisibility()
		{
			// The second point is hidden only for Point, and the radius is shown only for Cone.
			// These are plain auto-properties, so the notifications below are what update the
			// bindings.
			Point2Visibility = (SelectedType == TargetType.Point ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
			RadiusVisibility = (SelectedType == TargetType.Cone ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2Visibility");
			NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "RadiusVisibility");
		}
	}
}
