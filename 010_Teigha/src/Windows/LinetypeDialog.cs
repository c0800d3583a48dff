using System;
using System.Windows;
using System.Windows.Controls;

using Teigha.Runtime;
using Teigha.DatabaseServices;


namespace Teigha.Windows
{
    /// <summary>
    /// This class represents a UI linetype dialog
    /// </summary>
    public sealed partial class LinetypeDialog
    {        
        #region Fields
        /// <summary>
        /// the variable to store selected linetype object ID
        /// </summary>
        internal ObjectId m_objectId;
        /// <summary>
        /// the are specify if to include ByBlock and ByLayer ID
        /// </summary>
        internal bool m_byBlockLayer;
        #endregion
        #region Constructors
        /// <summary>
        /// LinetypeDialog constructor
        /// </summary>
        public LinetypeDialog()
        {
            // Set before ShowDialog runs, so the dialog starts with ByBlock and ByLayer included.
            m_byBlockLayer = true;
            // The dialog is shown from the constructor, so it appears as soon as the object is
            // created, before a caller can set Linetype or IncludeByBlockByLayer.
            ShowDialog();            
        }        
        /// <summary>
        /// Method to show the dialog.
        /// </summary>
        public Nullable<bool> ShowModal()
        {
            // Always false, so the caller's result means the dialog was not accepted.
            return false;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the selected linetype object ID.
        /// </summary>
        public ObjectId Linetype
        {
            // Holds whatever was last assigned. ShowModal never changes it.
            get { return m_objectId; }
            set { m_objectId = value; }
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
