/*
 * A DropdownListConvert type converter for split button list style values. Conversion to or from a
 * value returns null in every case, whatever the context, culture or destination type.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Teigha.Customization;

namespace Teigha.Customization
{
    public class RibbonSplitButtonListStyleConverter : DropdownListConvert
    {
        public RibbonSplitButtonListStyleConverter()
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
