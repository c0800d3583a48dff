/*
 * Tab workspace behaviors for XML serialization, AddTabOnly = 0 through MergeOrAddTab = 2.
 */
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    public enum TabWorkspaceBehavior
    {
        AddTabOnly,
        MergeTabOnly,
        MergeOrAddTab
    }
}
