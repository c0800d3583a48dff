using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Teigha.Customization
{
    public abstract class RibbonItem : CustomizationElement
    {
        private string m_Text;

        private string m_ID;

        private bool m_IsHiddenInEditor;

        public RibbonItem(CustomizationElement parent) : base(parent)
        {
            // Text and ID start as empty strings, not null.
            m_Text = "";
            m_ID = "";
            m_IsHiddenInEditor = false;
        }

        internal virtual unsafe CFxUIRibbonItem* getUIImpl()
        {
            return (CFxUIRibbonItem*)IntPtr.Zero;
        }

        /// <summary>
        /// Identifier of the item
        /// </summary>
        public string Id
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        /// <summary>
        /// Text associated with the item
        /// </summary>
        public virtual string Text
        {
            get
            {
                return m_Text;
            }
            set
            {
                m_Text = value;
            }
        }

        /// <summary>
        /// If true this item is not visible in any UI editors such as the customize dialog.
        /// Use this value to insert new parts of the workspace that users of prior version of your applcation
        /// will not know about. By hiding this item prior versions of your application will not change because
        /// of the addition of the new items.
        /// </summary>
        public bool IsHiddenInEditor
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_IsHiddenInEditor;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_IsHiddenInEditor = value;
            }
        }

        protected void SetTextNoUpdate(string value)
        {
        }

        /// <summary>
        /// Clone instance object.
        /// </summary>
        /// <param name="parent">The parent of current element.</param>
        /// <param name="bCloneElementID">If true is specified then the ElementID is cloned 
        /// otherwise a new one is generated.</param>
        /// <returns>New instance of object.</returns>
        protected virtual RibbonItem MigrateClone(CustomizationElement parent, [MarshalAs(UnmanagedType.U1)] bool bCloneElementID)
        {
            return null;
        }

        /// <summary>
        /// Determine the type of ribbon item <paramref name="itemCandidate="/> is suitable
        /// to be a child item for this item.
        /// </summary>
        /// <param name="itemCandidate">A ribbon item</param>
        /// <returns>true if candidate is allowed</returns>
        /// <remarks>The base class always returns false.  Derived clases that allow
        /// children must override this.</remarks>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsAllowedChildType(RibbonItem itemCandidate)
        {
            // The base class rejects every candidate. Only overrides can accept children.
            return false;
        }

        public RibbonItem Clone()
        {
            RibbonItem ribbonItem = null;
            // Matches exact types only. Any other type, including subclasses of the listed ones,
            // makes Clone return null. The parent casts need a RibbonRoot parent for panel and tab
            // sources, a RibbonTabSource parent for panel references and a RibbonItem parent for
            // rows, and throw otherwise.
            if (GetType() == typeof(RibbonButton))
            {
                ribbonItem = new RibbonButton((CustomizationElement)(object)base.Parent);
            }
            else if (GetType() == typeof(RibbonCommandButton))
            {
                ribbonItem = new RibbonCommandButton((CustomizationElement)(object)base.Parent);
            }
            else if (GetType() == typeof(RibbonPanelSource))
            {
                ribbonItem = new RibbonPanelSource((RibbonRoot)(object)base.Parent);
            }
            else if (GetType() == typeof(RibbonPanelSourceReference))
            {
                ribbonItem = new RibbonPanelSourceReference((RibbonTabSource)(object)base.Parent);
            }
            else if (GetType() == typeof(RibbonRow))
            {
                ribbonItem = new RibbonRow((RibbonItem)(object)base.Parent);
            }
            else if (GetType() == typeof(RibbonSeparator))
            {
                ribbonItem = new RibbonSeparator((CustomizationElement)(object)base.Parent);
            }
            else if (GetType() == typeof(RibbonSplitButton))
            {
                ribbonItem = new RibbonSplitButton((CustomizationElement)(object)base.Parent);
            }
            else if (GetType() == typeof(RibbonTabSource))
            {
                ribbonItem = new RibbonTabSource((RibbonRoot)(object)base.Parent);
            }
            if (ribbonItem != null)
            {
                ribbonItem.m_ID = m_ID;
                ribbonItem.Text = Text;
                // The clone takes the same ElementID as the source.
                ribbonItem.ElementID = base.ElementID;
                ribbonItem.m_IsHiddenInEditor = m_IsHiddenInEditor;
                // CopyFrom runs last, so a type-specific override sees the common fields already
                // copied.
                ribbonItem.CopyFrom(this);
            }
            return ribbonItem;
        }

        private void CopyProperties(RibbonItem item)
        {
        }

        public virtual void CopyFrom(RibbonItem item)
        {
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="element">
        /// </param>
        public override void Replace(CustomizationElement element)
        {
        }

        /// <summary>
        /// Retrieves the MenuMacro object
        /// If the element is a MenuMacroReference then the referenced macro is returned. 
        /// If the element is a MacroID the UI is searched to find the referenced macro
        /// </summary>
        /// <returns>
        /// A MenuMacro value or null.
        /// </returns>
        public virtual MenuMacro GetMenuMacro()
        {
            return null;
        }

        public override void SetIsModified()
        {
        }

        protected virtual void GetMenuMacros(Collection<MenuMacro> menuMacros)
        {
        }

        protected override string GetUIDPrefix()
        {
            return null;
        }

        /// <summary>
        /// Fill element properties into property bag
        /// </summary>
        /// <param name="bag">Bag of properties of the element</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }

        /// <summary>
        /// This method is called after the custom element was created.
        /// Future modifications will be placed through modified action.
        /// </summary>
        /// <param name="parent">Parent colleciton.</param>
        protected override void PostProcess(ElementBase parent)
        {
        }

        protected void IssueUID()
        {
        }

        protected MenuMacro CloneMenuMacro(string macroId, RibbonItem item)
        {
            return null;
        }

        internal virtual void OnChildItemAdd(RibbonItem item)
        {
        }

        internal virtual void OnChildItemInsert(int index, RibbonItem item)
        {
        }

        internal virtual void OnChildItemRemove(RibbonItem item)
        {
        }

        internal virtual void OnChildItemRemove(int index)
        {
        }
    }
}
