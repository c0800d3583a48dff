using System.Windows;
using System.Xml.Serialization;


namespace Teigha.Customization
{
    /// <summary>
    /// Represents a rowpanel in the FxUI.
    /// </summary>
    public class RibbonRowPanel : AbstractRibbonSubPanel
    {
        /// <summary>
        /// The native row panel that this object wraps, set only by the constructor.
        /// </summary>
        internal unsafe Teigha.Customization.CFxUIRibbonRowPanel* m_pImpl;

        /// <summary>
        /// Child items of this row panel, owned by this object.
        /// </summary>
        internal RibbonItemCollection  m_Coll;

        internal unsafe Teigha.Customization.CFxUIRibbonRowPanel* getImpl()
        {
            return m_pImpl;
        }
        
        /// <summary>
        /// The same pointer as m_pImpl, cast to the base item type for code that works on any
        /// RibbonItem.
        /// </summary>
        internal unsafe override Teigha.Customization.CFxUIRibbonItem* getUIImpl()
        {
            return (CFxUIRibbonItem*)m_pImpl;
        }
        /// <summary>
        /// Constructor of RibbonRowPanel class.
        /// </summary>
        internal unsafe RibbonRowPanel(Teigha.Customization.CFxUIRibbonRowPanel* pRowPanel, RibbonItem ribbonItem)
            : base(ribbonItem)
        {
            // Stored before the child collection is created, so the pointer is set when the
            // collection is handed this panel as its owner.
            m_pImpl = pRowPanel;
            m_Coll = new RibbonItemCollection(this);
        }

        /// <summary>
        /// Manage the resizing event
        /// </summary>
        public RibbonRowPanelResizeStyle ResizeStyle { 
            get { 
                // Always DoNotResize; assignments are ignored.
                return RibbonRowPanelResizeStyle.DoNotResize;
            }
            set {
            }
        }
        /// <summary>
        /// Returns a collection of ribbon item objects.
        /// </summary>
        public RibbonItemCollection Items {
            get {
                return m_Coll;
            }
        }

        /// <summary>
        /// Efficiently check if the input object is the correct type to be added to
        /// this collection
        /// </summary>
        /// <param name="item">Item to verify</param>
        /// <returns>True if the input item is the correct type for this collection</returns>
        public new static bool IsValidChildType(RibbonItem item)
        {
            // Always false, so every item is rejected as a child type by this check.
            return false;
        }
        /// <summary>
        /// Copy the properties from the source button item.
        /// </summary>
        /// <param name="source">The source button item</param>
        private void CopyProperties(RibbonItem source)
        {
        }

        /// <summary>
        /// Copy the source button item.
        /// </summary>
        /// <param name="source">The source button item</param>
        public override void CopyFrom(RibbonItem source)
        {
        }
        
        /// <summary>
        ///  Replace the old button item with the input button item
        /// </summary>
        /// <param name="element">The new button item to replace the old element </param>
        public override void Replace(CustomizationElement element)
        {
        }
        
        /// <summary>
        ///  Fill the propery bag with the propery represents the ribbon RibbonButtonStyle
        /// </summary>
        /// <param name="bag">The property bag to fill</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }
    }
}
