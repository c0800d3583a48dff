/*
 * Five split-button behaviors for XML serialization, valued in listed order from DropDownFollow =
 * 0.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum RibbonSplitButtonBehavior
    {
        DropDownFollow,
        DropDownNoFollow,
        SplitFollow,
        SplitNoFollow,
        SplitFollowStaticText
    }
}
