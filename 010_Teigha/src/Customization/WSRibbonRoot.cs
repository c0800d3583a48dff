namespace Teigha.Customization
{
    /// <summary>
    /// Workspace ribbon settings. Every value here is fixed, setters are ignored, and the lookup
    /// and clone members return null.
    /// </summary>
    public class WSRibbonRoot : CustomizationElement
    {
        public WSRibbonRoot()
        {
        }

        /// <summary>
        /// Returns a collection of ribbon tab source ref objects.
        /// </summary>
        public WorkspaceRibbonTabCollection WorkspaceTabs
        {
            // Always null, so callers must not enumerate it without a null check.
            get { return null; }
        }

        /// <summary>
        /// Manage the auto-hide mode
        /// </summary>
        public RibbonAutoHideMode AutoHideMode
        {
            get
            {
                // Always HidePanel, whatever was assigned.
                return RibbonAutoHideMode.HidePanel;
            }
            set
            {
            }
        }

        /// <summary>
        /// Manage the lock mode
        /// </summary>
        public RibbonLockModes LockMode
        {
            get
            {
                // Always LockAll, whatever was assigned.
                return RibbonLockModes.LockAll;
            }
            set
            {
            }
        }
        /// <summary>
        /// Show the panel title in horizontal orientation
        /// </summary>
        public bool ShowPanelTitleInHorizontalOrientation { get { return false; } set { } }

        /// <summary>
        /// Show the panel title in vertical orientation
        /// </summary>
        public bool ShowPanelTitleInVerticalOrientation { get { return false; } set { } }

        /// <summary>
        /// Make a copy of this WS Ribbon Root
        /// </summary>
        /// <returns>The copy</returns>
        public WSRibbonRoot Clone()
        {
            // Always null, so there is no copy to use.
            return null;
        }

        /// <summary>
        /// Copy the properties from the source ribbon item.
        /// </summary>
        /// <param name="item">The source ribbon item</param>
        private void CopyProperties(WSRibbonRoot item)
        {
        }

        /// <summary>
        /// Set WSRibbonRoot from the input item
        /// </summary>
        /// <param name="item">The source item</param>
        public virtual void CopyFrom(WSRibbonRoot item)
        {
        }
        /// <summary>
        /// Replace the WS ribbon root
        /// </summary>
        /// <param name="element">The WSRibbonRoot to be used to replace the old WS Ribbon Root</param>
        public override void Replace(CustomizationElement element)
        {
        }
        /// <summary>
        /// Get the specified WSRibbonTabSourceRef given the qualified menugroupname for the input id.
        /// </summary>
        /// <param name="sMenuGroupName">The name of the menu group</param>
        /// <param name="id">The given Id</param>
        /// <returns>The ws ribbon tab source ref found</returns>
        public WSRibbonTabSourceReference FindTabReference(string sMenuGroupName, string id)
        {
            // Always null, whatever group name or id is given.
            return null;
        }

        /// <summary>
        /// Clear the WS ribbon root
        /// </summary>
        protected void Clear()
        {
        }

        /// <summary>
        /// Method to do the last step of customization process
        /// </summary>
        /// <param name="parent">The parent element of this ws ribbon root</param>
        protected override void PostProcess(ElementBase parent)
        {
        }

    }
}
