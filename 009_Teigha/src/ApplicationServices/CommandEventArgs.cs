namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments the Document.CommandCancelled, 
  /// Document.CommandEnded, Document.CommandFailed and Document.CommandWillStart events.
  /// </summary>


  public sealed class CommandEventArgs : System.EventArgs
  {
    private string m_globalcommandname;

    /// <summary>
    /// The name is stored as given, with no null or empty check.
    /// </summary>
    internal CommandEventArgs(string globalcommandname)
    {
      m_globalcommandname = globalcommandname;
    }

    /// <summary>
    /// With this constructor GlobalCommandName stays null, so handlers must allow for a missing
    /// command name.
    /// </summary>
    internal CommandEventArgs()
    {
    }

  /// <summary>
  /// Gets the global name of the currently running command when the event fired.
  /// </summary>
  /// <value>name of currently running command</value>
  public string GlobalCommandName
  {
      get { return m_globalcommandname; }
  }
  }
}
