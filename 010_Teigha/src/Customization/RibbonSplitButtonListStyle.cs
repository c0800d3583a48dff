/*
 * Split-button list styles for XML serialization: Icon = 0, IconText = 1, Descriptive = 2.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonSplitButtonListStyle
    {
        Icon,
        IconText,
        Descriptive
    }
}
