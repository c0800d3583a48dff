/*
 * Toolbar positions for XML serialization numbered from 1, so default value 0 names no member.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum ToolbarOrient
    {
        floating = 1,
        top = 2,
        bottom = 3,
        left = 4,
        right = 5
    }
}
