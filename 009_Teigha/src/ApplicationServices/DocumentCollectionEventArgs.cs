namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments for the Collection.DocumentCreated event.
  /// </summary>
  public sealed class DocumentCollectionEventArgs : System.EventArgs
  {
    private Document m_document;

    /// <summary>
    /// Stored as passed, with no null check. Document returns this same instance.
    /// </summary>
    internal DocumentCollectionEventArgs(Document doc)
    {
      m_document = doc;
    }

    public Document Document 
    { 
      get { return m_document; } 
    }
  }
}
