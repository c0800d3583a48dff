using System;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.DatabaseServices;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetFileNameForOpen and GetFileNameForSave methods on the Editor object,
	/// which return a file name. 
	/// </summary>
	public class PromptFileNameResult : PromptResult
	{
		private string[] m_files;
		private bool m_readOnly;

		/// <summary>
		/// The file array is never filled here, so it stays null; the chosen name is only in
		/// StringResult.
		/// </summary>
		internal PromptFileNameResult(PromptStatus eStatus, string strFile, bool readOnly)
			: base (eStatus, strFile)
		{
			m_readOnly = readOnly;
		}

		/// <summary>
		/// Converts the PromptResult to its String representation using the specified format provider.
		/// </summary>
		/// <param name="provider">Format provider.</param>
		/// <returns>A string containing the name of the value and the String that would be returned if 
		/// GetString was called on the Editor object directly.</returns>
		public string ToString(IFormatProvider provider)
		{
			// Both ToString overloads return null rather than text, so callers must allow for a
			// null string.
			return null;
		}

		/// <summary>
		/// Converts the PromptResult to its String representation.
		/// </summary>
		/// <returns>A string containing the name of the value and the String that would be returned if 
		/// GetString was called on the Editor object directly.</returns>
		public override string ToString()
		{
			return null;
		}

		/// <summary>
		/// Gets a bool indicating when a read only file was selected.  You cannot save to this file.
		/// </summary>
		public bool ReadOnly 
		{
			get 
			{
				return m_readOnly; 
			} 
		}
	}
}
