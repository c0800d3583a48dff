namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments for the Application.DocumentActivationChanged event.
  /// </summary>
  public sealed class DocumentActivationChangedEventArgs : System.EventArgs
  {
    private bool m_newvalue;

    /// <summary>
    /// Internal constructor, so only this assembly raises the event. The value cannot change after
    /// construction.
    /// </summary>
    internal DocumentActivationChangedEventArgs(bool newvalue)
    {
      m_newvalue = newvalue;
    }

    /// <summary>
    /// Gets a boolean indicating the new activation state.
    /// </summary>
    public bool NewValue
    {
      get { return m_newvalue; }
    }
  }
}
