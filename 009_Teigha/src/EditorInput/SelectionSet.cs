/*
 * Base for selection sets: subclasses supply enumeration, count, indexing and the id list, and
 * this class builds ICollection copying and formatting on the enumerator alone. FromObjectIds
 * turns plain ids into an array-backed set. The set reports itself as unsynchronized, with a null
 * SyncRoot.
 */
using System;

using System.Collections;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using System.Text;



using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public abstract class SelectionSet : ICollection
	{
		public SelectionSet()
		{
		}
		
		void ICollection.CopyTo(Array array, int index)
		{
			// Writes each object to consecutive slots starting at index; Array.SetValue throws if
			// the array is too short or its element type cannot hold a SelectedObject.
			IEnumerator enumerator = GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					SelectedObject current = (SelectedObject)enumerator.Current;
					int num = index;
					index = num + 1;
					array.SetValue(current, num);
				}
			}
			finally
			{
				// Mirrors foreach: the enumerator is disposed even when SetValue throws.
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		
		public abstract IEnumerator GetEnumerator();
		
		public abstract ObjectId[] GetObjectIds();
		
		public void CopyTo(SelectedObject[] array, int index)
		{
			((ICollection)this).CopyTo(array, index);
		}
		
		public static SelectionSet FromObjectIds(ObjectId[] ids)
		{
			// Null ids give a null set rather than an empty one.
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
			IEnumerator enumerator = GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					SelectedObject selectedObject = (SelectedObject)enumerator.Current;
					// Objects are appended with no separator between them.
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
			return ToString(null);
		}
		
		public abstract int Count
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
		
		public abstract SelectedObject this[int index]
		{
			get;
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
