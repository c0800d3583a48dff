namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments for the Document.BeginDocumentClose event.
  /// </summary>
  public sealed class DocumentBeginCloseEventArgs : System.EventArgs
  {
    private bool m_veto;

    /// <summary>
    /// User constructor.
    /// </summary>
    public DocumentBeginCloseEventArgs() 
    { 
      // Init the veto member variable.
      m_veto = false;
    }

    /// <summary>
    /// Sets the event veto state which allows or disallows
    /// the (potentially) pending application exit.
    /// </summary>
    public void Veto() 
    { 
      // The event handler has decided to veto the app exit.
      m_veto = true;
    }

    /// <summary>
    /// Internal, so handlers can veto but cannot read or reset the result. Once any handler calls
    /// Veto, no member clears it again.
    /// </summary>
    internal bool IsVetoed
    {
      get { return m_veto; }
    }
  }
}
