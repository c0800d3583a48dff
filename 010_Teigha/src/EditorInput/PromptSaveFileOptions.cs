using System;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with GetFileNameForSave to specify the desired filename for saving. 
	/// </summary>
	public class PromptSaveFileOptions : PromptFileOptions
	{
		/// <summary>
		/// Constructs a PromptSaveFileOptions instance from the specified message.
		/// </summary>
		/// <param name="message">Specifies text of prompt.</param>
		public PromptSaveFileOptions(string message)
			: base(message)
		{
			// Marks the dialog as a save dialog; the open subclass uses 2.
			Flags = 4;
		}

		/// <summary>
		/// Sets a Boolean value indicating to set the default filename to the drawing name if true.
		/// </summary>
		/// <remarks>This property is not supported by Teigha.NET.</remarks>
		public bool DeriveInitialFilenameFromDrawingName
		{
			// These three properties throw on read as well as write, so callers must not touch
			// them at all.
			get { throw new NotSupportedException (); }
			set { throw new NotSupportedException (); }
		}

		/// <summary>
		/// Sets a Boolean value indicating to show the Save Options menu item in the Save Files dialog if true.
		/// </summary>
		/// <remarks>This property is not supported by Teigha.NET.</remarks>
		public bool DisplaySaveOptionsMenuItem
		{
			get { throw new NotSupportedException (); }
			set { throw new NotSupportedException (); }
		}

		/// <summary>
		/// Sets a Boolean value indicating to show a file overwrite warning for script and .lsp files when the file type is changed if true.
		/// </summary>
		/// <remarks>This property is not supported by Teigha.NET.</remarks>
		public bool ForceOverwriteWarningForScriptsAndLisp
		{
			get { throw new NotSupportedException (); }
			set { throw new NotSupportedException (); }
		}

	}
}
