using System;

namespace Teigha.Windows
{
    using Runtime;
    using DatabaseServices;
    /// <summary>
    /// This class represents a UI LineWeight dialog
    /// </summary>
    public sealed class LineWeightDialog
    {
        #region Fields
        /// <summary>
        /// the variable to store the lineweight
        /// </summary>
        internal LineWeight m_lineWt;
        /// <summary>
        /// the are specify if to include ByBlock and ByLayer ID
        /// </summary>
        internal bool m_byBlockLayer;
        #endregion
        #region Constructors
        /// <summary>
        /// LineWeightDialog constructor
        /// </summary>
        public LineWeightDialog()
        {
            // Starts at ByLineWeightDefault, so reading LineWeight before setting it gives the
            // default, not a specific weight.
            m_lineWt = LineWeight.ByLineWeightDefault;
            // Includes ByBlock and ByLayer unless the caller turns this off.
            m_byBlockLayer = true;
        }
        /// <summary>
        /// Method to show the dialog of the defined type.
        /// </summary>
        public Nullable<bool> ShowModal()
        {            
            // Always false, so LineWeight keeps its last assigned value.
            return false;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Get or set the LineWeight.
        /// </summary>
        public LineWeight LineWeight
        {
            get { return m_lineWt; }
            set { m_lineWt = value; }
        }
        /// <summary>
        /// When set to true, includes ByBlock and ByLayer in the object returned.
        /// </summary>
        public bool IncludeByBlockByLayer
        {
            get { return m_byBlockLayer; }
            set { m_byBlockLayer = value; }
        }
        #endregion
    }
}
