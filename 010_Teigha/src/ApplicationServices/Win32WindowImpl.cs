/*
 * Adapts a native window handle to Windows Forms' IWin32Window: the constructor stores the HWND
 * pointer as an IntPtr, and Handle returns that value unchanged.
 */
namespace Teigha.ApplicationServices
{
using Teigha.Runtime;
using System;

using System.Windows;
using System.Windows.Forms;

// Generic implementation of the System.Windows.Forms.IWin32Window interface.
internal class Win32WindowImpl : System.Windows.Forms.IWin32Window
{
  System.IntPtr m_pHandle;

  unsafe public Win32WindowImpl(HWND__* hWnd)
  {
    m_pHandle = new IntPtr(hWnd);
  }

  public virtual System.IntPtr Handle
  {
    get
    {
      return m_pHandle;
    }
  }
}

}
