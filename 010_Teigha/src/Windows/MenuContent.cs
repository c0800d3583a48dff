/*
 * Holds an application menu's contents. The constructor creates an empty application menu item
 * collection and an empty ribbon item collection, and it subscribes a handler to changes in the
 * ribbon item collection.
 */
using System.Collections.Specialized;
using System.Windows;
using Teigha.Core;
using Teigha.Ribbon;
using Teigha.UI;
using Teigha.Runtime;
using Teigha.DatabaseServices;
namespace Teigha.Windows
{
    /// <summary>
    /// Represents the contained item in applicaion menu.
    /// </summary>
    public partial class MenuContent
    {
        internal unsafe CFxUIWorkspace* m_pCurrentWorkSpace;
        internal ApplicationMenuItemCollection m_pApplicationMenuItemCol;
        internal RibbonItemCollection m_pRibbonItemColl;
        public MenuContent()
        {
            m_pApplicationMenuItemCol = new ApplicationMenuItemCollection();
            m_pRibbonItemColl = new RibbonItemCollection();
            // Because the handler is attached during construction, changes made through Items
            // afterwards reach OnCollectionChangedInRibbonItemColl.
            m_pRibbonItemColl.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnCollectionChangedInRibbonItemColl);
        }
        public RibbonItemCollection Items
        {
            get { return m_pRibbonItemColl; }
        }
        public RibbonItemCollection OpenDocuments
        {
            // OpenDocuments and recentDocuments both return null, so callers get no collection
            // from either.
            get { return null; }
        }
        public RibbonItemCollection recentDocuments
        {
            get { return null; }
        }
    }
}
