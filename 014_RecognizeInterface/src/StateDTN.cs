namespace RecognizeInterface
{
    /// <summary>
    /// Состояние узла документа. The three check states come first and cycle 0..2 in the check
    /// box; the other names are the same three values seen from the publication (NOINFO/HASINFO/
    /// PARTINFO), from a main document's variants (None/Main) and from recognition
    /// (DTN_NOTRECOGNIZED/DTN_BAD_PARSED), so states copied as integers keep their meaning.
    /// </summary>
    public enum StateDTN
    {
        NoCheck = 0,
        CheckedColor = 1,
        CheckedMonochrome = 2,

        Unchecked = NoCheck,
        Excluded = CheckedMonochrome,

        NOINFO = NoCheck,
        HASINFO = CheckedColor,
        PARTINFO = CheckedMonochrome,

        None = NoCheck,
        Main = CheckedColor,

        DTN_NOTRECOGNIZED = NoCheck,
        DTN_BAD_PARSED = CheckedColor,
    }

    /// <summary>Вызывается после смены состояния узла документа.</summary>
    public delegate void ChangeState(DocumentTreeNode _documentTreeNode);

    /// <summary>Вид выделения документа; its assembly holds the tree's images.</summary>
    public enum MarkerType
    {
        Document = 0,
    }
}
