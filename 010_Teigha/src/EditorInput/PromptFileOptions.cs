using System;
using System.Text;
using System.IO;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Defines options to be used in GetFileNameForOpen and GetFileNameForSave.
	/// </summary>
	public abstract class PromptFileOptions : PromptEditorOptions
	{
		private string m_caption;
		private string m_dialogName;
        /// <summary>
        /// The filter to use for this prompt option.
        /// </summary>
        /// <remarks>This is a string in the same format as is used by Windows file dialogs.  Each file type has two elements.  The descriptive name of the file
        /// to display to the users and the the filter to use to select them.  Each pair is separated by a "|" character.  A simple filter might be "Text Files (*.txt)|*.txt|All Files (*.*)|*.*".</remarks>
		private string m_filter;
        /// <summary>
        /// The filter index selected by the user.
        /// </summary>
        /// <remarks>This is an index into the filter specified in <see cref="m_filter">m_filter</see>.  Set this value to selected the initially selected filter
        /// in any file dialog displayed to the user.</remarks>
		private int m_filterIndex;
        /// <summary>
        /// The flags to use for file selection.
        /// </summary>
        /// <remarks>This is an integer containing the necessary flags to control th operation of the file dialog.</remarks>
		private int m_flags;
        /// <summary>
        /// The initial directory of the file dialog.
        /// </summary>
        /// <remarks>This is always terminated by the platform's directory separator character.</remarks>
		private string m_initialDirectory;
        /// <summary>
        /// The initial file name of the file selection dialog.
        /// </summary>
        /// <remarks>This can be set to any filename which must contain no directory specifier.  The directory is specified in <see cref="m_initialDirectory"> </see></remarks>
		private string m_initialFileName;
        /// <summary>
        /// The prompt to display to the user.
        /// </summary>
        /// <remarks>This is a simple text string.  It is not required for this to be set.</remarks>
		private string m_message;
        /// <summary>
        /// Results in display (rather than suppression) of the Read Only checkbox.
        /// </summary>
		private bool m_showReadOnly;
        /// <summary>
        /// Results in either a CommandLine prompt or file dialog display, with a value of true resulting in a sinle line prompt.
        /// </summary>
		private bool m_PreferCommandLine;

        /// <summary>
        /// This field indicates that the user requests a search be performed for the file, if it doesn't exist.
        /// </summary>
        protected bool m_bSearchPath;

        /// <summary>
        /// Only the open and save subclasses can construct this; each sets Flags to its own dialog
        /// mode after this runs.
        /// </summary>
        private protected PromptFileOptions(string message) : base(message)
        {
            // The message doubles as the dialog caption and name fallback, see GetDialogCaption
            // and GetDialogName.
            m_message = message;
            m_flags = 0;
            m_bSearchPath = false;
            m_filterIndex = 0;
        }
        private protected int Flags
        {
            get { return m_flags; }
            set { m_flags = value; }
        }

        /// <summary>
        /// Should the 'Read Only' box be checked initially.
        /// </summary>
        private protected bool ShowReadOnlyCore
        {
            get { return m_showReadOnly; }
            set { m_showReadOnly = value; }
        }
        /// <summary>
        /// Should a url be allowed as a returned filename.
        /// </summary>
        /// <remarks>This property is not supported by Teigha.NET.</remarks>
        public bool AllowUrls
        {
            // Both accessors throw, so even reading this property fails.
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The caption used for all dialogs that Teigha.NET opens
        /// </summary>
        public string DialogCaption
        {
            get { return GetDialogCaption(); }
            set { m_caption = value; }
        }

        /// <summary>
        /// Sets the dialog name.
        /// </summary>
        /// <remarks>This allows you to customize the dialog name for each dialog type.  
        /// When reading this property it will give you the explicitly set value supplied by the user or the set DialogCaption with any spaces replaced with underscores.
        /// If neither the dialog caption nor the message is set a null string is returned.</remarks>
        public string DialogName
        {
            get { return GetDialogName(); }
            set { m_dialogName = value; }
        }

        /// <summary>
        /// Sets the filter to be used for the File Type Combo box.
        /// </summary>
        /// <remarks>This string is a '|' delimited string of pairs consisting of first a string of the name of the file type and second of the file extension
        /// mask.</remarks>
        public string Filter
        {
            get { return m_filter; }
            set { m_filter = value; }
        }

        /// <summary>
        /// Sets the initial filter to apply in the filter Combo box.
        /// </summary>
        public int FilterIndex
        {
            get { return m_filterIndex; }
            set { m_filterIndex = value; }
        }

        /// <summary>
        /// Sets the initial directory that the file dialog should display to the user.
        /// </summary>
        /// <remarks>This string must not include the filename but may include the trailing directory separator character.  A trailing separator is automatically added if left
        /// off.</remarks>
        public string InitialDirectory
        {
            get { return m_initialDirectory; }
            set
            {
                // Cleared first so that assigning null resets the directory rather than keeping
                // the old value.
                m_initialDirectory = null;
                
                if ( value != null )
                {
                    char separator = Path.DirectorySeparatorChar;

                    // Trailing separators are collapsed to exactly one, e.g. "C:\\Dwg\\\\" becomes
                    // "C:\\Dwg\\" and "C:\\Dwg" gains one.
                    m_initialDirectory = value.TrimEnd(new char[] {separator}) + separator;
                }
            }
        }

        /// <summary>
        /// Sets the initial string to be displayed in the FileNameComboBox (Text Entry Box).
        /// </summary>
        /// <remarks>This string is completely independent from the directory and generally should not
        /// contain path information of any kind.</remarks>
        public string InitialFileName
        {
            get { return m_initialFileName; }
            set { m_initialFileName = value; }
        }

        /// <summary>
        /// Gets or sets the default message to display to the user in the GetFileNameFor.. dialogs.
        /// </summary>
        /// <remarks>This is what's displayed in the query area of the dialog and is intended to provide information
        /// to the user on what they are supposed to be selecting.</remarks>
        public string Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        /// <summary>
        /// Indicates that Teigha.NET should prompt at the command line rather than displaying a file dialog.
        /// </summary>
        public bool PreferCommandLine
        {
            get { return m_PreferCommandLine; }
            set { m_PreferCommandLine = value; }
        }

        private string GetCommandLinePrompt()
        {
            return Message;
        }

        //  Windows filter strings are required to be pairs 
        //  of '|'-delimited text strings.  The first member
        //  of each pair describes the type of file being specified.
        //  The second member of each pair indicates the extension used to
        //  signify this particular file type.
        private string GetDescriptions()
        {
            string[] str1;
            if ((this.m_filter == null))
            {
                return null;
            }
            StringBuilder builder1 = new StringBuilder();
            str1 = this.m_filter.Split(new char[] { '|' });
            int numElements = str1.Length;
            // An odd element count means a description without a mask, so the whole filter is
            // rejected.
            if (((numElements % 2) != 0))
            {
                throw new System.ArgumentException("Bad filter string");
            }
            
            int num1 = 0;
            if ((0 < numElements))
            {
                do
                {
                    // Pairs with an empty description are skipped entirely, mask included.
                    if ((str1[num1].Length > 0))
                    {
                        if ((builder1.Length != 0))
                        {
                            builder1.Append("");
                        }
                        builder1.Append(str1[num1]);
                        // Each pair is emitted as "description&mask&"; e.g. "Text (*.txt)|*.txt"
                        // gives "Text (*.txt)&*.txt&" and the step below appends a final "&".
                        builder1.Append("&");
                        builder1.Append(str1[(num1 + 1)]);
                        builder1.Append("&");
                    }
                    num1 = (num1 + 2);
                }
                while ((num1 < numElements));
            }
            // The extra terminator is only added when at least one pair was written, so an
            // all-empty filter yields an empty string.
            if ((builder1.ToString() != string.Empty))
            {
                builder1.Append("&");
            }
            return builder1.ToString();
        }

        private string GetDialogCaption()
        {
            if ((this.m_caption != null))
            {
                {
                    return this.m_caption;
                }
            }
            
            return this.m_message;
        }

        private string GetDialogName()
        {
            string text;
            // An explicit name wins; otherwise the caption or message is used with spaces turned
            // into underscores, e.g. "Open Drawing" gives "Open_Drawing".
            if ((this.m_dialogName != null))
            {
                return this.m_dialogName;
            }
            if ((this.m_caption != null))
            {
                text = this.m_caption;
            }
            else
            {
                text = this.m_message;
            }
            if ((text != null))
            {
                text = text.Replace(" ", "_");
            }
            return text;
        }

        private string GetExtensions()
        {
            string[] str1;
            if ((this.m_filter == null))
            {
                return null;
            }
            StringBuilder builder1 = new StringBuilder();
            str1 = this.m_filter.Split(new char[] { '|' });
            int numElements = str1.Length;
            if (((numElements % 2) != 0))
            {
                throw new System.ArgumentException("Bad filter string");
            }
            // Starts at index 1 to visit only the mask half of each pair.
            int num1 = 1;
            if ((1 < numElements))
            {
                do
                {
                    // A mask may list several patterns separated by ';', each handled on its own.
                    string[] str2 = str1[num1].Split(new char[] { ';' });
                    int num2 = 0;
                    if ((0 < str2.Length))
                    {
                        do
                        {
                            string text1 = str2[num2];
                            if ((builder1.Length != 0))
                            {
                                builder1.Append(";");
                            }
                            // Drops leading spaces and the first two characters, so "*.txt"
                            // becomes "txt"; a pattern shorter than two characters makes Substring
                            // throw.
                            builder1.Append(text1.TrimStart(new char[] { ' ' }).Substring(2));
                            num2 = (num2 + 1);
                        }
                        while ((num2 < str2.Length));
                    }
                    num1 = (num1 + 2);
                }
                while ((num1 < numElements));
            }
            return builder1.ToString();
        }
	}
}
