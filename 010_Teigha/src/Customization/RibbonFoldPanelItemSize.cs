/*
 * Three fold-panel item sizes for XML serialization, Small = 0 through Large = 2.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonFoldPanelItemSize
    {
        Small,
        Medium,
        Large
    }
}
