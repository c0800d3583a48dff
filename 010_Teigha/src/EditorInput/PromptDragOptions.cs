using Teigha;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the DragEntitySet method on the Editor object to specify required input.  
	/// </summary>
	public sealed class PromptDragOptions : PromptEditorOptions
	{
		/// <summary>
		/// May be null when built by the native-side constructor, and Sampler calls it without a
		/// check.
		/// </summary>
		private DragCallback m_Callback;
		private SelectionSet m_Selection;
		
        /// <summary>
        /// Constructs a PromptDragOptions instance from the specified message.
        /// </summary>
        /// <param name="selection">Specifies the selection set to drag.</param>
        /// <param name="message">Specifies text of prompt.</param>
        /// <param name="callback">Specifies the sampler method used to drag the specified selection set.</param>
		public PromptDragOptions(SelectionSet selection, string message, DragCallback callback)
			: base (message)
		{
			m_Callback = callback;
			m_Selection = selection;
		}

        /// <summary>
        /// Constructs a PromptDragOptions instance from the specified message and keywords.
        /// </summary>
        /// <param name="selection">Specifies the selection set to drag.</param>
        /// <param name="messageAndKeywords">Specifies the text of the prompt and list of keywords.
        /// The list of keywords are appended to the end of the message with 
        /// appropriate software-specific word delimiters. Keywords can be empty.</param>
        /// <param name="globalKeywords">Specifies list of keywords that are global. That is, they
        /// are valid inputs in response to almost any prompt. Keywords can be empty.</param>
        /// <param name="callback">Specifies the sampler method used to drag the specified selection set.</param>
		public PromptDragOptions(SelectionSet selection, string messageAndKeywords, string globalKeywords,
			DragCallback callback)
			: base (messageAndKeywords, globalKeywords)
		{
			m_Callback = callback;
			m_Selection = selection;
		}

		/// <summary>
		/// Leaves the selection null; the drag set must come from elsewhere for these options.
		/// </summary>
		internal unsafe PromptDragOptions(char* promptString, int initGetFlags)
			: base (promptString, initGetFlags, null)
		{
			m_Callback = null;
		}

		/// <summary>
		/// Gets or sets the delegate callback used for dragging.
		/// </summary>
		public DragCallback Callback
		{
			get { return m_Callback; }
			set { m_Callback = value; }
		}

		/// <summary>
		/// Gets the selection set to be used for dragging.
		/// </summary>
		public SelectionSet Selection
		{
			get { return m_Selection; }
		}

		private void CommonInit(SelectionSet selection, DragCallback callback)
		{
		
		}

		/// <summary>
		/// Invoked for each drag sample; the callback may change mat in place and its status is
		/// passed straight back.
		/// </summary>
		internal SamplerStatus Sampler(Point3d pt, ref Matrix3d mat)
		{
			return m_Callback(pt, ref mat);
		}
	}
}
