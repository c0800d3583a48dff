/*
 * Keeps a file prompt's status and chosen file name in the base result, plus whether the file was
 * picked read-only.
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptFileNameResult : PromptResult
	{
		private string[] m_files;
		
		private bool m_readOnly;
		
		/// <summary>
		/// The file name becomes the base string result, so StringResult returns it.
		/// </summary>
		internal PromptFileNameResult(PromptStatus eStatus, string strFile, [MarshalAs(UnmanagedType.U1)] bool readOnly) : base(eStatus, strFile)
		{
			m_readOnly = readOnly;
		}
		
		public string ToString(IFormatProvider provider)
		{
			return null;
		}
		
		public override string ToString()
		{
			return null;
		}
		
		public bool ReadOnly
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_readOnly;
			}
		}
	}
}
