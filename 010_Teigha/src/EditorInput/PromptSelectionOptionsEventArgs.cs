/*
 * Gives selection-prompt handlers the options passed at construction, plus a selection filter that
 * code in the same assembly may attach later through SetFilter. Filter returns null until
 * SetFilter is called. Each later call to SetFilter replaces the filter set before it.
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
  public class PromptSelectionOptionsEventArgs : EventArgs
  {
    private PromptSelectionOptions m_options;

    /// <summary>
    /// Not set by the constructor, so it stays null until SetFilter is called.
    /// </summary>
    private SelectionFilter m_filter;

    internal PromptSelectionOptionsEventArgs(PromptSelectionOptions options) {
      this.m_options = options;
    }

    /// <summary>
    /// Internal, so handlers outside the assembly can read Filter but cannot change it. Passing
    /// null clears a filter set earlier.
    /// </summary>
    internal void SetFilter(SelectionFilter filter) {
      this.m_filter = filter;
    }

    public PromptSelectionOptions Options {
      get {
        return this.m_options;
      }
    }

    public SelectionFilter Filter {
      get {
        return this.m_filter;
      }
    }
  }
}
