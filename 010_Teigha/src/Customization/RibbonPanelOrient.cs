/*
 * Ribbon panel placement for XML serialization: Docked = 0, Floating = 1.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonPanelOrient
    {
        Docked,
        Floating
    }
}
