/*
 * Ribbon separator styles for XML serialization: Line = 0, Spacer = 1.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonSeparatorStyle
    {
        Line,
        Spacer
    }
}
