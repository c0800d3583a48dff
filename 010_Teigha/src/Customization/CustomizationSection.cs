using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Teigha.Customization
{
    /// <summary>
    /// A customization section loaded from a CUI file, holding its menu group.
    /// </summary>
    [XmlRoot(IsNullable=false)]
    [XmlType]
    public partial class CustomizationSection : ElementBase
    {
        private MenuGroup m_MenuGroup;

        private PartialCuiFileCollection m_PartialCuiFiles;

        private string m_FileName;

        /// <summary>
        /// One static dictionary is shared by all sections. It holds weak references, so an entry
        /// does not keep a section alive. It is created on the first call to GetCustomizations.
        /// </summary>
        private static Dictionary<string, WeakReference> m_CustomiszationSections = null;

        /// <summary>
        /// Return the dictionary of customization sections, creating it on first use.
        /// </summary>
        /// <returns>Dictionary of customization sections</returns>
        internal static Dictionary<string, WeakReference> GetCustomizations()
        {
            if (m_CustomiszationSections == null)
            {
                m_CustomiszationSections = new Dictionary<string, WeakReference>();
            }
            return m_CustomiszationSections;
        }

        /// <summary>
        /// Loads a CUI file give a file name and a menu group name.
        /// </summary>
        /// <param name="fileName">
        /// The name of the CUI XML file that defines the widgets for the menu.
        /// The CUI file contains a TDCUISection element that contains a Menus
        /// element and a Menu element with a Name attribute that matches this.MenuGroupName
        /// </param>
        /// <param name="menuGroupName">The name of of the MenuGroup to load from the CUI file</param>
        /// <param name="readOnly">TRUE if the file is read only, FALSE if it is writable</param>
        /// <param name="showMessageBox">Set if the user should be informed about wrong data</param>
        /// <param name="partsToLoad">Parts of cui file, which should be loadede. If is NULL all file is loaded.</param>
        /// <param name="itemsToSkip">Strig ids of items, which should be skipped while loading.</param>
        public CustomizationSection(string fileName, string menuGroupName, [MarshalAs(UnmanagedType.U1)] bool readOnly, [MarshalAs(UnmanagedType.U1)] bool showMessageBox, string[] partsToLoad, string[] itemsToSkip)
        {
            // Every constructor records itself as the current section in a static field, so the
            // most recently constructed section wins.
            m_CustomizationSection = this;
            ElementBase._currentCS = this;
        }

        public CustomizationSection(string fileName, string[] partsToLoad)
        {
            m_CustomizationSection = this;
            ElementBase._currentCS = this;
            // This overload passes false and no group name. Only the menuGroupName overload passes
            // true with the name.
            m_MenuGroup = GetCustomizationGroup(fileName, false, null);
        }

        public CustomizationSection(string fileName, string menuGroupName)
        {
            m_CustomizationSection = this;
            ElementBase._currentCS = this;
            m_MenuGroup = GetCustomizationGroup(fileName, true, menuGroupName);
            // Only this overload records the file name. The others leave m_FileName null.
            m_FileName = fileName;
        }

        public CustomizationSection(string fileName, [MarshalAs(UnmanagedType.U1)] bool readOnly, [MarshalAs(UnmanagedType.U1)] bool showMessageBox)
        {
            m_CustomizationSection = this;
            ElementBase._currentCS = this;
            m_MenuGroup = GetCustomizationGroup(fileName, false, null);
        }

        public CustomizationSection(string fileName, [MarshalAs(UnmanagedType.U1)] bool readOnly)
        {
            m_CustomizationSection = this;
            ElementBase._currentCS = this;
            m_MenuGroup = GetCustomizationGroup(fileName, false, null);
        }

        public CustomizationSection(string fileName)
        {
            m_CustomizationSection = this;
            ElementBase._currentCS = this;
            // Only the single-argument overload marks the section modified, and it does so before
            // the group is loaded.
            SetIsModified();
            m_MenuGroup = GetCustomizationGroup(fileName, false, null);
        }

        /// <summary>
        /// Contains all available menu groups
        /// </summary>
        public MenuGroup MenuGroup
        {
            get
            {
                return m_MenuGroup;
            }
        }

        public virtual string MenuGroupName
        {
            get
            {
                // Requires a menu group to be loaded. With a null group this throws.
                return m_MenuGroup.Name;
            }
        }

        /// <summary>
        /// MenuGroup name which will be use to save
        /// Please carefuly as user can just modified menu group name before
        /// the module will be unloadad
        /// </summary>
        public virtual string MenuGroupDisplayName
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public bool IsModified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The section counts as modified if either its own flag or its menu group's flag
                // is set. A null group counts as unchanged.
                MenuGroup menuGroup;
                bool hasChange = false;
                menuGroup = m_MenuGroup;
                if (menuGroup != null)
                {
                    hasChange = menuGroup.m_IsModified;
                }
                return (m_IsModified || hasChange);
            }
        }

        /// <summary>
        /// Set this element as modified.
        /// </summary>
        public override void SetIsModified()
        {
            base.SetIsModified();
        }
    }
}
