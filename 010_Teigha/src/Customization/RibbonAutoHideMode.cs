/*
 * Ribbon auto-hide modes, with None as 0, marked for XML serialization by member name.
 */
namespace Teigha.Customization
{
    using System.Xml.Serialization;

    [XmlType]
    public enum RibbonAutoHideMode
    {
        None             = 0,
        HidePanelBar     = 1,
        HidePanel        = 2,
        TruncatePanelBar = 3
    }
}
