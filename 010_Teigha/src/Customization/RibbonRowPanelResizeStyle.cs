/*
 * Five row-panel resize styles for XML serialization, None = 0 to DoNotResize = 4.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonRowPanelResizeStyle
    {
        None,
        NeverHideText,
        NeverWrap,
        NeverShrink,
        DoNotResize
    }
}
