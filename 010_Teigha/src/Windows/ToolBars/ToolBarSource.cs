using System;
using System.Windows;

using Teigha.DatabaseServices;
using Teigha.Internal.Windows.ToolBars;

namespace Teigha.Windows.ToolBars
{
    /// <summary>
    /// Provides a model for a toolbar.
    /// </summary>
    public class ToolBarSource : IToolBarCustomization
    {
        /// <summary>
        /// Pointer to the native toolbar item. Nothing in this class assigns it, so it stays null
        /// unless set from elsewhere in the assembly.
        /// </summary>
        internal unsafe CFxUIToolbarItem* m_pImpl;
        
        /// <summary>
        /// Returns the raw native pointer without checking it. Callers must handle null before
        /// dereferencing it.
        /// </summary>
        internal unsafe CFxUIToolbarItem* getImpl () { return m_pImpl; }
    
        
    
        /// <summary>
        /// Construct an instance
        /// </summary>
        public ToolBarSource()
        {
        }
        /// <summary>
        /// Adds separator before the toolbar item
        /// which has been identified by the given id.
        /// </summary>
        public void AddSeparatorBeforeItem(string id)
        {
        }
        /// <summary>
        /// Adds separator before the given item.
        /// </summary>
        /// <param name="item">instance of <see cref="RibbonItem"/>.</param>        
        public void AddSeparatorBeforeItem(RibbonItem item)
        {
        }
        /// <summary>
        /// Indicates that current opearation was finished.
        /// </summary>
        public virtual void ClearMenuTargetItem()
        {
        }
        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        /// <returns></returns>
        public ToolBarSource Clone()
        {
            // Clone returns null rather than a copy, so callers have to check the result before
            // using it.
            return null;
        }
        /// <summary>
        /// Copies the state of the given instance.
        /// </summary>
        /// <param name="toolBarSource"></param>
        public virtual void CopyFrom(ToolBarSource toolBarSource)
        {
        }
        /// <summary>
        /// Gets the commands of the context menu related to the given <see cref="RibbonItem"/>.
        /// </summary>
        /// <param name="targetItem">The target item.</param>
        /// <returns></returns>
        public virtual RibbonCommandItemCollection GetContextMenuContent(RibbonItem targetItem)
        {
            // No context menu is built. Callers get null, not an empty collection.
            return null;
        }
        /// <summary>
        /// Loads the state.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public void LoadState(string xml)
        {
        }
        /// <summary>
        /// Saves the state as an XML
        /// </summary>
        /// <returns></returns>
        public string SaveState()
        {
            // Nothing is serialized. Passing this result back to LoadState gives it null, which it
            // ignores because its body is empty.
            return null;
        }
        /// <summary>
        /// Adds the separator.
        /// </summary>
        /// <param name="index">The index.</param>
        protected void AddSeparatorByItemIndex(int index)
        {
        }
        /// <summary>
        /// Copies the given collection.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        protected void CopyCollection(RibbonItemCollection target,
            RibbonItemCollection source)
        {
        }
        /// <summary>
        /// Handles the item exists exception.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="e">The <see cref="ValidateItemEventArgs"/> instance containing the event data.</param>
        protected void HandleItemExistsException(RibbonItem item, ValidateItemEventArgs e)
        {
        }
        /// <summary>
        /// Handles the item not found exception.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="e">The <see cref="ValidateItemEventArgs"/> instance containing the event data.</param>
        protected void HandleItemNotFoundException(RibbonItem item, ValidateItemEventArgs e)
        {
        }
        /// <summary>
        /// Handles the not A ribbon item exception.
        /// </summary>
        /// <param name="e">The <see cref="ValidateItemEventArgs"/> instance containing the event data.</param>
        protected void HandleNotARibbonItemException(ValidateItemEventArgs e)
        {
        }
        /// <summary>
        /// Handles the null item exception.
        /// </summary>
        /// <param name="e">The <see cref="ValidateItemEventArgs"/> instance containing the event data.</param>
        protected void HandleNullItemException(ValidateItemEventArgs e)
        {
        }
        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
        }       
        /// <summary>
        /// The items are about to be cleared from the toolbar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnCanClearItems(object sender, ValidateItemEventArgs e)
        {
        }
        /// <summary>
        /// The specified ribbon item is about to inserted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnCanInsertItem(object sender, ValidateItemEventArgs e)
        {
        }
        /// <summary>
        /// The specified ribbon item is moving to a new position in the ribbon.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnCanMoveItem(object sender, ValidateItemEventArgs e)
        {
        }
        /// <summary>
        /// The specified ribbon item is about to be removed from the ribbon.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnCanRemoveItem(object sender, ValidateItemEventArgs e)
        {
        }
        /// <summary>
        /// The new ribbon item is going to be set.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnCanSetItem(object sender, ValidateItemEventArgs e)
        {
        }

        /// <summary>
        /// Enables or disables dragging indicators in customize menu.
        /// </summary>
        /// <value><c>true</c> if dragging indicators in customize menu are disabled; otherwise, <c>false</c>.</value>
        public virtual bool AreCustomizeVisibilityItemPositionsFixed
        {
            // The getter always returns false and the setter discards its value, so an assignment
            // is never reflected in a later read.
            get { return false; }
            set {  }
        }
        /// <summary>
        /// Gets or sets a value indicating whether users are allowed to control toolbar content.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if users are allowed to control toolbar content; otherwise, <c>false</c>.
        /// </value>
        public virtual bool CanUserControlContent
        {
            // Always false, whatever was assigned. Code that checks this before letting users edit
            // the toolbar will always refuse.
            get { return false; }
            set {  }
        }
        /// <summary>
        /// Gets or sets cusomize button caption
        /// </summary>
        public virtual string CustomizeCaption
        {
            // Always null, so a caption assigned here is lost.
            get { return null; }
            set {  }
        }
        /// <summary>
        /// Gets or sets customize command.
        /// </summary>
        /// <value>The customize command.</value>
        public virtual RibbonCommandItem CustomizeCommand
        {
            // Always null. Callers that invoke the customize command must check for null first.
            get { return null; }
            set {  }
        }
        /// <summary>
        /// Gets or sets a collection of commands that are displayed in the customization menu of a toolbar.
        /// </summary>
        public virtual RibbonItemCollection CustomizeCommands
        {
            // Returns null, not an empty collection, so enumerating the result without a check
            // throws.
            get { return null; }
            set {  }
        }
        /// <summary>
        /// Gets where toolbar customize menu is displayed.
        /// </summary>
        public virtual ToolBarPopupPlacementMode CustomizeMenuPlacement
        {
            // Fixed at Bottom. Subclasses can override it because the property is virtual.
            get { return ToolBarPopupPlacementMode.Bottom; }
        }
        /// <summary>
        /// Gets a collection of commands
        /// which can be closed in the toolbar.
        /// </summary>
        public virtual RibbonItemCollection CustomizeVisibilityItems
        {
            // Null, not an empty collection.
            get { return null; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether toolbar has created a default customized menu.
        /// </summary>
        public virtual bool HasCustomizeCommand
        {
            // Always false, which agrees with CustomizeCommand always being null.
            get { return false; }
            set {  }
        }
        /// <summary>
        /// Gets or sets the horizontal alignment.
        /// </summary>
        /// <value>The horizontal alignment.</value>
        public HorizontalAlignment HorizontalAlignment
        {
            // Fixed at Center. Assignments are ignored.
            get { return HorizontalAlignment.Center; }
            set {  }
        }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id
        {
            // Always null, so no two toolbars can be told apart by Id.
            get { return null; }
            set {  }
        }
        /// <summary>
        /// Gets a value indicating whether [is customize button visible].
        /// </summary>
        public bool IsCustomizeButtonVisible
        {
            get
            {
                // new bool() is the default value of bool, which is false.
                return new bool();
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ToolBarSource"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            // The default of bool, so the toolbar always reads as disabled, whatever was assigned.
            get { return new bool(); }
            set {  }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ToolBarSource"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool IsVisible
        {
            // The default of bool, so the toolbar always reads as hidden.
            get { return new bool(); }
            set {  }
        }
        /// <summary>
        /// Gets or sets a collections of commands
        /// which will be displayed on the toolbar by default.
        /// </summary>
        public ValidatingRibbonItemCollection Items
        {
            // Null. Callers that add items must check for null before using the collection.
            get { return null; }
            set {  }
        }
        /// <summary>
        /// Gets or sets the toolbar's margin thickness.
        /// </summary>
        /// <value>The margin thickness.</value>
        public ValueType MarginThickness
        {
            // Typed as ValueType, so the value is boxed. Null here means no value at all, not a
            // zero thickness.
            get { return null; }
            set {  }
        }
        /// <summary>
        /// Gets or sets the maximum width.
        /// </summary>
        /// <value>The maximum width.</value>
        public double MaximumWidth
        {
            // Zero is returned for every size property in this class. Zero in MaximumWidth does
            // not mean "no limit" unless the caller treats it that way.
            get { return 0; }
            set {  }
        }
        /// <summary>
        /// Gets or <see cref="RibbonItem"/> opened this toolbar
        /// in the overflowed menu.
        /// </summary>
        public RibbonItem MenuTargetRibbonItem
        {
            // Always null, even while an overflow menu is open.
            get { return null; }
        }
        /// <summary>
        /// Gets or sets the minimum width.
        /// </summary>
        /// <value>The minimum width.</value>
        public double MinimumWidth
        {
            // Zero, the same as MaximumWidth, so any minimum/maximum comparison sees the two as
            // equal.
            get { return 0; }
            set {  }
        }
        /// <summary>
        /// Gets the Overflow panel wrap width.
        /// </summary>
        /// <value>The overflow panel wrap width.</value>
        public double OverflowPanelWrapWidth
        {
            // Zero. This property has no setter.
            get {return 0;}
        }
        /// <summary>
        /// Gets the overflow popup placement in case of Overflow happened.
        /// </summary>
        public virtual ToolBarPopupPlacementMode OverflowPopupPlacement
        {
            // Overflow popups open at the Top, while customize menus open at the Bottom (see
            // CustomizeMenuPlacement).
            get { return ToolBarPopupPlacementMode.Top;}
        }
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string AreCustomizeVisibilityItemPositionsFixedPropertyName = "AreCustomizeVisibilityItemPositionsFixedPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string BorderThicknessPropertyName = "BorderThicknessPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string CanUserControlContentPropertyName = "CanUserControlContentPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string CurrentWidthPropertyName = "CurrentWidthPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string CustomizeCaptionPropertyName = "CustomizeCaptionPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string CustomizeCommandPropertyName = "CustomizeCommandPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string CustomizeCommandsPropertyName = "CustomizeCommandsPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string HasCustomizeCommandPropertyName = "HasCustomizeCommandPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string HeightPropertyName = "HeightPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string HorizontalAlignmentPropertyName = "HorizontalAlignmentPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string IdPropertyName = "IdPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string IsEnabledPropertyName = "IsEnabledPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string IsVisiblePropertyName = "IsVisiblePropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string ItemsPropertyName = "ItemsPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string MarginThicknessPropertyName = "MarginThicknessPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string MaximumWidthPropertyName = "MaximumWidthPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string MinimumWidthPropertyName = "MinimumWidthPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string ResizePriorityPropertyName = "ResizePriorityPropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string ThemePropertyName = "ThemePropertyName";
        /// <summary>
        /// Property
        /// </summary>
        public static readonly string ToolBarItemStylePropertyName = "ToolBarItemStylePropertyName";
        /// <summary>
        /// Gets or sets a value indicating whether this toolbar has key tips.
        /// </summary>
        public bool AreKeyTipsSupported
        {
            // Always false, and the setter is ignored.
            get { return false; }
            set {  }
        }
        /// <summary>
        /// Gets or sets the border thickness.
        /// </summary>
        /// <value>The border thickness.</value>
        public ValueType BorderThickness
        {
            // Boxed ValueType like MarginThickness, and null for the same reason.
            get { return null; }
            set {  }
        }
        /// <summary>
        /// Gets or sets the current width.
        /// </summary>
        /// <value>The current width.</value>
        public double CurrentWidth
        {
            // Zero, whatever was assigned.
            get { return 0; }
            set {  }
        }
        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public double Height
        {
            // Zero. Any layout code that divides by Height must guard against zero.
            get { return 0; }
            set {  }
        }
    }
}
