namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments for the Application.DocumentDestroyed event.
  /// </summary>
  public sealed class DocumentDestroyedEventArgs : System.EventArgs
  {
    private string m_filename;

    /// <summary>
    /// The file name is kept exactly as passed, with no path normalisation or null check.
    /// </summary>
    internal DocumentDestroyedEventArgs(string filename)
    {
      m_filename = filename;
    }

    /// <summary>
    /// Gets the name of the file that is/will be closed/destroyed.
    /// </summary>
    public string FileName
    {
      get { return m_filename; }
    }
  }
}
