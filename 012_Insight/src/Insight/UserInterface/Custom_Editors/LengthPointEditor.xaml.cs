namespace Insight.UserInterface.Custom_Editors
{
	using Insight.Common.Units;
	using Insight.Maths;
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Markup;
	using Xceed.Wpf.Toolkit;
	using Xceed.Wpf.Toolkit.PropertyGrid;
	using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

	/// <summary>
	///  Editor for units class in Xceed property grid
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", 
		MessageId = "Xceed.Wpf.Toolkit.PropertyGrid.Editors.TypeEditor`1.#ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem)", 
		Justification = "LS")]
	public partial class LengthPointEditor : UserControl, ITypeEditor, INotifyPropertyChanged
	{
		/// <summary>
		/// The value property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(LengthPoint), typeof(LengthPointEditor),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Gets or sets the current value property of the LengthPointEditor
		/// </summary>
		public LengthPoint Value 
		{ 
			get
			{
				return (LengthPoint)this.GetValue(ValueProperty);
			}
			
			set
			{
				this.SetValue(ValueProperty, value);
			}
		}

		public LengthPointEditor()
		{
			this.InitializeComponent();
		}

		private void doubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// The null checks keep the double casts from throwing when the box is first filled or
			// is cleared.
			if (e.NewValue != null && this.Value != null && ((double?)e.OldValue ?? this.Value.DisplayValue) != (double)e.NewValue)
			{
				// The box shows DisplayValue, so the typed number is in the selected unit and
				// passes through Units.ConvertToStandard before it is stored.
				var newValue = Units.ConvertToStandard((double)e.NewValue, this.Value.Unit);
				this.Value = new LengthPoint(newValue, this.Value.Unit);
			}
		}

		private void unitSelector_UnitChanged(object sender, EventArgs e)
		{
                if (this.Value != null)
                {
                    // A new LengthPoint with the same Value and Unit replaces the instance held by
                    // the bound property.
                    this.Value = new LengthPoint(this.Value.Value, this.Value.Unit);
                }
			
		}

		/// <summary>
		/// Resolves the actual editor control for this editor.
		/// </summary>
		/// <param name="propertyItem">The property item.</param>
		/// <returns>
		/// The actual editor control that this editor would like the PropertyItem to host.
		/// </returns>
		public FrameworkElement ResolveEditor(PropertyItem propertyItem)
		{
			// The data context for the value editor is the property item
			// and then create a binding with the property item's "Value"
			var binding = new Binding("Value")
			{
				// This editor wants a two way binding because the value could be changed
				// by the control
				Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
				Source = propertyItem
			};

			// Apply that binding to the content control 
			// so the editor's value goes into the actual property
			BindingOperations.SetBinding(this, LengthPointEditor.ValueProperty, binding);
			return this;
		}

		private void ButtonSpinner_Spin(object sender, SpinEventArgs e)
		{
			if (this.Value == null)
			{
				return;
			}

			if (e.Direction == SpinDirection.Increase)
			{
				// The step is added to the shown DisplayValue, so a shown 2.5 becomes 3.5 in the
				// same unit before conversion back.
				this.Value = new LengthPoint(Units.ConvertToStandard(this.Value.DisplayValue + 1, this.Value.Unit), this.Value.Unit);
			}
			else
			{
				this.Value = new LengthPoint(Units.ConvertToStandard(this.Value.DisplayValue - 1, this.Value.Unit), this.Value.Unit);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void lengthPointEditorUC_Loaded(object sender, RoutedEventArgs e)
		{
			this.unitSelector.UnitChanged += this.unitSelector_UnitChanged;
		}

		private void DoubleUpDown_KeyUp(object sender, KeyEventArgs e)
		{
			// Arrow stepping applies only to a visible editor that already holds a value.
			if (this.Visibility == Visibility.Visible && this.Value != null)
			{
				if (e.Key == Key.Up || e.Key == Key.Down)
				{
					double heightOffset = (e.Key == Key.Up) ? 1 : -1;
					
					double step = 0;
					// The two-key case is tested first, so Shift+Ctrl gives 0.01, Ctrl alone 0.1
					// and Shift alone 1. With no modifier, step stays 0 and the arrow key is left
					// to the box.
					if (NumericTextBox.HasModifier(ModifierKeys.Shift, ModifierKeys.Control))
					{
						step = 0.01;
					}
					else if (NumericTextBox.HasModifier(ModifierKeys.Control))
					{
						step = 0.1;
					}
					else if (NumericTextBox.HasModifier(ModifierKeys.Shift))
					{
						step = 1;
					}

					if (step > 0)
					{
						// For example, Ctrl+Down on a shown 5.0 stores the Units.ConvertToStandard
						// result for 4.9 in the current unit.
						this.Value = new LengthPoint(Units.ConvertToStandard(this.Value.DisplayValue + (heightOffset * step), this.Value.Unit), this.Value.Unit);	

						// Do not change focus 
						e.Handled = true;
					}
				}
			}		
		}
	}
}
