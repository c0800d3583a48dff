/*
 * Contextual tab display choices, marked XmlType so XML serialization writes them by member name.
 */
namespace Teigha.Customization
{
    using System.Xml.Serialization;

    [XmlType]
    public enum ContextualTabDisplayType
    {
        Full                 = 0,
        Merged               = 1,
        FullWithoutFocus     = 2
    }
}
