namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds event arguments for the Application.SystemVariableChanging event.
  /// </summary>
  public sealed class SystemVariableChangingEventArgs : System.EventArgs
  {
    private string m_name;

    /// <summary>
    /// Carries only the variable name. The pending value is not part of these arguments.
    /// </summary>
    internal SystemVariableChangingEventArgs(string name)
    {
      m_name = name;
    }

    /// <summary>
    /// Gets the name of the changing system variable.
    /// </summary>
    public string Name
    {
      get { return m_name; }
    }
  }
}
