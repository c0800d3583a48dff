/*
 * DocumentLock ends its lock by calling _end when it is disposed. CmdParams is a small value type
 * that carries a command string and three flags: activation, wrap-up of an inactive document, and
 * echo.
 */
using System;

#pragma warning disable 1591

namespace Teigha.ApplicationServices
{
  /// <summary>
  /// The class used when the document is locked
  /// </summary>
  public sealed partial class DocumentLock : IDisposable
  {
    private Document m_pDoc;
    private bool m_bLockedByThis;
    /// <summary>
    /// Disposes
    /// </summary>
    /// <param name="disposing"></param>
    protected void Dispose(bool disposing)
    {
      // Only the explicit dispose path reaches _end, so a call with false does nothing.
      if (disposing)
      {
        _end();
      }
    }
    /// <summary>
    /// Disposes
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // This runs after _end, so if _end throws, the object is not yet marked as needing no
      // finalizer.
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// This is a mutable struct, so setting a property on a copy, such as one held in a local or a
  /// collection, leaves the original unchanged.
  /// </summary>
  internal struct CmdParams
  {
    private string m_command;

    private bool m_activate;

    private bool m_wrapUpInactiveDoc;

    private bool m_echoCommand;

    public CmdParams(string command,
                     bool activate,
                     bool wrapUpInactiveDoc,
                     bool echoCommand)
    {
      this.m_command = command;
      this.m_activate = activate;
      this.m_wrapUpInactiveDoc = wrapUpInactiveDoc;
      this.m_echoCommand = echoCommand;
    }

    public string Command
    {
      get
      {
        return m_command;
      }
      set
      {
        m_command = value;
      }
    }

    public bool Activate
    {
      get
      {
        return m_activate;
      }
      set
      {
        m_activate = value;
      }
    }

    public bool WrapUpInactiveDoc
    {
      get
      {
        return m_wrapUpInactiveDoc;
      }
      set
      {
        m_wrapUpInactiveDoc = value;
      }
    }

    public bool EchoCommand
    {
      get
      {
        return m_echoCommand;
      }
      set
      {
        m_echoCommand = value;
      }
    }
  }
}
