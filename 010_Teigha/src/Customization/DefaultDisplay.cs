/*
 * Whether to add an item to a workspace by default, with both values marked for XML serialization.
 */
namespace Teigha.Customization
{
    using System.Xml.Serialization;

    [XmlType]
    public enum DefaultDisplay
    {
        DoNotAddToWorkspace  = 0,
        AddToWorkspace       = 1
    }
}
