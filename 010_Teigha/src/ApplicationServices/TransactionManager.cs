/*
 * Application-level transaction manager that wraps an unmanaged manager handle and passes
 * construction, deletion, StartTransaction and TopTransaction unchanged to the DatabaseServices
 * base class. Document.TransactionManager creates a new instance with bAutoDelete true on each
 * read.
 */
namespace Teigha.ApplicationServices
{
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System.Runtime.InteropServices;
using System;

public sealed class TransactionManager: Teigha.DatabaseServices.TransactionManager
{
  internal TransactionManager(IntPtr unmanagedObject, [MarshalAs(UnmanagedType.U1)] bool bAutoDelete)
    : base(unmanagedObject, bAutoDelete)
  {
  }

  protected sealed override void DeleteUnmanagedObject()
  {
    base.DeleteUnmanagedObject();
  }
  public void EnableGraphicsFlush([MarshalAs(UnmanagedType.U1)] bool doEnable)
  {
  }
  public void FlushGraphics()
  {
  }

  public sealed override Teigha.DatabaseServices.Transaction StartTransaction()
  {
    return base.StartTransaction();
  }
  public override Teigha.DatabaseServices.Transaction TopTransaction
  {
    get
    {
      return base.TopTransaction;
    }
  }
}

}
