/*
 * Ribbon panel resize styles for XML serialization; Default holds value 0.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonPanelResizeStyle
    {
        Default,
        NoCollapse,
        CollapseLast
    }
}
