/*
 * Four gallery display modes, numbered 0 to 3 and marked for XML serialization.
 */
namespace Teigha.Customization
{
    using System.Xml.Serialization;

    [XmlType]
    public enum GalleryDisplayMode
    {
        Window              = 0,
        ComboBox            = 1,
        LargeButton         = 2,
        StandardButton      = 3
    }
}
