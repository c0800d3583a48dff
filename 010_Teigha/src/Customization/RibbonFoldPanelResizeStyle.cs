/*
 * Two fold-panel resize styles for XML serialization; None is the zero default.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonFoldPanelResizeStyle
    {
        None,
        DoNotResize
    }
}
