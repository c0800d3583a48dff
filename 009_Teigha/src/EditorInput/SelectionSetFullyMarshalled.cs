/*
 * Selection set held entirely in a managed SelectedObject array: enumeration, count and indexing
 * go straight to that array.
 */
using System;

using System.Collections;



using Teigha.DatabaseServices;



namespace Teigha.EditorInput
{
	internal sealed class SelectionSetFullyMarshalled : SelectionSet
	{
		private SelectedObject[] m_imp;
		
		public sealed override IEnumerator GetEnumerator()
		{
			return ((IEnumerable)m_imp).GetEnumerator();
		}
		
		public sealed override ObjectId[] GetObjectIds()
		{
			// The result is sized to Count and filled in enumeration order, so id i belongs to
			// this[i].
			ObjectId[] array = new ObjectId[Count];
			int num = 0;
			IEnumerator enumerator = GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ObjectId objectId = ((SelectedObject)enumerator.Current).ObjectId;
					array[num++] = objectId;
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
			return array;
		}
		
		public sealed override int Count
		{
			get
			{
				return m_imp.Length;
			}
		}
		
		public sealed override SelectedObject this[int index]
		{
			get
			{
				// A bad index throws IndexOutOfRangeException from the array itself.
				return m_imp[index];
			}
		}
	}
}
