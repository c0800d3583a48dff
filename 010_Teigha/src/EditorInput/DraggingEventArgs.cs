/*
 * Holds the prompt text for a drag event, taken either from a managed string or, inside the same
 * assembly, from a native character pointer. Prompt returns the stored text unchanged.
 */
using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using Teigha.Runtime;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.DatabaseServices;
using Teigha.DatabaseServices.TransactionManager;
using Teigha.Colors;
using Teigha.ApplicationServices;
using FLT = System.Single;
using WORD = System.UInt16;
using DWORD = System.UInt32;
using UINT = System.UInt32;
using INT32 = System.Int32;
using UINT32 = System.UInt32;
using LONG = System.Int32;
using INT64 = System.Int64;
using BYTE = System.Byte;
using DWORDLONG = System.UInt64;
using HANDLE = System.IntPtr;
using Gs;

namespace Teigha.EditorInput
{
  public class DraggingEventArgs : EventArgs
  {
    private string m_prompt;

    public DraggingEventArgs(string prompt) {
      this.m_prompt = prompt;
    }

    /// <summary>
    /// new string(char*) reads UTF-16 characters up to the first null character, so the pointer
    /// must address a null-terminated buffer. The resulting string no longer depends on that
    /// buffer.
    /// </summary>
    internal unsafe DraggingEventArgs(char* prompt) {
      this.m_prompt = new string(prompt);
    }

    public string Prompt {
      get {
        return this.m_prompt;
      }
    }
  }
}
