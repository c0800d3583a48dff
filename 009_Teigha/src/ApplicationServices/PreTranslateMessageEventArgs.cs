using System.Security;
using System.Windows.Interop;

namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments for the Application.PreTranslateMessage event.
  /// </summary>
  public sealed class PreTranslateMessageEventArgs : System.EventArgs
  {
    private bool m_handled;
    private System.Windows.Interop.MSG m_message;

    /// <summary>
    /// Handled starts false for every message. MSG is a struct, so Message holds a copy of pMsg
    /// rather than a reference to it.
    /// </summary>
    internal PreTranslateMessageEventArgs(System.Windows.Interop.MSG pMsg)
    {
      Handled = false;
      Message = pMsg;
    }

    /// <summary>
    /// Gets or sets the handled state of the PreTranslateMessage event.
    /// </summary>
    public bool Handled
    {
      get { return m_handled; }
      set { m_handled = value; }
    }

    /// <summary>
    /// Gets the message that was read from the application's message queue.
    /// </summary>
    /// <remarks>
    /// This can be modified to control what the application does with the message next.
    /// For information on how to interpret or modify the message please refer to the 
    /// Platform SDK MSG structure of the WinUser.h header file and the online
    /// documentation for the Windows API function TranslateMessage.
    /// </remarks>
    public System.Windows.Interop.MSG Message 
    {
      get { return m_message; }
      // MSG is a value type, so a field of Message cannot be edited in place. Change a copy and
      // assign the whole MSG back here.
      set { m_message = value; }
    }
  }
}
