/*
 * A tool tip that keeps almost no text of its own. CommandName and BasicContent read and write the
 * Name and HelpString of the parent Macro, and HelpSource is the only value stored in the ToolTip
 * itself. Both constructors register the new object as the parent's ToolTip, so a ToolTip is
 * attached before any pass-through property is used. The Has* flags, EnableHelp, HelpTopic and
 * ExtendedHelpFile return fixed values and discard assignments. ToolTipContent is a separate
 * holder whose UriSource and SourceKey return null and ignore assignments.
 */
using System;
using System.Xml.Serialization;

namespace Teigha.Customization
{
    /// <summary>
    /// Represents a tool tip.
    /// </summary>
    public sealed class ToolTip : ElementBase
    {
        // String that identifies Xml content source for help string.

        public string m_pHelpSource;

        // This constructor allows copying a ToolTip (typically in preparation of
        // overwriting its values).
        public ToolTip(Macro parent, ToolTip that) : base(parent)
        {
            // Registers on the parent first, so parent.ToolTip points at this copy before any
            // values are copied into it.
            parent.ToolTip = this;
            string commandName;
            // The source's BasicContent is its own parent Macro's HelpString, so this writes that
            // text into the new parent. When both tool tips share one parent, these writes change
            // nothing.
            string str = that.BasicContent;
            ((Macro)m_Parent).HelpString = str;
            commandName = that.CommandName;
            ((Macro)m_Parent).Name = commandName;
            // The help source is the only field copied directly, and only the string reference is
            // taken.
            m_pHelpSource = that.m_pHelpSource;
        }

        // This constructor is used for menu customization framework objects
        // in the process of dynamic construction.
        public ToolTip(Macro parent) : base(parent)
        {
            // Attaching to the parent here is what lets CommandName and BasicContent forward to
            // it.
            parent.ToolTip = this;
        }

        public Macro Parent
        {
            get
            {
                return (Macro)m_Parent;
            }
            // Setting Parent to null makes the next use of CommandName or BasicContent throw
            // NullReferenceException.
            set
            {
                m_Parent = value;
            }
        }

        /// <summary>
        /// Each Has* flag reports false regardless of the parent. For example, HasCommandName stays
        /// false even when CommandName returns a non-empty name.
        /// </summary>
        public bool HasCommandName
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public bool HasEnableHelp
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public bool HasHelpSource
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public bool HasHelpTopic
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public bool HasBasicContent
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        protected bool HasContent
        {
            get
            {
                return false;
            }
        }

        public string CommandName
        { 
             get 
             {
                 // Reads straight through to the parent, so a rename made on the Macro shows up
                 // here, and the reverse.
                 return ((Macro)m_Parent).Name;

             }
             set 
             {
                 ((Macro)m_Parent).Name = value;

             }
           
        }

        //-----------------------------------------------------------------------------
        public bool EnableHelp
        { 
             get 
             {
                 return false;
             }
             set 
             {
             }
        }

        //-----------------------------------------------------------------------------
        public string HelpSource
        { 
            get 
            {
                // Returns whatever was last assigned or copied in, and null by default.
                return m_pHelpSource;
            }
            set 
            {
                m_pHelpSource = value;
            }
        
        }
        //-----------------------------------------------------------------------------
        public string HelpTopic
        { 
            get 
            {
                return null;
            }
            set 
            {
            }
        }

        //-----------------------------------------------------------------------------
        public string BasicContent
        {
            get 
            {
                // The same pass-through as CommandName, applied to the parent's HelpString.
                return ((Macro)m_Parent).HelpString;
            }
            set 
            {
                ((Macro)m_Parent).HelpString = value;
            }
        }

        //-----------------------------------------------------------------------------
        public string ExtendedHelpFile
        { 
             get 
             {
                 return null;
             }
             set 
             {
             }
        }
    }


    public sealed class ToolTipContent
    {
        // Internal implementation object.
        internal object   pImpl;

        // constructor

        public ToolTipContent()
        {
        }

        //-----------------------------------------------------------------------------
        public string UriSource 
        {
            get 
            {
                return null;
            }
            set 
            {
            }
        }


        //-----------------------------------------------------------------------------
        public string SourceKey 
        {
            get 
            {
                return null;
            }
            set 
            {
            }
        }
    }
}
