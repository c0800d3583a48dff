/*
 * Abstract base for selection results exposed as an ICollection of SelectedObject. Derived types
 * supply enumeration, Count, indexing and the id array, and this class builds copying and text
 * output on top of the enumerator. FromObjectIds turns an id array into a
 * SelectionSetFullyMarshalled and returns null for null input. The collection reports that it is
 * not synchronized and gives a null SyncRoot.
 */
namespace Teigha.EditorInput
{
using System.Runtime.InteropServices;

using System.Collections.Generic;
using System;
using System.Collections;
using System.Text;
using Teigha.DatabaseServices;


/// <summary>
/// This class represents a set of objects and their subentity's paths.
/// </summary>
public abstract class SelectionSet : ICollection
{
  public abstract IEnumerator GetEnumerator();
  public abstract ObjectId[] GetObjectIds();

  /// <summary>
  /// Writes each enumerated item into consecutive slots starting at index. Array.SetValue throws if
  /// the array runs out of room or its element type cannot hold a SelectedObject, and items already
  /// written stay written; any item that is not a SelectedObject makes the cast throw
  /// InvalidCastException.
  /// </summary>
  void ICollection.CopyTo(Array array, int index)
  {
    IEnumerator enumerator = this.GetEnumerator();

    try
    {
      while (enumerator.MoveNext())
      {
        SelectedObject selectedObject = (SelectedObject)enumerator.Current;
        array.SetValue(selectedObject, index++);
      }
    }
    finally
    {
      // Disposing in finally releases the enumerator even when a copy or cast throws part-way
      // through.
      IDisposable disposable = enumerator as IDisposable;
      if (disposable != null)
      {
        disposable.Dispose();
      }
    }
  }

  public abstract int Count { get; }
  /// <summary>
  /// Typed entry point that routes to the explicit ICollection.CopyTo above, so the same bounds and
  /// cast rules apply.
  /// </summary>
  public void CopyTo(SelectedObject[] array, int index)
  {
    ((ICollection) this).CopyTo(array, index);
  }
  public static SelectionSet FromObjectIds(ObjectId[] ids)
  {
    if (ids == null)
    {
      return null;
    }
    return new SelectionSetFullyMarshalled(ids);
  }
  public string ToString(IFormatProvider provider)
  {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append("(");

    IEnumerator enumerator = this.GetEnumerator();

    try
    {
      while (enumerator.MoveNext())
      {
        SelectedObject selectedObject = (SelectedObject)enumerator.Current;
        // Items are appended with no separator: two objects give an opening parenthesis, both
        // texts back to back, then a closing parenthesis.
        stringBuilder.Append(selectedObject.ToString(provider));
      }
    }
    finally
    {
      IDisposable disposable = enumerator as IDisposable;
      if (disposable != null)
      {
        disposable.Dispose();
      }
    }
    stringBuilder.Append(")");
    return stringBuilder.ToString();
  }
  public override string ToString()
  {
    return this.ToString(null);
  }
  public abstract SelectedObject this[int index]
  {
    get;
  }

  public virtual bool IsSynchronized
  {
    [return: MarshalAs(UnmanagedType.U1)]
    get
    {
      return false;
    }
  }
  public virtual object SyncRoot
  {
    get
    {
      return null;
    }
  }
}

}
