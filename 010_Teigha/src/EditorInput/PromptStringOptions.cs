namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetString method on the Editor object to specify required input.
	/// </summary>
	public class PromptStringOptions : PromptEditorOptions
	{
		/// <summary>
		/// Defaults to false, so a space ends the response unless this is set.
		/// </summary>
		private bool m_allowSpaces;
		
		/// <summary>
		/// Constructs a PromptStringOptions instance from the specified message.
		/// </summary>
		/// <param name="message">Specifies text of prompt.</param>
		public PromptStringOptions(string message)
			: base(message)
		{
		}

		/// <summary>
		/// No keyword list is passed, since string prompts take none.
		/// </summary>
		internal unsafe PromptStringOptions(char* promptString, int initGetFlags)
			: base(promptString, initGetFlags, null)
		{
		}

		/// <summary>
		/// Set to true to permit the Editor to include spaces in the response.
		/// </summary>
		public bool AllowSpaces
		{
			get { return m_allowSpaces; } 
			set 
			{ 
				throwIfReadOnly();

				m_allowSpaces = value; 
			}
		}

		/// <summary>
		/// Sets the default string. 
		/// </summary>
		/// <remarks>The default string is the string that Teigha.NET uses if UseDefaultValue is true
		/// and DefaultValue is set.</remarks>
		public string DefaultValue
		{
			// Calls ToString on the shared default slot, so reading before any value is set
			// depends on what that slot holds.
			get { return DefaultValueWorker.ToString(); }
			set { DefaultValueWorker = value; }
		}

		/// <summary>
		/// Set to true to return the inputted value in the dynamic input tooltip during dragging operations.
		/// </summary>
		public new bool UseDefaultValue
		{
			get { return base.UseDefaultValue; }
			set { base.UseDefaultValue = value; }
		}
	}
}
