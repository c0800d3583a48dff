/*
 * A DropdownListConvert type converter for split button behavior values. ConvertTo and ConvertFrom
 * return null regardless of value, context, culture or destination type.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Teigha.Customization
{
    public class RibbonSplitButtonBehaviorConverter : DropdownListConvert
    {
        public RibbonSplitButtonBehaviorConverter()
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
