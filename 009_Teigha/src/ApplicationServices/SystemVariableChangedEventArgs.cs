namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds event arguments for the Application.SystemVariableChanged event.
  /// </summary>

  public sealed class SystemVariableChangedEventArgs : System.EventArgs
  {
    private bool m_changed;
    private string m_name;

    /// <summary>
    /// Changed is a separate flag, so a handler can receive a Name with Changed false. Test it
    /// before assuming the value now differs.
    /// </summary>
    internal SystemVariableChangedEventArgs(bool changed, string name)
    {
      m_changed = changed;
      m_name = name;
    }

    /// <summary>
    /// Gets a boolean indicating whether the value was changed or not.
    /// </summary>
    public bool Changed 
    {
      get { return m_changed; }
    }

    /// <summary>
    /// Gets the name of the system variable that changed.
    /// </summary>
    public string Name
    {
      get { return m_name; }
    }
  }
}
