/*
 * An internal document enumerator: Reset sets the position to -1, before any item, and its
 * unmanaged-delete hook is empty.
 */
using Teigha.Runtime;
using System.Collections;

namespace Teigha.ApplicationServices
{
  internal class DocumentIterator :
    DisposableWrapper,
    System.Collections.IEnumerator
  {
    private int m_pos;
    public virtual void Reset()
    {
      this.m_pos = -1;
    }
    override protected void DeleteUnmanagedObject()
    {
    }
  }
}
