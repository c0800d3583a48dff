/*
 * Disposal for an editor user-interaction object that holds a raw pointer to a native
 * CFxUserIOInteraction. Dispose() runs cleanup through OnDispose and then suppresses finalization.
 * Dispose(false) does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Teigha.Runtime;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
  using msclr;
  using Teigha.Windows;
  using Teigha.Colors;
  using Teigha.EditorServices;

  //C++/CLI: Class EditorUserInteraction
  public sealed partial class EditorUserInteraction : IDisposable
  {
    internal unsafe CFxUserIOInteraction *m_pUserIOInteraction;
    protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        OnDispose();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
