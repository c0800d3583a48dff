/*
 * Toolbar visibility for XML serialization: hide = 0 is the default, show = 1.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum ToolbarVisible
    {
        hide,
        show
    }
}
