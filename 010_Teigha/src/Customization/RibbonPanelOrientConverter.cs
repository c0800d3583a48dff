/*
 * A DropdownListConvert type converter for ribbon panel orientation. ConvertTo and ConvertFrom
 * both return null for any value, context, culture or destination type.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Teigha.Customization
{
    public class RibbonPanelOrientConverter : DropdownListConvert
    {
        public RibbonPanelOrientConverter()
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
