/*
 * Wraps a native level-mask override object behind a handle and deletes that object on Dispose or
 * finalization when this wrapper owns it. The public constructor builds the native object from an
 * OdDgLevelMask and takes ownership, while the pointer constructor can adopt an existing object
 * without owning it. After each native call, any exception recorded during that call is rethrown.
 */
using System;

using System.Runtime.InteropServices;
using Teigha.Core;
namespace Teigha.TG
{
  public class OdDgLevelMask_over_3_3: IDisposable
  {
    private HandleRef swigCPtr;
    /// <summary>
    /// True only while this wrapper must delete the native object; Dispose clears it before
    /// deleting, so a repeated Dispose never deletes twice.
    /// </summary>
    protected bool swigCMemOwn;
    private object locker = new object();

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public OdDgLevelMask_over_3_3(IntPtr cPtr, bool cMemoryOwn)
    {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static HandleRef getCPtr(OdDgLevelMask_over_3_3 obj)
    {
      // A null wrapper becomes a zero pointer, so native calls receive a null object instead of
      // failing here.
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~OdDgLevelMask_over_3_3()
    {
      Dispose();
    }

    public virtual void Dispose()
    {
      if (swigCPtr.Handle != IntPtr.Zero)
      {
        if (swigCMemOwn)
        {
          lock (locker)
          {
            // Rechecked inside the lock so that Dispose and the finalizer cannot both delete the
            // same object.
            if (swigCPtr.Handle != IntPtr.Zero && swigCMemOwn)
            {
              swigCMemOwn = false;
              TG_DbPINVOKE.delete_OdDgLevelMask_over_3_3(swigCPtr);
            }
          }
          swigCMemOwn = false;
        }
        // The handle is zeroed even when not owned, so getCPtr on a disposed wrapper yields a zero
        // pointer.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }

    public OdDgLevelMask_over_3_3(OdDgLevelMask givenElement) : this(TG_DbPINVOKE.new_OdDgLevelMask_over_3_3(OdDgLevelMask.getCPtr(givenElement)), true)
    {
      // Native failures are stored as pending rather than thrown across the boundary, so this
      // check surfaces them as managed exceptions.
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    }

    public ushort getViewIndex()
    {
      ushort retVal = TG_DbPINVOKE.OdDgLevelMask_over_3_3_getViewIndex(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return retVal;
    }

    public void setViewIndex(ushort viewIndex)
    {
      TG_DbPINVOKE.OdDgLevelMask_over_3_3_setViewIndex(swigCPtr, viewIndex);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    }
  }
}
