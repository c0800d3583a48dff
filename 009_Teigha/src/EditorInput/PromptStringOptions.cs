/*
 * Configures a free-text prompt. AllowSpaces is guarded by throwIfReadOnly, DefaultValue reads and
 * writes the base's DefaultValueWorker, and UseDefaultValue forwards to the base.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


using Teigha.DatabaseServices;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptStringOptions : PromptEditorOptions
	{
		private bool m_allowSpaces;
		
		public PromptStringOptions(string message) : base(message)
		{
		}
		
		/// <summary>
		/// Native path: passes 0L where the keyword options pass a keyword pointer.
		/// </summary>
		internal unsafe PromptStringOptions(char* promptString, int initGetFlags) : base(promptString, initGetFlags, 0L)
		{
		}
		
		public bool AllowSpaces
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_allowSpaces;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				throwIfReadOnly();
				m_allowSpaces = value;
			}
		}
		
		public string DefaultValue
		{
			get
			{
				// A stored string or null comes back as is; any other stored type throws
				// InvalidCastException.
				return (string)DefaultValueWorker;
			}
			set
			{
				DefaultValueWorker = value;
			}
		}
		
		public bool UseDefaultValue
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.UseDefaultValue;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.UseDefaultValue = value;
			}
		}
	}
}
