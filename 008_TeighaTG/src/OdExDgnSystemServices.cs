/*
 * Wraps a native system-services object so managed code can call its file queries, and so a
 * managed subclass can override them and have native code call back into the overrides.
 * Construction creates the native object and hands ownership to the current memory transaction if
 * one is active. It then wires callback delegates for every method a subclass overrides. Each
 * public virtual method uses SwigDerivedClassHasMethod to choose between the explicit and the
 * ordinary native entry point. Native code calls back through the stored delegates, whose private
 * handlers convert pointers and enums and forward to the virtual methods. A pending native
 * exception is rethrown after each native call.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class OdExDgnSystemServices : Teigha.Core.OdRxSystemServices {
  /// <summary>
  /// Native pointer paired with this wrapper, so the wrapper stays reachable while a call that
  /// passes it is running. It is reset to a zero handle once disposed.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// Wraps an existing native pointer. The base class receives the pointer converted to the base
  /// type, and cMemoryOwn decides whether Dispose deletes the native object.
  /// </summary>
  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  public OdExDgnSystemServices(IntPtr cPtr, bool cMemoryOwn) : base(TG_DbPINVOKE.OdExDgnSystemServices_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Returns a zero handle for null, so native calls receive a null pointer instead of the wrapper
  /// throwing.
  /// </summary>
  [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  public static HandleRef getCPtr(OdExDgnSystemServices obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer goes through the same Dispose path, so an undisposed owning wrapper still
  /// deletes its native object when collected.
  /// </summary>
  ~OdExDgnSystemServices() {
    Dispose();
  }

  /// <summary>
  /// Deletes the native object only when this wrapper owns it. Once the handle is zero, later calls
  /// skip straight to the base Dispose.
  /// </summary>
  public override void Dispose() {
    if (swigCPtr.Handle != IntPtr.Zero) {
      if (swigCMemOwn) {
        lock(locker) {
          // Both conditions are checked again under the lock, so two threads disposing the same
          // wrapper delete the native object only once.
          if (swigCPtr.Handle != IntPtr.Zero && swigCMemOwn) {
            swigCMemOwn = false;
            TG_DbPINVOKE.delete_OdExDgnSystemServices(swigCPtr);
          }
        }
        swigCMemOwn = false;
      }
      // Zeroing the handle makes getCPtr hand out a null pointer from now on.
      swigCPtr = new HandleRef(null, IntPtr.Zero);
    }
    GC.SuppressFinalize(this);
    base.Dispose();
  }

  /// <summary>
  /// The new wrapper owns the native object only when no memory transaction is active. Otherwise a
  /// second, owning wrapper is given to the transaction, and this one only borrows the pointer, so
  /// deletion happens when the transaction is done with it.
  /// </summary>
  public OdExDgnSystemServices() : this(TG_DbPINVOKE.new_OdExDgnSystemServices(), Teigha.Core.MemoryManager.GetMemoryManager().GetCurrentTransaction() == null) {
    Teigha.Core.MemoryTransaction mTrans = Teigha.Core.MemoryManager.GetMemoryManager().GetCurrentTransaction();
    if (mTrans != null) mTrans.AddObject(new OdExDgnSystemServices(swigCPtr.Handle, true));
    // Throws before callbacks are connected, so a failed native construction never wires
    // delegates.
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    SwigDirectorConnect();
  }

/// <summary>
/// When a subclass overrides isA, the explicit entry point is used. The ordinary one could dispatch
/// through the callback back into that same override. The returned class wrapper is created without
/// ownership.
/// </summary>
public virtual Teigha.Core.OdRxClass isA() {
  Teigha.Core.OdRxClass ret = (Teigha.Core.OdRxClass)Teigha.Core.Helpers.odrxCreateObjectInternal(SwigDerivedClassHasMethod("isA", swigMethodTypes1) ? TG_DbPINVOKE.OdExDgnSystemServices_isASwigExplicitOdExDgnSystemServices(swigCPtr) : TG_DbPINVOKE.OdExDgnSystemServices_isA(swigCPtr), false);
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

/// <summary>
/// If a transaction is active, an owning wrapper goes to the transaction and the caller gets a
/// non-owning one, so the stream lives as long as the transaction holds it. Without a transaction,
/// the caller's wrapper owns the stream and frees it on disposal. Enum arguments cross to native
/// code as ints.
/// </summary>
public virtual Teigha.Core.OdStreamBuf createFile(string filename, Teigha.Core.FileAccessMode accessMode, Teigha.Core.FileShareMode shareMode, Teigha.Core.FileCreationDisposition creationDisposition) {
  Teigha.Core.MemoryManager mm____ = Teigha.Core.MemoryManager.GetMemoryManager();
  Teigha.Core.MemoryTransaction txn____ = mm____.GetCurrentTransaction();
  IntPtr cPtr = SwigDerivedClassHasMethod("createFile", swigMethodTypes2) ? TG_DbPINVOKE.OdExDgnSystemServices_createFileSwigExplicitOdExDgnSystemServices__SWIG_0(swigCPtr, filename, (int)accessMode, (int)shareMode, (int)creationDisposition) : TG_DbPINVOKE.OdExDgnSystemServices_createFile__SWIG_0(swigCPtr, filename, (int)accessMode, (int)shareMode, (int)creationDisposition);
  Teigha.Core.OdStreamBuf ret = null;
  if (txn____ != null) {
    // Registered first so the transaction holds the owning reference before the borrowed one is
    // returned.
    txn____.AddObject((Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, true));
    ret = (Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, false);
  } else {
    ret = (Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, true);
  }
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

/// <summary>
/// Same ownership handling as the four-argument overload, with the creation disposition left to
/// native code.
/// </summary>
public virtual Teigha.Core.OdStreamBuf createFile(string filename, Teigha.Core.FileAccessMode accessMode, Teigha.Core.FileShareMode shareMode) {
  Teigha.Core.MemoryManager mm____ = Teigha.Core.MemoryManager.GetMemoryManager();
  Teigha.Core.MemoryTransaction txn____ = mm____.GetCurrentTransaction();
  IntPtr cPtr = SwigDerivedClassHasMethod("createFile", swigMethodTypes3) ? TG_DbPINVOKE.OdExDgnSystemServices_createFileSwigExplicitOdExDgnSystemServices__SWIG_1(swigCPtr, filename, (int)accessMode, (int)shareMode) : TG_DbPINVOKE.OdExDgnSystemServices_createFile__SWIG_1(swigCPtr, filename, (int)accessMode, (int)shareMode);
  Teigha.Core.OdStreamBuf ret = null;
  if (txn____ != null) {
    txn____.AddObject((Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, true));
    ret = (Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, false);
  } else {
    ret = (Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, true);
  }
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

/// <summary>
/// Same ownership handling as the other overloads, passing only the name and access mode.
/// </summary>
public virtual Teigha.Core.OdStreamBuf createFile(string filename, Teigha.Core.FileAccessMode accessMode) {
  Teigha.Core.MemoryManager mm____ = Teigha.Core.MemoryManager.GetMemoryManager();
  Teigha.Core.MemoryTransaction txn____ = mm____.GetCurrentTransaction();
  IntPtr cPtr = SwigDerivedClassHasMethod("createFile", swigMethodTypes4) ? TG_DbPINVOKE.OdExDgnSystemServices_createFileSwigExplicitOdExDgnSystemServices__SWIG_2(swigCPtr, filename, (int)accessMode) : TG_DbPINVOKE.OdExDgnSystemServices_createFile__SWIG_2(swigCPtr, filename, (int)accessMode);
  Teigha.Core.OdStreamBuf ret = null;
  if (txn____ != null) {
    txn____.AddObject((Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, true));
    ret = (Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, false);
  } else {
    ret = (Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, true);
  }
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

/// <summary>
/// Same ownership handling as the other overloads, passing only the file name.
/// </summary>
public virtual Teigha.Core.OdStreamBuf createFile(string filename) {
  Teigha.Core.MemoryManager mm____ = Teigha.Core.MemoryManager.GetMemoryManager();
  Teigha.Core.MemoryTransaction txn____ = mm____.GetCurrentTransaction();
  IntPtr cPtr = SwigDerivedClassHasMethod("createFile", swigMethodTypes5) ? TG_DbPINVOKE.OdExDgnSystemServices_createFileSwigExplicitOdExDgnSystemServices__SWIG_3(swigCPtr, filename) : TG_DbPINVOKE.OdExDgnSystemServices_createFile__SWIG_3(swigCPtr, filename);
  Teigha.Core.OdStreamBuf ret = null;
  if (txn____ != null) {
    txn____.AddObject((Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, true));
    ret = (Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, false);
  } else {
    ret = (Teigha.Core.OdStreamBuf)Teigha.Core.Helpers.odrxCreateObjectInternal(cPtr, true);
  }
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

/// <summary>
/// Unlike createFile, accessMode is a plain int here and is passed through unchanged.
/// </summary>
public virtual bool accessFile(string filename, int accessMode) {
  bool ret = SwigDerivedClassHasMethod("accessFile", swigMethodTypes6) ? TG_DbPINVOKE.OdExDgnSystemServices_accessFileSwigExplicitOdExDgnSystemServices(swigCPtr, filename, accessMode) : TG_DbPINVOKE.OdExDgnSystemServices_accessFile(swigCPtr, filename, accessMode);
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

/// <summary>
/// The native long is returned as is; no conversion to a managed date or time happens here.
/// </summary>
public virtual long getFileCTime(string arg0) {
  long ret = SwigDerivedClassHasMethod("getFileCTime", swigMethodTypes7) ? TG_DbPINVOKE.OdExDgnSystemServices_getFileCTimeSwigExplicitOdExDgnSystemServices(swigCPtr, arg0) : TG_DbPINVOKE.OdExDgnSystemServices_getFileCTime(swigCPtr, arg0);
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

public virtual long getFileMTime(string arg0) {
  long ret = SwigDerivedClassHasMethod("getFileMTime", swigMethodTypes8) ? TG_DbPINVOKE.OdExDgnSystemServices_getFileMTimeSwigExplicitOdExDgnSystemServices(swigCPtr, arg0) : TG_DbPINVOKE.OdExDgnSystemServices_getFileMTime(swigCPtr, arg0);
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

/// <summary>
/// Same dispatch pattern as the time queries; the native size value is returned without conversion.
/// </summary>
public virtual long getFileSize(string arg0) {
  long ret = SwigDerivedClassHasMethod("getFileSize", swigMethodTypes9) ? TG_DbPINVOKE.OdExDgnSystemServices_getFileSizeSwigExplicitOdExDgnSystemServices(swigCPtr, arg0) : TG_DbPINVOKE.OdExDgnSystemServices_getFileSize(swigCPtr, arg0);
  if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  return ret;
}

/// <summary>
/// Per-instance lock used only by Dispose to serialize deletion of the native object.
/// </summary>
private object locker = new object();
/// <summary>
/// Callback signatures that native code invokes. The number in each name matches the swigDelegate
/// field and the swigMethodTypes array of the same index. String parameters marked LPWStr are
/// marshalled as UTF-16 wide strings.
/// </summary>
public delegate IntPtr SwigDelegateOdExDgnSystemServices_0(IntPtr pClass);
public delegate IntPtr SwigDelegateOdExDgnSystemServices_1();
public delegate IntPtr SwigDelegateOdExDgnSystemServices_2([MarshalAs(UnmanagedType.LPWStr)] string filename, int accessMode, int shareMode, int creationDisposition);
public delegate IntPtr SwigDelegateOdExDgnSystemServices_3([MarshalAs(UnmanagedType.LPWStr)] string filename, int accessMode, int shareMode);
public delegate IntPtr SwigDelegateOdExDgnSystemServices_4([MarshalAs(UnmanagedType.LPWStr)] string filename, int accessMode);
public delegate IntPtr SwigDelegateOdExDgnSystemServices_5([MarshalAs(UnmanagedType.LPWStr)] string filename);
public delegate bool SwigDelegateOdExDgnSystemServices_6([MarshalAs(UnmanagedType.LPWStr)] string filename, int accessMode);
public delegate long SwigDelegateOdExDgnSystemServices_7([MarshalAs(UnmanagedType.LPWStr)] string arg0);
public delegate long SwigDelegateOdExDgnSystemServices_8([MarshalAs(UnmanagedType.LPWStr)] string arg0);
public delegate long SwigDelegateOdExDgnSystemServices_9([MarshalAs(UnmanagedType.LPWStr)] string arg0);
/// <summary>
/// The returned string is marshalled back to native code as a wide string.
/// </summary>
[return: MarshalAs(UnmanagedType.LPWStr)]
public delegate string SwigDelegateOdExDgnSystemServices_10();
public delegate IntPtr SwigDelegateOdExDgnSystemServices_11([MarshalAs(UnmanagedType.LPWStr)] string moduleFileName, bool silent);
public delegate void SwigDelegateOdExDgnSystemServices_12(IntPtr pModuleObj);
[return: MarshalAs(UnmanagedType.LPWStr)]
public delegate string SwigDelegateOdExDgnSystemServices_13([MarshalAs(UnmanagedType.LPWStr)] string applicationName);
public delegate void SwigDelegateOdExDgnSystemServices_14([MarshalAs(UnmanagedType.LPWStr)] string message);
public delegate void SwigDelegateOdExDgnSystemServices_15(string warnVisGroup, [MarshalAs(UnmanagedType.LPWStr)] string message);
public delegate int SwigDelegateOdExDgnSystemServices_16(IntPtr pDict);
public delegate int SwigDelegateOdExDgnSystemServices_17(IntPtr pDict);

/// <summary>
/// Delegates are kept in fields so the garbage collector does not reclaim them while native code
/// holds their function pointers. A field stays null when no subclass overrides the matching
/// method.
/// </summary>
private SwigDelegateOdExDgnSystemServices_0 swigDelegate0;

private SwigDelegateOdExDgnSystemServices_1 swigDelegate1;

private SwigDelegateOdExDgnSystemServices_2 swigDelegate2;

private SwigDelegateOdExDgnSystemServices_3 swigDelegate3;

private SwigDelegateOdExDgnSystemServices_4 swigDelegate4;

private SwigDelegateOdExDgnSystemServices_5 swigDelegate5;

private SwigDelegateOdExDgnSystemServices_6 swigDelegate6;

private SwigDelegateOdExDgnSystemServices_7 swigDelegate7;

private SwigDelegateOdExDgnSystemServices_8 swigDelegate8;

private SwigDelegateOdExDgnSystemServices_9 swigDelegate9;

private SwigDelegateOdExDgnSystemServices_10 swigDelegate10;

private SwigDelegateOdExDgnSystemServices_11 swigDelegate11;

private SwigDelegateOdExDgnSystemServices_12 swigDelegate12;

private SwigDelegateOdExDgnSystemServices_13 swigDelegate13;

private SwigDelegateOdExDgnSystemServices_14 swigDelegate14;

private SwigDelegateOdExDgnSystemServices_15 swigDelegate15;

private SwigDelegateOdExDgnSystemServices_16 swigDelegate16;

private SwigDelegateOdExDgnSystemServices_17 swigDelegate17;

/// <summary>
/// Creates a delegate only for methods a subclass overrides, then registers all of them with the
/// native object in one call. For example, a subclass that overrides only getFileSize(string)
/// leaves every field null except swigDelegate9.
/// </summary>
private void SwigDirectorConnect() {
  if (SwigDerivedClassHasMethod("queryX", swigMethodTypes0))
    swigDelegate0 = new SwigDelegateOdExDgnSystemServices_0(SwigDirectorqueryX);
  if (SwigDerivedClassHasMethod("isA", swigMethodTypes1))
    swigDelegate1 = new SwigDelegateOdExDgnSystemServices_1(SwigDirectorisA);
  if (SwigDerivedClassHasMethod("createFile", swigMethodTypes2))
    swigDelegate2 = new SwigDelegateOdExDgnSystemServices_2(SwigDirectorcreateFile__SWIG_0);
  if (SwigDerivedClassHasMethod("createFile", swigMethodTypes3))
    swigDelegate3 = new SwigDelegateOdExDgnSystemServices_3(SwigDirectorcreateFile__SWIG_1);
  if (SwigDerivedClassHasMethod("createFile", swigMethodTypes4))
    swigDelegate4 = new SwigDelegateOdExDgnSystemServices_4(SwigDirectorcreateFile__SWIG_2);
  if (SwigDerivedClassHasMethod("createFile", swigMethodTypes5))
    swigDelegate5 = new SwigDelegateOdExDgnSystemServices_5(SwigDirectorcreateFile__SWIG_3);
  if (SwigDerivedClassHasMethod("accessFile", swigMethodTypes6))
    swigDelegate6 = new SwigDelegateOdExDgnSystemServices_6(SwigDirectoraccessFile);
  if (SwigDerivedClassHasMethod("getFileCTime", swigMethodTypes7))
    swigDelegate7 = new SwigDelegateOdExDgnSystemServices_7(SwigDirectorgetFileCTime);
  if (SwigDerivedClassHasMethod("getFileMTime", swigMethodTypes8))
    swigDelegate8 = new SwigDelegateOdExDgnSystemServices_8(SwigDirectorgetFileMTime);
  if (SwigDerivedClassHasMethod("getFileSize", swigMethodTypes9))
    swigDelegate9 = new SwigDelegateOdExDgnSystemServices_9(SwigDirectorgetFileSize);
  if (SwigDerivedClassHasMethod("createGuid", swigMethodTypes10))
    swigDelegate10 = new SwigDelegateOdExDgnSystemServices_10(SwigDirectorcreateGuid);
  if (SwigDerivedClassHasMethod("loadModule", swigMethodTypes11))
    swigDelegate11 = new SwigDelegateOdExDgnSystemServices_11(SwigDirectorloadModule);
  if (SwigDerivedClassHasMethod("unloadModule", swigMethodTypes12))
    swigDelegate12 = new SwigDelegateOdExDgnSystemServices_12(SwigDirectorunloadModule);
  if (SwigDerivedClassHasMethod("findModule", swigMethodTypes13))
    swigDelegate13 = new SwigDelegateOdExDgnSystemServices_13(SwigDirectorfindModule);
  if (SwigDerivedClassHasMethod("warning", swigMethodTypes14))
    swigDelegate14 = new SwigDelegateOdExDgnSystemServices_14(SwigDirectorwarning__SWIG_0);
  if (SwigDerivedClassHasMethod("warning", swigMethodTypes15))
    swigDelegate15 = new SwigDelegateOdExDgnSystemServices_15(SwigDirectorwarning__SWIG_1);
  if (SwigDerivedClassHasMethod("initModelerLibrary", swigMethodTypes16))
    swigDelegate16 = new SwigDelegateOdExDgnSystemServices_16(SwigDirectorinitModelerLibrary);
  if (SwigDerivedClassHasMethod("uninitModelerLibrary", swigMethodTypes17))
    swigDelegate17 = new SwigDelegateOdExDgnSystemServices_17(SwigDirectoruninitModelerLibrary);
  // The eighteen delegates are passed in a fixed order that matches their indexes. A null one
  // gives native code no managed callback for that method.
  TG_DbPINVOKE.OdExDgnSystemServices_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4, swigDelegate5, swigDelegate6, swigDelegate7, swigDelegate8, swigDelegate9, swigDelegate10, swigDelegate11, swigDelegate12, swigDelegate13, swigDelegate14, swigDelegate15, swigDelegate16, swigDelegate17);
}

/// <summary>
/// Looks up an instance method, public or not, by name and exact parameter types, and reports
/// whether it is declared below this class. For example, queryX or createGuid that are not
/// overridden are declared by the base services class, which is not a subclass of this one, so the
/// result is false. Methods declared in this class also give false, because IsSubclassOf excludes
/// the type itself.
/// </summary>
private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
  System.Reflection.MethodInfo methodInfo = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
  bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(OdExDgnSystemServices));
  return hasDerivedMethod;
}

/// <summary>
/// Native-supplied pointers are wrapped without ownership, because native code keeps responsibility
/// for them. Results go back as raw handles, and getCPtr turns a null result into a zero pointer.
/// </summary>
private IntPtr SwigDirectorqueryX(IntPtr pClass) {
  return Teigha.Core.OdRxObject.getCPtr(queryX((Teigha.Core.OdRxClass)Teigha.Core.Helpers.odrxCreateObjectInternal(pClass, false))).Handle;
}

private IntPtr SwigDirectorisA() {
  return Teigha.Core.OdRxClass.getCPtr(isA()).Handle;
}

/// <summary>
/// Converts the native ints back to the enum types the managed overloads expect.
/// </summary>
private IntPtr SwigDirectorcreateFile__SWIG_0([MarshalAs(UnmanagedType.LPWStr)] string filename, int accessMode, int shareMode, int creationDisposition) {
  return Teigha.Core.OdStreamBuf.getCPtr(createFile(filename, (Teigha.Core.FileAccessMode)accessMode, (Teigha.Core.FileShareMode)shareMode, (Teigha.Core.FileCreationDisposition)creationDisposition)).Handle;
}

private IntPtr SwigDirectorcreateFile__SWIG_1([MarshalAs(UnmanagedType.LPWStr)] string filename, int accessMode, int shareMode) {
  return Teigha.Core.OdStreamBuf.getCPtr(createFile(filename, (Teigha.Core.FileAccessMode)accessMode, (Teigha.Core.FileShareMode)shareMode)).Handle;
}

private IntPtr SwigDirectorcreateFile__SWIG_2([MarshalAs(UnmanagedType.LPWStr)] string filename, int accessMode) {
  return Teigha.Core.OdStreamBuf.getCPtr(createFile(filename, (Teigha.Core.FileAccessMode)accessMode)).Handle;
}

/// <summary>
/// Forwards to the one-argument createFile override and returns its stream as a raw handle.
/// </summary>
private IntPtr SwigDirectorcreateFile__SWIG_3([MarshalAs(UnmanagedType.LPWStr)] string filename) {
  return Teigha.Core.OdStreamBuf.getCPtr(createFile(filename)).Handle;
}

/// <summary>
/// Plain value arguments need no conversion and are forwarded directly.
/// </summary>
private bool SwigDirectoraccessFile([MarshalAs(UnmanagedType.LPWStr)] string filename, int accessMode) {
  return accessFile(filename, accessMode);
}

private long SwigDirectorgetFileCTime([MarshalAs(UnmanagedType.LPWStr)] string arg0) {
  return getFileCTime(arg0);
}

private long SwigDirectorgetFileMTime([MarshalAs(UnmanagedType.LPWStr)] string arg0) {
  return getFileMTime(arg0);
}

private long SwigDirectorgetFileSize([MarshalAs(UnmanagedType.LPWStr)] string arg0) {
  return getFileSize(arg0);
}

[return: MarshalAs(UnmanagedType.LPWStr)]
private string SwigDirectorcreateGuid() {
  return createGuid();
}

/// <summary>
/// The module returned by the managed override is passed back as a raw handle; a null module
/// becomes a zero pointer.
/// </summary>
private IntPtr SwigDirectorloadModule([MarshalAs(UnmanagedType.LPWStr)] string moduleFileName, bool silent) {
  return Teigha.Core.OdRxModule.getCPtr(loadModule(moduleFileName, silent)).Handle;
}

/// <summary>
/// The module pointer is wrapped without ownership, so disposing this temporary wrapper never
/// deletes the native module.
/// </summary>
private void SwigDirectorunloadModule(IntPtr pModuleObj) {
  unloadModule((Teigha.Core.OdRxModule)Teigha.Core.Helpers.odrxCreateObjectInternal(pModuleObj, false));
}

[return: MarshalAs(UnmanagedType.LPWStr)]
private string SwigDirectorfindModule([MarshalAs(UnmanagedType.LPWStr)] string applicationName) {
  return findModule(applicationName);
}

private void SwigDirectorwarning__SWIG_0([MarshalAs(UnmanagedType.LPWStr)] string message) {
  warning(message);
}

/// <summary>
/// Of the two strings, only message carries the wide-string marshalling attribute.
/// </summary>
private void SwigDirectorwarning__SWIG_1(string warnVisGroup, [MarshalAs(UnmanagedType.LPWStr)] string message) {
  warning(warnVisGroup, message);
}

/// <summary>
/// The managed result is cast to int because the callback signature returns a plain int to native
/// code.
/// </summary>
private int SwigDirectorinitModelerLibrary(IntPtr pDict) {
  return (int)initModelerLibrary((Teigha.Core.OdRxDictionary)Teigha.Core.Helpers.odrxCreateObjectInternal(pDict, false));
}

private int SwigDirectoruninitModelerLibrary(IntPtr pDict) {
  return (int)uninitModelerLibrary((Teigha.Core.OdRxDictionary)Teigha.Core.Helpers.odrxCreateObjectInternal(pDict, false));
}

/// <summary>
/// Parameter type lists used for the reflection lookup. Each index matches the delegate and
/// director handler of the same number.
/// </summary>
private static Type[] swigMethodTypes0 = new Type[]{typeof(Teigha.Core.OdRxClass)};
private static Type[] swigMethodTypes1 = new Type[]{};
private static Type[] swigMethodTypes2 = new Type[]{typeof(string), typeof(Teigha.Core.FileAccessMode), typeof(Teigha.Core.FileShareMode), typeof(Teigha.Core.FileCreationDisposition)};
private static Type[] swigMethodTypes3 = new Type[]{typeof(string), typeof(Teigha.Core.FileAccessMode), typeof(Teigha.Core.FileShareMode)};
private static Type[] swigMethodTypes4 = new Type[]{typeof(string), typeof(Teigha.Core.FileAccessMode)};
private static Type[] swigMethodTypes5 = new Type[]{typeof(string)};
private static Type[] swigMethodTypes6 = new Type[]{typeof(string), typeof(int)};
/// <summary>
/// Indexes 7, 8 and 9 share one signature, so only the method name tells the three lookups apart.
/// </summary>
private static Type[] swigMethodTypes7 = new Type[]{typeof(string)};
private static Type[] swigMethodTypes8 = new Type[]{typeof(string)};
private static Type[] swigMethodTypes9 = new Type[]{typeof(string)};
private static Type[] swigMethodTypes10 = new Type[]{};
private static Type[] swigMethodTypes11 = new Type[]{typeof(string), typeof(bool)};
private static Type[] swigMethodTypes12 = new Type[]{typeof(Teigha.Core.OdRxModule)};
private static Type[] swigMethodTypes13 = new Type[]{typeof(string)};
private static Type[] swigMethodTypes14 = new Type[]{typeof(string)};
private static Type[] swigMethodTypes15 = new Type[]{typeof(string), typeof(string)};
private static Type[] swigMethodTypes16 = new Type[]{typeof(Teigha.Core.OdRxDictionary)};
private static Type[] swigMethodTypes17 = new Type[]{typeof(Teigha.Core.OdRxDictionary)};
} // OdExDgnSystemServices

}
