using System;
using System.Runtime.InteropServices;

namespace Teigha.EditorInput
{
    /// <summary>
    /// A structure representing a KeywordCollection keyword.
    /// </summary>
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
        /// A new keyword starts writable. Enabled and Visible default to false, so it stays
        /// disabled and hidden until they are set.
        /// </summary>
        internal Keyword(KeywordCollection parent)
        {
            m_readOnly = false;
            m_col = parent;
        }

        /// <summary>
        /// Gets the String that will appear in the input request.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set
            {
                // Every setter throws InvalidOperationException once IsReadOnly is true.
                if (m_readOnly)
                {
                    throw new System.InvalidOperationException();
                }
                m_displayName = value;
            }
        }

        /// <summary>
        /// Gets and sets whether this Keyword is enabled.
        /// </summary>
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
                if (m_readOnly)
                {
                    throw new System.InvalidOperationException();
                }
                m_enabled = value;
            }
        }

        /// <summary>
        /// Gets the global name of this Keyword.
        /// </summary>
        public string GlobalName
        {
            get
            {
                return m_globalName;
            }
            set
            {
                if (m_readOnly)
                {
                    throw new System.InvalidOperationException();
                }
                m_globalName = value;
            }
        }

        /// <summary>
        /// Allows/disallows a keyword to be modifyable.
        /// </summary>
        public bool IsReadOnly
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_readOnly;
            }
            // Locking is one-way: once set to true, even setting it back to false throws, so the
            // keyword stays locked. Setting false while already false is allowed.
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (m_readOnly)
                {
                    throw new System.InvalidOperationException();
                }
                m_readOnly = value;
            }
        }

        /// <summary>
        /// Gets the local name of this Keyword.
        /// </summary>
        public string LocalName
        {
            get
            {
                return m_localName;
            }
            set
            {
                if (m_readOnly)
                {
                    throw new System.InvalidOperationException();
                }
                m_localName = value;
            }
        }

        /// <summary>
        /// Gets and sets whether this Keyword is visible.
        /// </summary>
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
                if (m_readOnly)
                {
                    throw new System.InvalidOperationException();
                }
                m_visible = value;
            }
        }
    }
}
