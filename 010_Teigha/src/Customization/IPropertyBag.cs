/*
 * Registers a member of an object as a property, with its type, category, description and default
 * value.
 */
namespace Teigha.Customization
{
    using System;

    public interface IPropertyBag
    {
        void AddProperty(object obj, string memberName, string name, Type type, string category, string description, Object defaultValue);
    }
}
