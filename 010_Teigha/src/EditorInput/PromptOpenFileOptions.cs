using System;

namespace Teigha.EditorInput
{
	/// <summary>
	/// This option is used with GetFileNameForOpen to request a filename.
	/// </summary>
	public class PromptOpenFileOptions : PromptFileOptions
	{
		/// <summary>
		/// Constructs a PromptOpenFileOptions instance from the specified message.
		/// </summary>
		/// <param name="message">Specifies text of prompt.</param>
		public PromptOpenFileOptions(string message)
			: base (message)
		{
			// Marks the dialog as an open dialog; the save subclass uses 4.
			Flags = 2;
		}

		/// <summary>
		/// Sets a Boolean value indicating to search the current directory and AutoCAD search paths.
		/// </summary>
		public bool SearchPathW 
		{
			// Writes the protected field shared with the base class, which the save options do not
			// expose.
			get { return m_bSearchPath; }
			set { m_bSearchPath = value; }
		}

		/// <summary>
		/// Sets a Boolean value indicating that remote files are to be transferred to the local cache if needed.
		/// </summary>
		/// <remarks>This property is not supported by Teigha.NET.</remarks>
		public bool TransferRemoteFiles
		{
			// Both accessors throw, so reading also fails.
			get { throw new NotSupportedException (); }
			set { throw new NotSupportedException (); }
		}

	}
}
