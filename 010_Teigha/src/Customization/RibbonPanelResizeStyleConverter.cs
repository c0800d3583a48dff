/*
 * A DropdownListConvert type converter for ribbon panel resize style. Conversion in either
 * direction returns null, whatever value, context, culture or destination type is passed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Teigha.Customization;

namespace Teigha.Customization
{
    public class RibbonPanelResizeStyleConverter : DropdownListConvert
    {
        public RibbonPanelResizeStyleConverter()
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
