/*
 * Holds a loose value together with its name, category, description, type and default, and adapts
 * it to a property grid: CustomPropertyDescriptor reads and writes the CustomProperty it wraps and
 * ignores the component passed in, so a descriptor always serves the same value.
 */
using System;
using System.ComponentModel;

namespace LogicPlugin
{
    /// <summary>
    /// A property of a document that is not a member of its class (a recognised stamp field and
    /// the like); the property grid shows it through CustomPropertyDescriptor.
    /// </summary>
    public class CustomProperty
    {
        /// <summary>
        /// Stays null until set, and while it is null the getter falls back to DefaultValue.
        /// </summary>
        private object value;

        public string Name { get; set; }
        public string Category { get; set; }
        public string Desc { get; set; }
        public bool ReadOnly { get; set; }
        public Type Type { get; set; }
        public object DefaultValue { get; set; }

        /// <summary>The value set, or DefaultValue while none is set.</summary>
        public object Value
        {
            // Setting null brings DefaultValue back, because the getter cannot tell an unset value
            // from null.
            get { return value ?? DefaultValue; }
            set { this.value = value; }
        }

        public CustomProperty()
        {
            // Type defaults to string; the descriptor also falls back to string if Type is later
            // set to null.
            Type = typeof(string);
        }

        public CustomProperty(CustomProperty _customProperty)
        {
            Name = _customProperty.Name;
            Category = _customProperty.Category;
            Desc = _customProperty.Desc;
            ReadOnly = _customProperty.ReadOnly;
            Type = _customProperty.Type;
            DefaultValue = _customProperty.DefaultValue;
            // Copies the backing field rather than Value, so a copy of an unset property stays
            // unset and still follows its DefaultValue.
            value = _customProperty.value;
        }
    }

    /// <summary>Describes a CustomProperty as a property of the component type to a property grid.</summary>
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        private readonly Type componentType;
        private readonly CustomProperty property;

        /// <summary>
        /// The attributes are built once from Category, Desc and ReadOnly; later changes to those
        /// two texts do not reach the grid, while IsReadOnly reads ReadOnly each time.
        /// </summary>
        public CustomPropertyDescriptor(Type _componentType, CustomProperty _customProperty)
            : base(_customProperty.Name, new Attribute[]
            {
                new CategoryAttribute(_customProperty.Category),
                new DescriptionAttribute(_customProperty.Desc),
                new ReadOnlyAttribute(_customProperty.ReadOnly),
            })
        {
            componentType = _componentType;
            property = _customProperty;
        }

        public override Type ComponentType { get { return componentType; } }
        public override bool IsReadOnly { get { return property.ReadOnly; } }
        public override Type PropertyType { get { return property.Type ?? typeof(string); } }

        public override object GetValue(object component)
        {
            return property.Value;
        }

        public override void SetValue(object component, object value)
        {
            property.Value = value;
            // Raises the descriptor's change notification so that handlers added through
            // AddValueChanged see the new value.
            OnValueChanged(component, EventArgs.Empty);
        }

        public override bool CanResetValue(object component)
        {
            // Reset is offered only for an editable property whose default differs from its value;
            // with DefaultValue "A1" and value "A2" it is offered, while a null value reads as
            // "A1" and is not.
            return !property.ReadOnly && property.DefaultValue != null && !Equals(property.Value, property.DefaultValue);
        }

        public override void ResetValue(object component)
        {
            SetValue(component, property.DefaultValue);
        }

        public override bool ShouldSerializeValue(object component)
        {
            // Always false, whatever the value holds.
            return false;
        }
    }
}
