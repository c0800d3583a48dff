// Stand-in for the editable-attribute record of the outside steel CAM library (AC.StruCam): one
// header field of an NC file, where it sits (file line) and its value, old and new.
namespace AC.StruCam
{
    public class StruMISAttribute
    {
        public enum AttributeType
        {
            ContractName, Drawing, Mark, MarkItem, Grade, Quantity, ItemName,
            ScribeText, ScribeXLocation, ScribeYLocation, Unknown
        }

        public StruMISAttribute(AttributeType type, int location, string data) : this(type, location, data, data)
        {
        }

        public StruMISAttribute(AttributeType type, int location, string data, string newData)
        {
            Type = type;
            Location = location;
            Data = data;
            NewData = newData;
        }

        public AttributeType Type { get; set; }
        public int Location { get; set; }
        public string Data { get; set; }
        public string NewData { get; set; }
    }
}
