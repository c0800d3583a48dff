namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetKeyword method on the Editor object to specify required input.
	/// </summary>
	public class PromptKeywordOptions : PromptEditorOptions
	{
		/// <summary>
		/// Constructs a PromptKeywordOptions instance from the specified message and keywords.
		/// </summary>
		/// <param name="messageAndKeywords">Specifies the text of the prompt and list of keywords.
		/// The list of keywords are appended to the end of the message with 
		/// appropriate software-specific word delimiters. Keywords can be empty.</param>
		/// <param name="globalKeywords">Specifies list of keywords that are global. That is, they
		/// are valid inputs in response to almost any prompt. Keywords can be empty.</param>
		public PromptKeywordOptions(string messageAndKeywords, string globalKeywords)
			: base(messageAndKeywords, globalKeywords)
		{
		}

		/// <summary>
		/// Constructs a PromptKeywordOptions instance from the specified message.
		/// </summary>
		/// <param name="message">Specifies text of prompt.</param>
		public PromptKeywordOptions(string message)
			: base (message)
		{
		}

		/// <summary>
		/// Native-side constructor; prompt and keywords arrive as raw character pointers.
		/// </summary>
		internal unsafe PromptKeywordOptions(char* promptString, int initGetFlags, char* pKeywords)
			: base (promptString, initGetFlags, pKeywords)
		{
		}

		/// <summary>
		/// Set to true to permit users to enter arbitrary input in response to the prompt.
		/// </summary>
		public new bool AllowArbitraryInput
		{
			get { return base.AllowArbitraryInput; }
			set { base.AllowArbitraryInput = value; }
		}

		/// <summary>
		/// Set to true to permit a return value from GetKeyword when no keyword is entered. 
		/// </summary>
		public new bool AllowNone
		{
			get { return base.AllowNone; }
			set { base.AllowNone = value; }
		}
	}
}
