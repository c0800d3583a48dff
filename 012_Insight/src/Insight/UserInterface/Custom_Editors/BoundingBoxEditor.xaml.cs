namespace Insight.UserInterface.Custom_Editors
{
	using Insight.Maths;
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Markup;
	using Xceed.Wpf.Toolkit.PropertyGrid;
	using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

	/// <summary>
	///  Editor for bounding box class in Xceed property grid
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", 
		MessageId = "Xceed.Wpf.Toolkit.PropertyGrid.Editors.TypeEditor`1.#ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem)", 
		Justification = "LS")]
	public partial class BoundingBoxEditor : UserControl, ITypeEditor, INotifyPropertyChanged
	{
		/// <summary>
		/// The value property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(BoundingBox), typeof(BoundingBoxEditor),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Store the preview value as seen by the editor while it's open and
		/// the value property has not been bound back to it yet. This is to
		/// see live updates as the user enters values in the preview controls
		/// and causes the 3d view to visually update the picks.
		/// </summary>
		public LengthPoint3D PreviewValuePoint1 { get; set; }

		/// <summary>
		/// Store the preview value as seen by the editor while it's open and
		/// the value property has not been bound back to it yet. This is to
		/// see live updates as the user enters values in the preview controls
		/// and causes the 3d view to visually update the picks.
		/// </summary>
		public LengthPoint3D PreviewValuePoint2 { get; set; }

		/// <summary>
		/// Whether we are in a pick mode where some other ui element has a PointPicker active on this editor.
		/// </summary>
		private bool inPickMode;

		/// <summary>
		/// Whether the mouse is currently inside the popup region.
		/// </summary>
		private bool mouseInPopup;

		/// <summary>
		/// Whether the mouse is currently over the dropdown button.
		/// </summary>
		private bool mouseOverToggleButton;

		/// <summary>
		/// Editor for a BoundingBox. The popup edits two preview corners and writes Value only on
		/// Apply or Enter.
		/// </summary>
		public BoundingBoxEditor()
		{
			this.InitializeComponent();
			// KeyDown bubbles, so Enter pressed in a child control that leaves the key unhandled
			// ends up here.
			this.KeyDown += this.LengthPoint3DEditor_KeyDown;
		}

		/// <summary>
		/// React to the enter key being pressed in any of the child controls by behaving like we had clicked the
		/// Apply button.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void LengthPoint3DEditor_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter does nothing while the popup is closed.
			if (this.popup.IsOpen && e.Key == Key.Return)
			{
				this.coordinateGroup_PointConfirmed(this, new EventArgs());
			}
		}

		/// <summary>
		/// Handle click events anywhere in the app so when the editor is
		/// open but something else in the application is clicked we just
		/// close the popup
		/// </summary>
		/// <param name="sender">Sender for the event</param>
		/// <param name="e">Arguments for the event</param>
		private void Singleton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// A click on the toggle button is left to the button, because unchecking here first
			// would let the button's own click check it again and reopen the popup. Clicks inside
			// the popup, or made while a pick is running, also leave it open.
			if (!this.mouseInPopup && !this.inPickMode && !this.mouseOverToggleButton)
			{
				this.openEditorButton.IsChecked = false;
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
			BindingOperations.SetBinding(this, BoundingBoxEditor.ValueProperty, binding);
			// The editor itself is the hosted control, so a second call replaces the Value binding
			// with one to the new item.
			return this;
		}

		/// <summary>
		/// Respond to the start of a pick operation in the picktool - this could be from the x coordinate picker, the y
		/// coordinate, or the z coordinate picker.
		/// </summary>
		/// <param name="sender">sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void pickTool_Start(object sender, EventArgs e)
		{
			// While this is set, outside clicks no longer close the popup, so a point can be
			// picked elsewhere in the window.
			this.inPickMode = true;
		}

		/// <summary>
		/// React to the completion of a pick operation in the picktool - this could be from the x coordinate picker, the y
		/// coordinate, or the z coordinate picker.
		/// </summary>
		/// <param name="sender">sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void pickTool_Complete(object sender, EventArgs e)
		{
			this.inPickMode = false;
		}

		/// <summary>
		/// Respond to the mouse leaving the popup, and remember it so we don't close
		/// the popup when the user clicks elsewhere.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void popup_MouseLeave(object sender, MouseEventArgs e)
		{
			this.mouseInPopup = false;
		}

		/// <summary>
		/// Respond to the mouse entering the popup, and remember it so we don't close
		/// the popup when the user clicks elsewhere.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void popup_MouseEnter(object sender, MouseEventArgs e)
		{
			this.mouseInPopup = true;
		}

		/// <summary>
		/// Respond to the mouse entering the dropdown button, so we can tell later whether
		/// a single click should drop the popup.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void openEditorButton_MouseEnter(object sender, MouseEventArgs e)
		{
			this.mouseOverToggleButton = true;
		}

		/// <summary>
		/// Respond to the mouse leaving the dropdown button, so we can tell later whether
		/// a single click should drop the popup.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void openEditorButton_MouseLeave(object sender, MouseEventArgs e)
		{
			this.mouseOverToggleButton = false;
		}

		/// <summary>
		/// Register a mouse event handler on the main window so we can close the popup when the user
		/// clicks elsewhere.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void popup_Opened(object sender, EventArgs e)
		{
			// StaysOpen is true, so the popup never closes by itself. This main-window handler is
			// what closes it on an outside click.
			Application.Current.MainWindow.PreviewMouseDown += this.Singleton_PreviewMouseDown;
			// Value must hold a BoundingBox when the popup opens. The previews are new
			// LengthPoint3D objects built from its corners, so edits in the popup leave the bound
			// box as it was until Apply.
			this.PreviewValuePoint1 = new LengthPoint3D(((BoundingBox)this.GetValue(ValueProperty)).MinPoint);
			this.PreviewValuePoint2 = new LengthPoint3D(((BoundingBox)this.GetValue(ValueProperty)).MaxPoint);
			// The preview properties are plain auto-properties, so the popup bindings only see the
			// new corners through these notifications.
			NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "PreviewValuePoint1");
			NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, "PreviewValuePoint2");
		}

		/// <summary>
		/// Remove the mouse handler from the main window, not doing so will cause it to be collected but remain
		/// open forever because of the handler.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void popup_Closed(object sender, EventArgs e)
		{
			// Opened adds one subscription and Closed removes it, so the main window stops
			// referencing this editor once the popup shuts.
			Application.Current.MainWindow.PreviewMouseDown -= this.Singleton_PreviewMouseDown;
		}

		/// <summary>
		/// React to the apply button by committing the current preview value to the underlying property.
		/// </summary>
		/// <param name="sender">sender of the event.</param>
		/// <param name="e">Arguments for the event.</param>
		private void coordinateGroup_PointConfirmed(object sender, EventArgs e)
		{
			// The value is written before the button is unchecked, with PreviewValuePoint1 as the
			// min argument and PreviewValuePoint2 as the max.
			this.SetValue(ValueProperty, new BoundingBox(this.PreviewValuePoint1, this.PreviewValuePoint2));
			// Unchecking closes the popup through its IsOpen binding, which in turn runs
			// popup_Closed.
			this.openEditorButton.IsChecked = false;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
