/*
 * Selection set backed by a native OdDbSelectionSet pointer, whose objects come from an enumerator
 * rather than from a managed array. Indexing walks that enumerator, and disposal follows the
 * Dispose(bool) pattern so the native side is released on either path.
 */
using System;

using System.Collections;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;



using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	internal partial class SelectionSetDelayMarshalled : SelectionSet, IDisposable
	{
		internal unsafe OdDbSelectionSet* m_pImpl;
		
		internal ObjectId[] m_ids;
		
		internal bool m_bAutoDelete;
		
		private void ReleaseManaged()
		{
		}
		
		public sealed override IEnumerator GetEnumerator()
		{
			return new SelectedObjectEnumerator(this);
		}
		
		public sealed override SelectedObject this[int index]
		{
			get
			{
				// Linear scan: index 2 returns the object seen on the third MoveNext, while a
				// negative or too-large index exhausts the enumerator and throws
				// IndexOutOfRangeException.
				int num = 0;
				IEnumerator enumerator = GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						SelectedObject selectedObject = (SelectedObject)enumerator.Current;
						if (index == num++)
						{
							return selectedObject;
						}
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
				throw new IndexOutOfRangeException();
			}
		}
		
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// When disposing explicitly, managed cleanup runs, then native release, and the method returns early.
			// Native release happens on both the explicit path and the finalizer path.
			if (disposing)
			{
				ReleaseManaged();
				ReleaseNative();
				return;
			}
			ReleaseNative();
		}
		
		public void Dispose()
		{
			Dispose(true);
			// Tells the runtime not to finalize this object, since its native state is already
			// released.
			GC.SuppressFinalize(this);
		}
	}
}
