/*
 * Carries the text a user typed during selection and lets a handler respond in one of two ways:
 * supply object ids through AddObjects, or report an error through SetErrorMessage. Each method
 * throws InvalidOperationException once the other has stored a non-null value.
 */
using System;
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
  public sealed class SelectionTextInputEventArgs : EventArgs
  {
    private ObjectId[] m_ids;

    private string m_input;

    private string m_msg;

    /// <summary>
    /// Reads the native null-terminated text into a managed string. Ids and message start as null.
    /// </summary>
    internal unsafe SelectionTextInputEventArgs(char* input) {
      this.m_input = new string(input);
    }

    /// <summary>
    /// The guard tests only for null, so after SetErrorMessage(null) this call still succeeds. A
    /// second call replaces the earlier ids.
    /// </summary>
    public void AddObjects(ObjectId[] ids) {
      if (this.m_msg != null)
        throw new InvalidOperationException();
      this.m_ids = ids;
    }

    /// <summary>
    /// Refused once non-null ids are stored. Repeated calls overwrite the message.
    /// </summary>
    public void SetErrorMessage(string errorMessage) {
      if (this.m_ids != null)
        throw new InvalidOperationException();
      this.m_msg = errorMessage;
    }

    public string Input {
      get {
        return this.m_input;
      }
    }
  }
}
