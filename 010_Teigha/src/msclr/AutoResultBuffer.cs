/*
 * Scope owner for a ResultBuffer: it keeps the buffer given to the constructor and disposes it
 * when Dispose() is called. op_MemberSelection hands back the held buffer, and valid reports
 * whether one is held. Dispose(false) releases nothing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Teigha.DatabaseServices;

namespace msclr
{
  internal class AutoResultBuffer : IDisposable
  {
    private ResultBuffer m_handle;

    public AutoResultBuffer(ResultBuffer _ptr)
    {
      this.m_handle = _ptr;
    }

    [SpecialName]
    public ResultBuffer op_MemberSelection()
    {
      return this.m_handle;
    }

    /// <summary>
    /// m_handle is not cleared afterwards, so a second Dispose call disposes the same ResultBuffer
    /// again.
    /// </summary>
    private void ReleaseHandle()
    {
      if (this.m_handle != null)
      {
        IDisposable handle = this.m_handle;
        if (handle != null)
          handle.Dispose();
      }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    private bool valid()
    {
      return this.m_handle != null;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        ReleaseHandle();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
