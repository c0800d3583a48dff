namespace Insight.UserInterface.Custom_Editors
{
	using Insight.Common.Units;
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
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
	public partial class ConcentrationLengthEditor : UserControl, ITypeEditor
	{
		/// <summary>
		/// The value property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(GasConcentrationLineIntegral), typeof(ConcentrationLengthEditor),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Gets or sets the current value property of the ConcentrationLengthEditor
		/// </summary>
		public GasConcentrationLineIntegral Value 
		{ 
			get
			{
				return (GasConcentrationLineIntegral)this.GetValue(ValueProperty);
			}
			
			set
			{
				this.SetValue(ValueProperty, value);
			}
		}

		public ConcentrationLengthEditor()
		{
			this.InitializeComponent();
		}

		private void doubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// The null checks keep the double casts from throwing when the box is first filled or
			// is cleared. A cleared box leaves Value unchanged.
			if (e.NewValue != null && this.Value != null && ((double?)e.OldValue ?? this.Value.Value) != (double)e.NewValue)
			{
				// The typed number replaces Value as a new GasConcentrationLineIntegral that keeps
				// the current unit.
				this.Value = new GasConcentrationLineIntegral((double)e.NewValue, this.Value.Unit);
			}
		}

		private void unitSelector_UnitChanged(object sender, EventArgs e)
		{
			// Before the property grid has bound a value, there is nothing to rebuild.
			if (this.Value != null)
			{
				// Value is replaced by a new instance built from the current one, so the change
				// goes out through the two-way binding.
				this.Value = new GasConcentrationLineIntegral(this.Value);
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
			BindingOperations.SetBinding(this, ConcentrationLengthEditor.ValueProperty, binding);
			return this;
		}

		private void ButtonSpinner_Spin(object sender, SpinEventArgs e)
		{
			ButtonSpinner spinner = (ButtonSpinner)sender;
			// Each spin step is plus or minus one in the value's own unit; for example, 12 becomes
			// 11 and the unit is kept.
			if (this.Value == null)
			{
				return;
			}

			if (e.Direction == SpinDirection.Increase)
			{
				this.Value = new GasConcentrationLineIntegral(this.Value.Value + 1, this.Value.Unit);
			}
			else
			{
				this.Value = new GasConcentrationLineIntegral(this.Value.Value - 1, this.Value.Unit);
			}
		}

		private void ConcentrationLengthEditorUC_Loaded(object sender, RoutedEventArgs e)
		{
			this.unitSelector.UnitChanged += this.unitSelector_UnitChanged;
		}
	}
}
