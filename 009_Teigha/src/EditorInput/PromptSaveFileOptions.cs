/*
 * File options for a save dialog, which set Flags to 1 where the open options leave 0. The three
 * save-specific switches throw NotSupportedException on both get and set, so callers must leave
 * them alone. The other dialog settings come from PromptFileOptions.
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptSaveFileOptions : PromptFileOptions
	{
		public PromptSaveFileOptions(string message) : base(message)
		{
			Flags = 1;
		}
		
		public bool DeriveInitialFilenameFromDrawingName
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
		
		public bool DisplaySaveOptionsMenuItem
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
		
		public bool ForceOverwriteWarningForScriptsAndLisp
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
