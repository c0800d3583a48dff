namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments for the Document.UnknownCommand event.
  /// </summary>
  public sealed class UnknownCommandEventArgs : System.EventArgs
  {
    private string m_globalcommandname;

    /// <summary>
    /// Only this assembly can create these arguments. The name is stored unchecked and may be null
    /// or empty as passed.
    /// </summary>
    internal UnknownCommandEventArgs(string globalcommandname)
    {
      m_globalcommandname = globalcommandname;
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
