using System;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Returned as the result of a GetSelection method. 
	/// </summary>
	/// <remarks>This class is not derivable as of AutoCAD 2008.</remarks>
    public sealed class PromptSelectionResult 
    {
        PromptStatus m_status;
        SelectionSet m_value;

        /// <summary>
        /// Does not derive from PromptResult, so it has no StringResult; the selection set wraps
        /// the native pointer and, when bAutoDeleteSS is set, is asked to own it.
        /// </summary>
        internal unsafe PromptSelectionResult(PromptStatus retcode, CFxSelectionSet* pSSet,
            bool bAutoDeleteSS)
        {
            m_status = retcode;
            m_value = new SelectionSetDelayMarshalled(pSSet, bAutoDeleteSS);
        }

        /// <summary>
        /// Converts the PromptSelectionResult to its String representation using the specified format
        /// provider. 
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>A string containing the name of the value and the string that would be returned
        /// if GetString was called on the Editor object directly.</returns>
        public string ToString(IFormatProvider provider)
        {
            // Formats the selection set itself, not its members.
            return String.Format(provider, "({0},{1})", Status, Value);
        }

        /// <summary>
        /// Converts the PromptSelectionResult to its String representation.
        /// </summary>
        /// <returns>A string containing the name of the value and the String that would be returned
        /// if GetString was called on the Editor object directly.</returns>
        public sealed override string ToString()
        {
            return ToString(null);
        }

        /// <summary>
        /// Indicates the success or failure of the GetSelection operation.
        /// </summary>
        public PromptStatus Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Gets a selection set containing the entities selected from the GetSelection method.
        /// </summary>
        public SelectionSet Value
        {
            get { return m_value; }
        }

    }
}
