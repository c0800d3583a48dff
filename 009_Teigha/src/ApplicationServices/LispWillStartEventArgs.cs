namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments for the Application.LispWillStart event.
  /// </summary>
  public sealed class LispWillStartEventArgs : System.EventArgs
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public LispWillStartEventArgs()
    {
    }
  }
}
