/*
 * Carries a PromptSelectionResult to event handlers. The internal constructor stores it once, and
 * Result returns that same reference to every handler.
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
  public class PromptSelectionResultEventArgs : EventArgs
  {
    /// <summary>
    /// Assigned only by the constructor, with no validation.
    /// </summary>
    private PromptSelectionResult m_result;

    internal PromptSelectionResultEventArgs(PromptSelectionResult result) {
      this.m_result = result;
    }

    public PromptSelectionResult Result {
      get {
        return this.m_result;
      }
    }
  }
}
