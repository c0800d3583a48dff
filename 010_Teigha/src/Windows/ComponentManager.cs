/*
 * Gives static access to the application's ribbon control, application menu and Quick Access
 * Toolbar source, and defines the ribbon item classes RibbonButton, RibbonListButton,
 * RibbonSplitButton, RibbonSeparator and RibbonMenuButton. The static menu and toolbar objects are
 * built once, when the type is first used, while the ribbon control is fetched through
 * RibbonServices on each read. In the button classes, internal setters store a value in a field
 * and then refresh the button's style, and getters read that field back. Each event keeps its
 * handlers in a delegate field and is fired only through an internal raise_ method.
 */
using System;
using System.Windows.Media;

using System.Windows.Threading;

using Teigha.Internal;

using Teigha.Windows.ToolBars;
using Teigha.Ribbon;

namespace Teigha.Windows
{
    /// <summary>
    /// Singleton service pattern
    /// </summary>    
    public class ComponentManager
    {
        /// <summary>
        /// Stays null until the first handler is added, and becomes null again once the last one is
        /// removed; raise_ItemInitialized relies on that to tell when nobody is listening.
        /// </summary>
        private static EventHandler<RibbonItemEventArgs> m_pItemInitialized = null;

        /// <summary>
        /// The runtime runs this once, before the first use of any static member of
        /// ComponentManager or the first instance it creates, so ApplicationMenu and
        /// QuickAccessToolBar never return null to callers.
        /// </summary>
        static ComponentManager()
        {
            // Static field initializers run before the static constructor body, so the "= null"
            // initializers on the fields below take effect first and then these assignments
            // replace them.
            m_ApplicationMenu = new ApplicationMenu();
            m_QuickAccessToolBarSource = new Teigha.Windows.ToolBars.QuickAccessToolBarSource();
        }

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public ComponentManager()
        {
        }

        /// <summary>
        /// Gets an <see cref="Teigha.Windows.RibbonControl"/> for this Company's ribbon menu items.
        /// </summary>
        static public RibbonControl Ribbon
        {
            // Reading this the first time makes RibbonServices create the RibbonPaletteSet, whose
            // constructor builds the RibbonControl; later reads return that same control for as
            // long as RibbonServices keeps the same palette set.
            get { return Teigha.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl; }
        }

        /// <summary>
        /// Assigned by the static constructor; internal so other classes in the assembly can
        /// replace the menu that the public property hands out.
        /// </summary>
        internal static ApplicationMenu m_ApplicationMenu = null;
        /// <summary>
        /// Gets a <see cref="Teigha.Windows.ApplicationMenu"/> for this Company's ribbon menu items.
        /// </summary>
        static public ApplicationMenu ApplicationMenu
        {
            get { return m_ApplicationMenu; }
        }

        /// <summary>
        /// Set by the static constructor, so the public QuickAccessToolBar getter returns one
        /// shared object for the whole application.
        /// </summary>
        internal static Teigha.Windows.ToolBars.QuickAccessToolBarSource m_QuickAccessToolBarSource = null;
        /// <summary>
        /// Gets the <see cref="Teigha.Windows.ToolBars.QuickAccessToolBarSource"/> object for Quick Access Toolbar.
        /// </summary>
        static public Teigha.Windows.ToolBars.QuickAccessToolBarSource QuickAccessToolBar
        {
            get { return m_QuickAccessToolBarSource; }
        }

        /// <summary>
        /// Occurs when a ribbon item has been initialized.
        /// </summary>
        static public event EventHandler<RibbonItemEventArgs> ItemInitialized
        {
            // Delegate combination does not check for duplicates, so adding the same handler twice
            // makes it run twice on each raise.
            add
            {
                m_pItemInitialized += value;
            }
            // Removes the most recently added matching handler; removing one that was never added
            // leaves the list unchanged.
            remove
            {
                m_pItemInitialized -= value;
            }
        }
        /// <summary>
        /// Handlers run one after another, in the order they were added, on the caller's thread; if
        /// one throws, the rest are skipped and the exception reaches the caller.
        /// </summary>
        static internal void raise_ItemInitialized(object sender, RibbonItemEventArgs e)
        {
            if (m_pItemInitialized != null)
                m_pItemInitialized(sender, e);
        }
    }

    /// <summary>
    /// Represents a button on the ribbon user interface.
    /// </summary>
    public partial class RibbonButton : RibbonCommandItem, IRibbonTextProperties
    {
        /// <summary>
        /// Text
        /// </summary>
        internal string m_Text;
        /// <summary>
        /// Image
        /// </summary>
        internal ImageSource m_Image;
        /// <summary>
        /// Large image
        /// </summary>
        internal ImageSource m_LargeImage;
        /// <summary>
        /// Size
        /// </summary>
        internal RibbonItemSize m_Size;
        /// <summary>
        /// Show text flag
        /// </summary>
        internal bool m_bShowText;
        /// <summary>
        /// Show image flag
        /// </summary>
        internal bool m_bShowImage;
        /// <summary>
        /// Name
        /// </summary>
        internal string m_Name;
        /// <summary>
        /// Passes the native item pointer on to RibbonCommandItem; RibbonButton stores no copy of
        /// the pointer itself.
        /// </summary>
        internal unsafe RibbonButton(CFxUIRibbonItem* pImpl) : base(pImpl) { }
        
        #region ImpObjEd Specific
        /// <summary>
        /// Gets or sets the orientation of the button's display.
        /// </summary>
        public System.Windows.Controls.Orientation Orientation
        {
            get
            {
                return System.Windows.Controls.Orientation.Horizontal;
            }
            set
            {                
            }
        }
        
        /// <summary>
        /// Stores the flag first and then rebuilds the style, so UpdateButtonStyle reads the new
        /// value rather than the old one. SetShowText and SetRibbonSize follow the same order.
        /// </summary>
        internal override void SetShowImage(bool A_0)
        {
            m_bShowImage = A_0;
            UpdateButtonStyle();
        }
        internal override void SetShowText(bool A_0)
        {
            m_bShowText = A_0;
            UpdateButtonStyle();
        }
        /// <summary>
        /// Returns the field that SetRibbonSize writes; before any call it holds the default value
        /// of RibbonItemSize.
        /// </summary>
        internal override RibbonItemSize GetRibbonSize()
        {
            return m_Size;
        }
        internal override void SetRibbonSize(RibbonItemSize A_0)
        {
            m_Size = A_0;
            UpdateButtonStyle();
        }
        /// <summary>
        /// The automatic name is taken from the item's text through GetText, so changing the text
        /// also changes this name.
        /// </summary>
        internal override string GetAutoName()
        {
            return GetText();
        }        
        internal override string GetDescription()
        {
            return null;
        }
        internal override void setDescription(string A_0)
        {            
        }        
        internal override object GetTooltip()
        {
            return null;
        }
        internal override void SetTooltip(object A_0)
        {
        }        
        internal override object CloneItem()
        {
            return null;
        }        
        #endregion

        #region PaletteSource

        public override void CopyFrom(RibbonItem source)
        {
        }

        #endregion
    }
    /// <summary>
    /// Represents a split button on the ribbon user interface.
    /// </summary>
    public abstract class RibbonListButton : RibbonButton
    {
        #region Fields

        /// <summary>
        /// Items.
        /// </summary>
        internal RibbonItemCollection m_Items;
        #endregion

        #region Events

        /// <summary>
        /// DropDownOpened.
        /// </summary>
        internal EventHandler<System.EventArgs> m_pDropDownOpened;
        /// <summary>
        /// DropDownClosed.
        /// </summary>
        internal EventHandler<System.EventArgs> m_pDropDownClosed;
        #endregion

        #region Constructrors

        /// <summary>
        /// Construct an instance.
        /// </summary>
        public RibbonListButton()
        {
        }
        #endregion

        #region PaletteSource

        /// <summary>
        /// Copies the state of the given instance.
        /// </summary>
        /// <param name="source"></param>
        public override void CopyFrom(RibbonItem source)
        {
        }

        #endregion

        #region Subscription
        /// <summary>
        /// Raised when the drop-down is opened.
        /// </summary>
        public event EventHandler<System.EventArgs> DropDownOpened
        {
            // Subscriptions go to m_pDropDownOpened, an internal field, so code in this assembly
            // can also read or fire the delegate directly.
            add
            {
                m_pDropDownOpened += value;
            }

            remove
            {
                m_pDropDownOpened -= value;
            }
        }
        /// <summary>
        /// Fires DropDownOpened only when at least one handler is subscribed; the sender and event
        /// arguments are passed through unchanged.
        /// </summary>
        internal void raise_DropDownOpened(object sender, EventArgs e)
        {
            if (m_pDropDownOpened != null)
                m_pDropDownOpened(sender, e);
        }
        /// <summary>
        /// Raised when the drop-down is closed.
        /// </summary>

        public event EventHandler<System.EventArgs> DropDownClosed
        {
            add
            {
                m_pDropDownClosed += value;
            }

            remove
            {
                m_pDropDownClosed -= value;
            }
        }
        /// <summary>
        /// Works the same way as raise_DropDownOpened, but for the handlers subscribed to
        /// DropDownClosed.
        /// </summary>
        internal void raise_DropDownClosed(object sender, EventArgs e)
        {
            if (m_pDropDownClosed != null)
                m_pDropDownClosed(sender, e);
        }
        #endregion
    }
    /// <summary>
    /// Represents a split button on the ribbon user interface.
    /// </summary>
    public partial class RibbonSplitButton : RibbonListButton
    {
        #region RibbonItem

        /// <summary>
        /// Follows RibbonButton's store-then-refresh order but rebuilds with
        /// UpdateSplitButtonStyle; SetShowImage is not overridden here, so the inherited version
        /// still refreshes through UpdateButtonStyle.
        /// </summary>
        internal override void SetShowText(bool A_0)
        {
            m_bShowText = A_0;
            UpdateSplitButtonStyle();
        }
        /// <summary>
        /// Reads m_Size, the field inherited from RibbonButton, which SetRibbonSize below writes.
        /// </summary>
        internal override RibbonItemSize GetRibbonSize()
        {
            return m_Size;
        }
        /// <summary>
        /// Stores the new size before UpdateSplitButtonStyle runs, so the refreshed style reflects
        /// that size.
        /// </summary>
        internal override void SetRibbonSize(RibbonItemSize s)
        {
            m_Size = s;
            UpdateSplitButtonStyle();
        }
        #endregion

        #region PaletteSource

        /// <summary>
        /// Copies the state of the given instance.
        /// </summary>
        /// <param name="source"></param>
        public override void CopyFrom(RibbonItem source)
        {
        }

        #endregion
    }

    /// <summary>
    /// Represents a separator on the ribbon user interface.
    /// </summary>
    public class RibbonSeparator : RibbonItem
    {
        #region Cotr
        /// <summary>
        /// Passes the native item pointer on to RibbonItem; the overrides that follow return fixed
        /// values and their setters store nothing.
        /// </summary>
        internal unsafe RibbonSeparator(CFxUIRibbonItem *pImpl) : base(pImpl) { }
        #endregion
        
        #region OverrideVirtualMehods

        internal override ImageSource GetImage()
        {
            return null;
        }

        internal override void SetImage(ImageSource A_0)
        {
        }        
        internal override ImageSource GetLargeImage()
        {
            return null;
        }
        internal override void SetLargeImage(ImageSource A_0)
        {
        }
        internal override bool GetShowImage()
        {
            return false;
        }
        internal override void SetShowImage(bool A_0)
        {
        }
        internal override bool GetShowText()
        {
            return false;
        }
        internal override void SetShowText(bool A_0)
        {
        }        
        internal override bool GetIsVisible()
        {
            return false;
        }
        internal override void SetVisible(bool A_0)
        {
        }
        internal override bool GetIsEnable()
        {
            return false;
        }
        internal override void SetEnable(bool A_0)
        {
        }
        /// <summary>
        /// Always reports Standard, because SetRibbonSize below does not store the size it is
        /// given.
        /// </summary>
        internal override RibbonItemSize GetRibbonSize()
        {
            return RibbonItemSize.Standard;
        }

        internal override void SetRibbonSize(RibbonItemSize A_0)
        {
        }
        internal override string GetAutoName()
        {
            return null;
        }
        internal override string GetText()
        {
            return null;
        }
        internal override void SetText(string A_0)
        {
        }
        internal override string GetDescription()
        {
            return null;
        }
        internal override void setDescription(string A_0)
        {
        }
        internal override object GetTooltip()
        {
            return null;
        }
        internal override void SetTooltip(object A_0)
        {
        }

        /// <summary>
        /// Returns null, so a caller that clones a separator through CloneItem gets no object back.
        /// </summary>
        internal override object CloneItem()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Copies the state of the given instance.
        /// </summary>
        /// <param name="source"></param>
        public override void CopyFrom(RibbonItem source)
        {
        }
    }
    /// <summary>
    /// Represents a Menu button on the ribbon user interface.
    /// </summary>
    public class RibbonMenuButton : RibbonListButton
    {
        /// <summary>
        /// Constructs an instance
        /// </summary>
        public RibbonMenuButton()
        {
        }

        #region RibbonItem OverridenMethods
        #region ImpObjEd Specific

        /// <summary>
        /// Text
        /// </summary>
        internal string m_Text;
        /// <summary>
        /// Image
        /// </summary>
        internal ImageSource m_Image;
        /// <summary>
        /// Large image
        /// </summary>
        internal ImageSource m_LargeImage;
        /// <summary>
        /// Size
        /// </summary>
        internal RibbonItemSize m_Size;
        /// <summary>
        /// Show text flag
        /// </summary>
        internal bool m_bShowText;
        /// <summary>
        /// Show image flag
        /// </summary>
        internal bool m_bShowImage;
        /// <summary>
        /// Name
        /// </summary>
        internal string m_Name;
        internal override ImageSource GetImage()
        {
            return null;
        }

        internal override void SetImage(ImageSource A_0)
        {
        }
        internal override ImageSource GetLargeImage()
        {
            return null;
        }
        internal override void SetLargeImage(ImageSource A_0)
        {
        }
        internal override bool GetShowImage()
        {
            return false;
        }
        internal override void SetShowImage(bool A_0)
        {
        }
        internal override bool GetShowText()
        {
            return false;
        }
        internal override void SetShowText(bool A_0)
        {
        }
        
        internal override RibbonItemSize GetRibbonSize()
        {
            return RibbonItemSize.Standard;
        }
        internal override void SetRibbonSize(RibbonItemSize A_0)
        {
        }
        internal override string GetAutoName()
        {
            return null;
        }
        internal override string GetText()
        {
            return null;
        }
        internal override void SetText(string A_0)
        {
        }
        internal override string GetDescription()
        {
            return null;
        }
        internal override void setDescription(string A_0)
        {
        }
        internal override object GetTooltip()
        {
            return null;
        }
        internal override void SetTooltip(object A_0)
        {
        }
        internal override object CloneItem()
        {
            return null;
        }
        #endregion
        #endregion
    }
}
