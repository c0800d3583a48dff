/*
 * Holds the settings for a file dialog prompt and derives from them the strings a dialog needs.
 * Caption and dialog name fall back to the message when unset. The filter string, made of
 * description|pattern pairs, is split by two private helpers into a description list and an
 * extension list; their slots line up when every description is non-empty. Subclasses set Flags,
 * and AllowUrls and PreferCommandLine throw NotSupportedException on any access.
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Text;
using System.IO;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public abstract class PromptFileOptions
	{
		private string m_caption;
		
		private string m_dialogName;
		
		private string m_filter;
		
		private int m_filterIndex;
		
		private int m_flags;
		
		private string m_initialDirectory;
		
		private string m_initialFileName;
		
		private string m_message;
		
		private bool m_showReadOnly;
		
		/// <summary>
		/// Private protected: only subclasses in this assembly can build these options, and Flags
		/// starts at 0.
		/// </summary>
		private protected PromptFileOptions(string message)
		{
			m_message = message;
			m_flags = 0;
		}
		
		private protected int Flags
		{
			get
			{
				return m_flags;
			}
			set
			{
				m_flags = value;
			}
		}
		
		private protected bool ShowReadOnlyCore
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_showReadOnly;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_showReadOnly = value;
			}
		}
		
		public bool AllowUrls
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
		
		public string DialogCaption
		{
			get
			{
				return GetDialogCaption();
			}
			set
			{
				m_caption = value;
			}
		}
		
		public string DialogName
		{
			get
			{
				return GetDialogName();
			}
			set
			{
				m_dialogName = value;
			}
		}
		
		public string Filter
		{
			get
			{
				return m_filter;
			}
			set
			{
				m_filter = value;
			}
		}
		
		public int FilterIndex
		{
			get
			{
				return m_filterIndex;
			}
			set
			{
				m_filterIndex = value;
			}
		}
		
		public string InitialDirectory
		{
			get
			{
				return m_initialDirectory;
			}
			set
			{
				// Null clears the directory; any other value keeps exactly one trailing separator.
				// On Windows, C:\Temp and C:\Temp\\ both become C:\Temp\, and an empty string
				// becomes a lone separator.
				m_initialDirectory = null;
				if (value != null)
				{
					char directorySeparatorChar = Path.DirectorySeparatorChar;
					m_initialDirectory = value.TrimEnd(new char[] { directorySeparatorChar }) + directorySeparatorChar;
				}
			}
		}
		
		public string InitialFileName
		{
			get
			{
				return m_initialFileName;
			}
			set
			{
				m_initialFileName = value;
			}
		}
		
		public string Message
		{
			get
			{
				return m_message;
			}
			set
			{
				m_message = value;
			}
		}
		
		public bool PreferCommandLine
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
		
		private string GetCommandLinePrompt()
		{
			return m_message;
		}
		
		/// <summary>
		/// Walks the pairs, skips any with an empty description, and adds one extra | for each
		/// pattern beyond the first. Example: Drawing|*.dwg|Images|*.png;*.jpg gives
		/// Drawing|Images|, so three slots match three extensions. An odd piece count throws
		/// ArgumentException.
		/// </summary>
		private string GetDescriptions()
		{
			if (m_filter == null)
			{
				return null;
			}
			string[] array = m_filter.Split(new char[] { '|' });
			if (array.Length % 2 != 0)
			{
				throw new ArgumentException("Bad filter string");
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < array.Length; i += 2)
			{
				if (array[i].Length > 0)
				{
					if (stringBuilder.Length != 0)
					{
						stringBuilder.Append('|');
					}
					stringBuilder.Append(array[i]);
					string[] array2 = array[i + 1].Split(new char[] { ';' });
					for (int j = 0; j < array2.Length - 1; j++)
					{
						stringBuilder.Append('|');
					}
				}
			}
			return stringBuilder.ToString();
		}
		
		private string GetDialogCaption()
		{
			if (m_caption != null)
			{
				return m_caption;
			}
			return m_message;
		}
		
		/// <summary>
		/// Uses the explicit name first, else the caption, else the message, with spaces turned to
		/// underscores: Select file becomes Select_file. If all three are null the result is null.
		/// </summary>
		private string GetDialogName()
		{
			if (m_dialogName != null)
			{
				return m_dialogName;
			}
			string text;
			if (m_caption != null)
			{
				text = m_caption;
			}
			else
			{
				text = m_message;
			}
			if (text != null)
			{
				text = text.Replace(" ", "_");
			}
			return text;
		}
		
		/// <summary>
		/// Takes every pattern, trims its leading spaces, drops its first two characters and joins
		/// the rest with semicolons; the example filter above yields dwg;png;jpg.
		/// </summary>
		private string GetExtensions()
		{
			if (m_filter == null)
			{
				return null;
			}
			string[] array = m_filter.Split(new char[] { '|' });
			int num = array.Length;
			if (num % 2 != 0)
			{
				throw new ArgumentException("Bad filter string");
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 1; i < num; i += 2)
			{
				string[] array2 = array[i].Split(new char[] { ';' });
				for (int j = 0; j < array2.Length; j++)
				{
					string text = array2[j];
					if (stringBuilder.Length != 0)
					{
						stringBuilder.Append(';');
					}
					stringBuilder.Append(text.TrimStart(new char[] { ' ' }).Substring(2));
				}
			}
			return stringBuilder.ToString();
		}
	}
}
