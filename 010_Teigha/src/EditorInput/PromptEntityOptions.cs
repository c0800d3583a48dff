using System;
using System.Collections;

using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Defines the required input when the EntityOptions and Entity methods are called. 
	/// </summary>
	/// <example>
	/// C# Example:
	/// PromptSelectionOptions selOptions = new PromptSelectionOptions ();
	/// selOptions.SingleOnly = true;
	/// PromptEntityOptions peOptions = new PromptEntityOptions();
	/// peOptions.SetRejectMessage("Must be a Line");
	/// peOptions.AddAllowedClass(typeof(Teigha.DatabaseServices.Line), true);
	/// PromptSelectionResult selRes = ed.GetSelection(selOptions);
	/// if(selRes.Status == PromptStatus.OK)
	/// {
	///     PromptEntityResult eRes = ed.GetEntity(peOptions);
	///     if(eRes.Status == PromptStatus.OK)
	///     {
	///         ed.SetImpliedSelection(new Teigha.DatabaseServices.ObjectId[]{eRes.ObjectId});
	///     }
	/// }
	/// </example>
	public sealed class PromptEntityOptions : PromptEditorOptions
	{
		/// <summary>
		/// Lazily created by AddAllowedClass, so it stays null until a class is added; readers must
		/// allow for null.
		/// </summary>
		private ArrayList         m_allowedClasses;
		private bool              m_allowObjectOnLockedLayer;
		private string            m_rejectMessage;

		/// <summary>
		/// Constructs a PromptEntityOptions instance from the specified message and keywords.
		/// </summary>
		/// <param name="messageAndKeywords">Specifies the text of the prompt and list of keywords. The list of keywords are appended to the 
		/// end of the message with appropriate software-specific word delimiters. Keywords can be empty.</param>
		/// <param name="globalKeywords">Specifies list of keywords that are global. That is, they are valid inputs in response to almost any prompt. Keywords can be empty.</param>
		public PromptEntityOptions(string messageAndKeywords, string globalKeywords)
			: base(messageAndKeywords, globalKeywords)
		{
			m_allowObjectOnLockedLayer = false;
		}

		/// <summary>
		/// Constructs a PromptEntityOptions instance from the specified message.
		/// </summary>
		/// <param name="message">Specifies text of prompt.</param>
		public PromptEntityOptions(string message)
			: base(message)
		{
			m_allowObjectOnLockedLayer = false;
		}

		/// <summary>
		/// Used when the native side builds the options; the locked-layer flag comes from the
		/// caller instead of defaulting to false.
		/// </summary>
		internal unsafe PromptEntityOptions(char* promptString, int initGetFlags, char* pKeywords, bool allowObjectOnLockedLayer) 
			: base(promptString, initGetFlags, pKeywords)
		{
			m_allowObjectOnLockedLayer = allowObjectOnLockedLayer;
		}
		
		/// <summary>
		/// Adds the specified class to selected object's type. 
		/// </summary>
		/// <param name="type">Object type.</param>
		/// <param name="exactMatch">When true, the entity selected must match the class exactly. When false, the entity can also be derived from the specified class.</param>
		public void AddAllowedClass(Type type, bool exactMatch)
		{
			throwIfReadOnly();

			// A type with no runtime class mapping is ignored without error, so nothing is added.
			RXClass rxClass = RXObject.GetClass(type);
			if (rxClass == null)
				return;

			if (m_allowedClasses == null)
				m_allowedClasses = new ArrayList();

			// An entry for the same native class has its ExactMatch updated here, but a new entry
			// is still appended below, so a repeated call leaves two entries for one class.
			foreach (object item in m_allowedClasses)
			{
				AllowedClass allowed = (AllowedClass)item;
				if (allowed.ClassToMatch.UnmanagedObject == rxClass.UnmanagedObject)
					allowed.ExactMatch = exactMatch;
			}

			m_allowedClasses.Add (new AllowedClass (rxClass, exactMatch));
		}

		/// <summary>
		/// Removes the specified class from the list of classes to which selected entities may belong. 
		/// </summary>
		/// <param name="type">Object type.</param>
		/// <remarks>If the object class is not on the list, this function is ignored.</remarks>
		public void RemoveAllowedClass(Type type)
		{
			throwIfReadOnly();

			if (m_allowedClasses != null) 
			{
				RXObject rxClass = RXObject.GetClass(type);
				if (rxClass == null)
					return;
					
				// The index is advanced even after RemoveAt, so the element shifted into slot i is
				// not examined; two adjacent entries for the same class leave one behind.
				for (int i = 0; i < m_allowedClasses.Count; )
				{
					// Entries are compared by native object pointer, not by managed reference,
					// because GetClass may return a different wrapper each call.
					if ( ((AllowedClass)m_allowedClasses[i]).ClassToMatch.UnmanagedObject == rxClass.UnmanagedObject )
						m_allowedClasses.RemoveAt (i);
					i++;
				}
			}
		}

		/// <summary>
		/// Sets the message displayed on the command line when an invalid entity is selected.
		/// </summary>
		/// <param name="message">Reject message.</param>
		public void SetRejectMessage(string message)
		{
			throwIfReadOnly();

			// A null message is stored as is; no check is made here.
			m_rejectMessage = message;
		}

		/// <summary>
		/// Set to true to permit a return value from GetEntity when no entity is selected. 
		/// </summary>
		public new bool AllowNone
		{
			get { return base.AllowNone; } 
			set { base.AllowNone = value; }
		}

		/// <summary>
		/// Set to true to allow users to pick objects on locked layers.
		/// </summary>
		public bool AllowObjectOnLockedLayer
		{
			get { return m_allowObjectOnLockedLayer; } 
			set 
			{ 
				throwIfReadOnly();

				m_allowObjectOnLockedLayer = value; 
			}
		}
	}
}
