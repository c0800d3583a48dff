/*
 * Adds GetDescription to enum values, which returns the value's name when its field has no
 * attributes, or otherwise the text of the first attribute read as a DescriptionAttribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Insight
{
    static class EnumExtensions
    {
        internal static string GetDescription(this System.Enum enumObj)
        {
            var fieldInfo = enumObj.GetType().GetField(enumObj.ToString());
            var attribArray = fieldInfo.GetCustomAttributes(false);

            if (attribArray.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                var attrib = attribArray[0] as DescriptionAttribute;
                return attrib.Description;
            }
        }
    }
}
