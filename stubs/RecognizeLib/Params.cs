// Stand-in for the outside recognition library RecognizeLib: the records the recognition engine
// hands to its tree (documents and stamp fields). Called members only.
namespace RecognizeLib
{
    /// <summary>One recognised document of a layout.</summary>
    public class DocumentParam
    {
        public string name = "";
        public long layoutId;
        public AreaInfo area;
        public int stampId;
        public double stampScale = 1;
        public double stampOffsetX;
        public double stampOffsetY;
        public long parentId;
        public byte state;
        public bool isRecognized;
        public bool isMain;
        public long dbId;
    }

    /// <summary>One recognised field of a stamp (name, text, where it was found).</summary>
    public class StampFieldParam
    {
        public string name = "";
        public string value = "";
        public AreaInfo area;
        public int stampId;
        public long layoutId;
        public long dbId;
    }
}
