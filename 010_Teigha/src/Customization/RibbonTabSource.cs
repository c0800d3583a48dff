using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Win=Teigha.Windows;

using Teigha.Windows;

using dt = System.Type;

namespace Teigha.Customization
{
    /// <summary>
    /// Represents a ribbon tab in the FxUI.
    /// </summary>
    public class RibbonTabSource : RibbonItem, ICustomizationContainer
    {
        /// <summary>
        /// The native ribbon tab this object wraps; it is set only by the internal constructor and
        /// never freed here.
        /// </summary>
        internal unsafe Teigha.Customization.CFxUIRibbonTab* m_pImpl;

        /// <summary>
        /// The panel references of this tab. This field is returned both by Items and by
        /// get_ContainerCollection, so both see the same list.
        /// </summary>
        internal RibbonPanelSourceReferenceCollection m_Coll;
        internal AliasCollection m_Aliases;
        /// <summary>
        /// Returns the native tab pointer typed as a tab, for callers that need more than the
        /// RibbonItem view.
        /// </summary>
        internal unsafe Teigha.Customization.CFxUIRibbonTab* getImpl()
        {
            return m_pImpl;
        }

        /// <summary>
        /// The same pointer as m_pImpl, cast to the base item type, so code that works on any
        /// RibbonItem reaches the same native object.
        /// </summary>
        internal unsafe override Teigha.Customization.CFxUIRibbonItem* getUIImpl()
        {
            return (CFxUIRibbonItem*)m_pImpl;
        }
        /// <summary>
        ///  Constructor used exclusively by RootBase class
        /// </summary>
        internal unsafe RibbonTabSource(Teigha.Customization.CFxUIRibbonTab* pRibbonTab, RibbonRoot root) 
            : base(root) 
        {
            // Assigned before the collections are built, so m_pImpl is already set when the panel
            // collection receives this tab as its owner.
            m_pImpl = pRibbonTab;
            m_Coll = new RibbonPanelSourceReferenceCollection(this, root);
            m_Aliases = new AliasCollection();
        }
        /// <summary>
        ///  Add ribbon panel reference
        /// </summary>
        internal void AddInternal(RibbonPanelSourceReference ribbonTabSourceRef)
        {
            // Adds to the collection through its internal path, not the public Add, so loading
            // does not go through the public add route.
            m_Coll.AddInternal(ribbonTabSourceRef);
        }
        /// <summary>
        /// Get/Set aliases
        /// </summary>
        public AliasCollection Aliases
        { 
            get
            {
                return m_Aliases;
            }
        }
        /// <summary>
        /// Returns a collection of panel reference objects.
        /// </summary>
        public RibbonPanelSourceReferenceCollection Items
        { 
            get
            {
                return m_Coll;
            }
        }
        /// <summary>
        /// Return the collection the object is attached to.
        /// </summary>
        public virtual CustomizationCollection get_ContainerCollection()
        {
            // Returns the same instance as Items, so a change through either view shows in the
            // other.
            return m_Coll; 
        }


        /// <summary>
        /// Not used
        /// </summary>
        public string KeyTip
        { 
            get 
            {
                // Always null; values that are set are dropped.
                return null;
            }
            set 
            {
            }
        }
        /// <summary>
        /// Not used
        /// </summary>
        public TabWorkspaceBehavior WorkspaceBehavior
        { 
            get 
            {
                // Always AddTabOnly, whatever was assigned.
                return TabWorkspaceBehavior.AddTabOnly;
            }
            set 
            {
            }
        }
        /// <summary>
        /// Not used
        /// </summary>
        public ContextualTabDisplayType DisplayType
        { 
            get 
            {
                // Always Full, whatever was assigned.
                return ContextualTabDisplayType.Full;
            }
            set 
            {
            }

        }
        /// <summary>
        /// Find a ribbon panel with specified ID.
        /// </summary>
        /// <param name="id">The string ID value</param>
        /// <returns>A ribbon panel found or null</returns>
        public RibbonPanelSourceReference Find(string id)
        {
            // Always returns null, so callers must treat every id as not found.
            return null;
        }
	    /// <summary>
        /// Fills the propery bag with the property representing the item
        /// </summary>
        /// <param name="bag">The property bag to fill</param>
        public override void FillPropertyBag (IPropertyBag bag)
        {
        }

        /// <summary>
        /// Copy the properties from the source ribbon tab.
        /// </summary>
        /// <param name="source">The source ribbon tab</param>
        private void CopyProperties(RibbonItem source)
        {
        }

        /// <summary>
        /// Copy the source ribbon tab.
        /// </summary>
        /// <param name="source">The source ribbon tab</param>
        public override void CopyFrom (RibbonItem source)
        {
            // An exact type match, so a subclass of RibbonTabSource copies nothing. Only Name and
            // DefaultDisplay are copied; panels and aliases are not.
            if (source.GetType() == typeof(RibbonTabSource))
            {
                RibbonTabSource src = (RibbonTabSource)source;
                this.Name = src.Name;
                this.DefaultDisplay = src.DefaultDisplay;
            }
        }

        /// <summary>
        ///  Replace the old ribbon tab with the input element
        /// </summary>
        /// <param name="element">The new Element to replace the old element</param>
        public override void Replace(CustomizationElement element)
        {
        }
        /// <summary>
        /// method to perform last step of customization process
        /// </summary>
        /// <param name="parent">The parent object of this element</param>
        protected override void PostProcess(ElementBase parent)
        {
        }
    }
}
