/*
 * A DropdownListConvert type converter for ribbon separator style. Both ConvertTo and ConvertFrom
 * return null for every input and destination type.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Teigha.Customization
{
    public class RibbonSeparatorStyleConverter : DropdownListConvert
    {
        public RibbonSeparatorStyleConverter()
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
