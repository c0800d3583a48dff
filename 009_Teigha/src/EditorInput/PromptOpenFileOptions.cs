/*
 * File options for an open dialog. Flags stays 0, the value the base already sets, while the save
 * options use 1. SearchPathW and TransferRemoteFiles throw NotSupportedException on both get and
 * set, so callers must leave them alone.
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptOpenFileOptions : PromptFileOptions
	{
		public PromptOpenFileOptions(string message) : base(message)
		{
			Flags = 0;
		}
		
		public bool SearchPathW
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				throw new NotSupportedException();
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				throw new NotSupportedException();
			}
		}
		
		public bool TransferRemoteFiles
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				throw new NotSupportedException();
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				throw new NotSupportedException();
			}
		}
	}
}
