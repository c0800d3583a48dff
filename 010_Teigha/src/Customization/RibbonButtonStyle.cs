/*
 * Five ribbon button layouts, marked [XmlType] for XML serialization, valued 0 to 4 in listed
 * order.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonButtonStyle
    {
        LargeWithText,
        LargeWithHorizontalText,
        SmallWithText,
        SmallWithoutText,
        LargeWithoutText
    }
}
