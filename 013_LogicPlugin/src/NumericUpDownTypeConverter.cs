/*
 * A property-grid type converter for integer properties marked with MinMaxAttribute. Incoming text
 * or values are parsed as decimal, clamped to the attribute's range, and converted back to the
 * property's own type. Outgoing values are converted to the property type or to the requested
 * target type.
 */
using System.ComponentModel;
using System.Globalization;

namespace LogicPlugin
{
    public class NumericUpDownTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        {
            return true;
        }
        /// <summary>
        /// Unparsable input becomes 1 before clamping. For example, with MinMax(0,300), "abc" gives
        /// 1, "500" gives 300 and "-7" gives 0.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            try
            {
                string svalue;
                if (!(value is string))
                {
                    // Values that are not strings are first converted to the property type, so
                    // they go through the same text parse and clamp as typed input.
                    svalue = System.Convert.ChangeType(value, context.PropertyDescriptor.PropertyType).ToString();
                }
                else
                {
                    svalue = value as string; 
                }

                decimal nvalue;
                if (!decimal.TryParse(svalue, out nvalue))
                {
                    nvalue = 1;
                }

                var attr = (MinMaxAttribute)context.PropertyDescriptor.Attributes[typeof(MinMaxAttribute)];
                if (attr != null)
                {
                    nvalue = attr.PutInRange(nvalue);
                }

                return System.Convert.ChangeType(nvalue, context.PropertyDescriptor.PropertyType);
            }
            catch
            {
                // Any exception during parsing, attribute lookup or conversion falls back to the
                // base TypeConverter.
                return base.ConvertFrom(context, culture, value);
            }
        }
        /// <summary>
        /// String output goes through the property type first, so the text matches that type's
        /// ToString form. Other targets use Convert.ChangeType, and any failure falls through to
        /// the base class.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
        {
            try
            {
                if (destinationType == typeof(string))
                {
                    return System.Convert.ChangeType(value, context.PropertyDescriptor.PropertyType).ToString();
                }
                else
                {
                    return System.Convert.ChangeType(value, destinationType);
                }
            }
            catch
            {
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
