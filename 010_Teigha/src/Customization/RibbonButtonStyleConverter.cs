using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Teigha.Customization
{
    public abstract class DropdownListConvert : TypeConverter
    {
        /// <summary>
        /// Initialize instance
        /// </summary>
        public DropdownListConvert()
        {
        }

        /// <summary>
        /// Gets a value indicating whether this converter supports a standard set of values that can be
        /// picked from a list using a specified context.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a format context.
        /// </param>
        /// <returns>
        /// A value of the bool data type.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Returning false means property grids show no drop-down list of standard values.
            return false;
        }

        /// <summary>
        /// Gets a collection of standard values for the data type this validator is designed for when
        /// provided with a format context.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a format context that can be used to extract
        /// additional information about the environment from which this converter is
        /// invoked. This parameter or properties of this parameter can be null.
        /// </param>
        /// <returns>
        /// A System.ComponentModel.TypeConverter.StandardValuesCollection that holds a standard set of valid values,
        /// or null if the data type does not support a standard set of values.
        /// </returns>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return null;
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this
        /// converter, using the specified context.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a format context that can be used to extract
        /// additional information about the environment from which this converter is
        /// invoked. This parameter or properties of this parameter can be null.
        /// </param>
        /// <param name="sourceType">A System.Type that represents the type you want to convert from.</param>
        /// <returns>
        /// A value of the bool data type.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Returning false means no source type is accepted for conversion.
            return false;
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and
        /// culture information.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a format context that can be used to
        /// extract additional information about the environment from which this converter is invoked. This
        /// parameter or properties of this parameter can be null.
        /// </param>
        /// <param name="culture">
        /// The System.Globalization.CultureInfo to use as the current culture.
        /// </param>
        /// <param name="value">
        /// The value to convert
        /// </param>
        /// <returns>
        /// A System.Object that represents the converted value.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return null;
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and
        /// culture information.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a format context that can be used to
        /// extract additional information about the environment from which this converter
        /// is invoked. This parameter or properties of this parameter can be null.
        /// </param>
        /// <param name="culture">The System.Globalization.CultureInfo to use as the current culture.</param>
        /// <param name="value">The System.Object to convert.</param>
        /// <param name="destinationType">
        /// The System.Type to convert the value parameter to.
        /// </param>
        /// <returns>
        /// An System.Object that represents the converted value.
        /// </returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return null;
        }
    }

    /// <summary>
    /// The RibbonButtonStyleConverter class is a custom enumeration converter that 
    /// converts the RibbonButtonStyle class from an index value to an element.
    /// </summary>
    public class RibbonButtonStyleConverter : DropdownListConvert
    {
        public RibbonButtonStyleConverter()
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return null;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return null;
        }
    }
}
