/*
 * Holds one prompt keyword's names and its enabled and visible flags, and is tied at construction
 * to the KeywordCollection that creates it. Every setter, including the one for IsReadOnly, checks
 * the read-only flag first and throws InvalidOperationException once it is true. So setting
 * IsReadOnly to true freezes the keyword for good: nothing here can clear it.
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public sealed class Keyword
	{
		private KeywordCollection m_col;
		
		private string m_displayName;
		
		private bool m_enabled;
		
		private string m_globalName;
		
		private string m_localName;
		
		private bool m_readOnly;
		
		private bool m_visible;
		
		/// <summary>
		/// Only code in this assembly can create a keyword; it starts writable and remembers its
		/// parent collection.
		/// </summary>
		internal Keyword(KeywordCollection parent)
		{
			m_readOnly = false;
			m_col = parent;
		}
		
		public string DisplayName
		{
			get
			{
				return m_displayName;
			}
			set
			{
				bool readOnly = m_readOnly;
				if (readOnly)
				{
					throw new InvalidOperationException();
				}
				m_displayName = value;
			}
		}
		
		public bool Enabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_enabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				bool readOnly = m_readOnly;
				if (readOnly)
				{
					throw new InvalidOperationException();
				}
				m_enabled = value;
			}
		}
		
		public string GlobalName
		{
			get
			{
				return m_globalName;
			}
			set
			{
				bool readOnly = m_readOnly;
				if (readOnly)
				{
					throw new InvalidOperationException();
				}
				m_globalName = value;
			}
		}
		
		public bool IsReadOnly
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_readOnly;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// The guard applies to this setter too, so IsReadOnly can go from false to true,
				// but any later set, even to false, throws.
				bool readOnly = m_readOnly;
				if (readOnly)
				{
					throw new InvalidOperationException();
				}
				m_readOnly = value;
			}
		}
		
		public string LocalName
		{
			get
			{
				return m_localName;
			}
			set
			{
				bool readOnly = m_readOnly;
				if (readOnly)
				{
					throw new InvalidOperationException();
				}
				m_localName = value;
			}
		}
		
		public bool Visible
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_visible;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				bool readOnly = m_readOnly;
				if (readOnly)
				{
					throw new InvalidOperationException();
				}
				m_visible = value;
			}
		}
	}
}
