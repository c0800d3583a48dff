// Stand-in for Xceed's WPF toolkit (Xceed.Wpf.Toolkit): the property grid, its attributes and
// editors, the spinner controls and the expander. Plain controls that hold what callers set.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// These controls only hold what is set on them: unlike the toolkit, nothing here spins values,
    /// builds property items or edits them.
    /// </summary>
    public enum SpinDirection { Increase, Decrease }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinDirection Direction { get; }
        public SpinEventArgs(SpinDirection direction) { Direction = direction; }
    }

    /// <summary>Wraps a content control and raises Spin for its up/down buttons.</summary>
    public class ButtonSpinner : ContentControl
    {
        /// <summary>
        /// Never raised here; the toolkit raises it when the up or down button is pressed.
        /// </summary>
        public event EventHandler<SpinEventArgs> Spin;
    }

    public class DoubleUpDown : Control
    {
        /// <summary>
        /// Only Value exists here, with no Increment, Minimum or Maximum, so there is no stepping
        /// or clamping as in the toolkit.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DoubleUpDown)d).ValueChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue))));
        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public bool ShowButtonSpinner { get; set; } = true;
        public event RoutedPropertyChangedEventHandler<object> ValueChanged;
    }

    public class Expander : System.Windows.Controls.Expander { }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>One property of the grid's selected object.</summary>
    public class PropertyItem : Control
    {
        public bool IsReadOnly { get; set; }
        public object Value { get; set; }
        public string DisplayName { get; set; }
    }

    public class PropertyValueChangedEventArgs : RoutedEventArgs
    {
        public object OldValue { get; }
        public object NewValue { get; }
        public PropertyValueChangedEventArgs(RoutedEvent routedEvent, object source, object oldValue, object newValue) : base(routedEvent, source) { OldValue = oldValue; NewValue = newValue; }
    }

    public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

    /// <summary>Shows the public properties of SelectedObject for editing; here it only holds its settings.</summary>
    public class PropertyGrid : Control
    {
        /// <summary>
        /// No PropertyItem is built from SelectedObject and neither routed event is ever raised
        /// here; the toolkit's grid lists the object's properties and raises these events on edits
        /// and selection.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGrid));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(PropertyGrid));
        public static readonly RoutedEvent PropertyValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(PropertyValueChanged), RoutingStrategy.Bubble, typeof(PropertyValueChangedEventHandler), typeof(PropertyGrid));
        public static readonly RoutedEvent SelectedPropertyItemChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectedPropertyItemChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<PropertyItem>), typeof(PropertyGrid));
        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool ShowSearchBox { get; set; } = true;
        public bool ShowSortOptions { get; set; } = true;
        public bool ShowTitle { get; set; } = true;
        public event PropertyValueChangedEventHandler PropertyValueChanged { add => AddHandler(PropertyValueChangedEvent, value); remove => RemoveHandler(PropertyValueChangedEvent, value); }
        public event RoutedPropertyChangedEventHandler<PropertyItem> SelectedPropertyItemChanged { add => AddHandler(SelectedPropertyItemChangedEvent, value); remove => RemoveHandler(SelectedPropertyItemChangedEvent, value); }
        /// <summary>Reads the selected object's properties again: the grid holds no copy of them, so
        /// only a redraw is asked for.</summary>
        public void Update() { InvalidateVisual(); }
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class PropertyOrderAttribute : Attribute
    {
        public int Order { get; }
        public PropertyOrderAttribute(int order) { Order = order; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class ExpandableObjectAttribute : Attribute { }

    /// <summary>Names the IItemsSource type whose values a property's drop-down offers.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Enum)]
    public class ItemsSourceAttribute : Attribute
    {
        public Type Type { get; }
        public ItemsSourceAttribute(Type type) { Type = type; }
    }

    public interface IItemsSource { ItemCollection GetValues(); }

    public class Item
    {
        public string DisplayName { get; set; }
        public object Value { get; set; }
    }

    public class ItemCollection : List<Item>
    {
        public void Add(object value, string displayName) => Add(new Item { Value = value, DisplayName = displayName });
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor { FrameworkElement ResolveEditor(PropertyItem propertyItem); }

    /// <summary>Editor built on a control of type T, bound to the property item's value.</summary>
    public abstract class TypeEditor<T> : ITypeEditor where T : FrameworkElement, new()
    {
        protected T Editor { get; set; }
        protected DependencyProperty ValueProperty { get; set; }
        public virtual FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            Editor = CreateEditor();
            SetValueDependencyProperty();
            SetControlProperties(propertyItem);
            ResolveValueBinding(propertyItem);
            return Editor;
        }
        protected virtual T CreateEditor() => new T();
        protected virtual void SetValueDependencyProperty() { }
        protected virtual void SetControlProperties(PropertyItem propertyItem) { }
        /// <summary>
        /// Binds nothing here, so the editor is not tied to the item's Value; the toolkit binds the
        /// editor's value property to it.
        /// </summary>
        protected virtual void ResolveValueBinding(PropertyItem propertyItem) { }
    }
}
