/*
 * Reports the outcome of a drag to event handlers as a prompt status, the picked point and an
 * offset vector. All three are fixed when the object is built and exposed through read-only
 * properties. Only code in the same assembly can create one, because the constructor is internal.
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
  public class DraggingEndedEventArgs : EventArgs
  {
    /// <summary>
    /// This field and the two below are assigned only in the constructor, and no member changes
    /// them later.
    /// </summary>
    private PromptStatus m_Status;

    private Point3d m_PickPt;

    private Vector3d m_Offset;

    /// <summary>
    /// The arguments are stored in the same order as the properties that return them: status, pick
    /// point, offset.
    /// </summary>
    internal DraggingEndedEventArgs(PromptStatus status, Point3d PickPt, Vector3d offset) {
      this.m_Status = status;
      this.m_PickPt = PickPt;
      this.m_Offset = offset;
    }

    public PromptStatus Status {
      get {
        return this.m_Status;
      }
    }

    public Point3d PickPoint {
      get {
        return this.m_PickPt;
      }
    }

    public Vector3d Offset {
      get {
        return this.m_Offset;
      }
    }
  }
}
