/*
 * Configures a keyword-only prompt on top of PromptEditorOptions, forwarding its
 * AllowArbitraryInput and AllowNone flags straight to the base.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


using Teigha.DatabaseServices;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptKeywordOptions : PromptEditorOptions
	{
		public PromptKeywordOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords)
		{
		}
		
		public PromptKeywordOptions(string message) : base(message)
		{
		}
		
		/// <summary>
		/// Assembly-internal constructor for native callers: the raw prompt and keyword character
		/// pointers and the flag word go to the base unchanged.
		/// </summary>
		internal unsafe PromptKeywordOptions(char* promptString, int initGetFlags, char* pKeywords) : base(promptString, initGetFlags, pKeywords)
		{
		}
		
		public bool AllowArbitraryInput
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.AllowArbitraryInput;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.AllowArbitraryInput = value;
			}
		}
		
		public bool AllowNone
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.AllowNone;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.AllowNone = value;
			}
		}
	}
}
