/*
 * Keeps Toolbar items in the inherited List alongside a name-keyed dictionary of weak references.
 * FindToolbarWithName and FindToolbar, which accepts a native string, look toolbars up there. Add,
 * Remove and Insert report the change to m_MenuGroup and update the dictionary only when that
 * group is non-null. AddInternal updates the list and dictionary without notifying. Several
 * members return fixed results: AddToolbar and IsNameFree return false, and the alias finder and
 * Clone overloads return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Xml.XPath;

namespace Teigha.Customization
{
    [XmlType]
    public class ToolbarCollection : MenuGroupItemsCollection
    {
        internal MenuGroup m_MenuGroup;
        internal ToolbarItemCollection m_ToolbarItem;
        /// <summary>
        /// Maps toolbar names to weak references, so an entry can remain after its toolbar has been
        /// collected; lookups then give null.
        /// </summary>
        internal Dictionary<String, WeakReference> m_ToolbarDictionary;

        internal ToolbarCollection(MenuGroup menugroup)
        {
            m_MenuGroup = menugroup;
            m_ToolbarDictionary = new Dictionary<string, WeakReference>();
        }

        internal void AddInternal(Toolbar toolbar)
        {
            this.List.Add(toolbar);
            // Indexer assignment lets a later toolbar with the same name replace the earlier
            // entry; a null Name throws ArgumentNullException.
            m_ToolbarDictionary[toolbar.Name] = new WeakReference(toolbar);
        }

        public Toolbar this[int index]
        {
            get
            {
                // A negative index returns null instead of reaching the list.
                if (index >= 0)
                {
                    return (Toolbar)this.List[index];
                }
                return null;
            }
            set
            {
                if (index >= 0)
                {
                    // Only the list slot changes: neither the name dictionary nor m_MenuGroup is
                    // told, so name lookups keep whatever entry they already had.
                    List[index] = value;
                }
            }
        }

        public StringCollection AllAliases
        {
            get
            {
                // A new empty collection is created on every read, so changes to the returned
                // collection are not kept.
                return new StringCollection();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool AddToolbar(Toolbar toolbar, object obj)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsNameFree(string toolbarName)
        {
            return false;
        }

        /// <summary>
        /// Returns null when the dictionary is null, the name is absent or the toolbar has been
        /// collected; a null toolbarName makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public Toolbar FindToolbarWithName(string toolbarName)
        {
            WeakReference wr = null;
            if (m_ToolbarDictionary != null)
            {
                if (m_ToolbarDictionary.ContainsKey(toolbarName))
                {
                    wr = null;
                    m_ToolbarDictionary.TryGetValue(toolbarName, out wr);
                    if (wr.IsAlive)
                    {
                        return (Toolbar)wr.Target;
                    }
                }
                return null;
            }
            return null;
        }

        public Toolbar FindToolbarWithAlias(string toolbarAlias)
        {
            return null;
        }

        /// <summary>
        /// An empty virtual hook that derived collections can override; nothing shown here calls
        /// it.
        /// </summary>
        protected virtual void PostProcessCollection(MenuGroup owner)
        {

        }

        public void Add(Toolbar toolbar)
        {
            // The toolbar is appended even without a MenuGroup, but it is then neither reported
            // nor entered in the name dictionary.
            List.Add(toolbar);
            if (m_MenuGroup != null)
            {
                m_MenuGroup.OnToolbarItemAdded(toolbar);
                m_ToolbarDictionary[toolbar.Name] = new WeakReference(toolbar);
            }
        }

        public void Remove(Toolbar toolbar)
        {
            // The list removal always happens; the notification and the dictionary removal require
            // m_MenuGroup, and a null toolbar skips the dictionary step.
            List.Remove(toolbar);
            if (m_MenuGroup != null)
            {
                m_MenuGroup.OnToolbarItemRemoved(toolbar);
                if (toolbar != null)
                    m_ToolbarDictionary.Remove(toolbar.Name);

            }
        }

        public void Insert(int index, Toolbar value)
        {
            // A negative index does nothing at all, unlike PopMenuCollection.Insert, which appends
            // in that case.
            if (index >= 0)
            {
                List.Insert(index, value);
                if (m_MenuGroup != null)
                {
                    m_MenuGroup.OnToolbarItemInsert(index, value);
                    m_ToolbarDictionary[value.Name] = new WeakReference(value);
                }

            }

        }

        public int IndexOf(Toolbar value)
        {
            return List.IndexOf(value);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(Toolbar value)
        {
            return List.Contains(value);
        }

        public void CopyTo(Toolbar[] array, int index)
        {
            List.CopyTo(array, index);
        }

        public Toolbar Clone(Toolbar sourceToolbar, Toolbar insertBefore, ref ContainerCloneAction action)
        {
            return null;
        }

        public override CustomizationElement Clone(CustomizationElement source, CustomizationElement insertBefore, ref ContainerCloneAction action)
        {
            return null;
        }

        private Toolbar CloneFromPopmenu(PopMenu sourceMenu, Toolbar insertBefore, ref ContainerCloneAction action)
        {
            return null;
        }

        private void stripDuplicateAliases(AliasCollection aliases)
        {
            return;
        }

        /// <summary>
        /// Converts the native name with NativeStrings.GetUnicodeChars and then follows the same
        /// lookup rules as FindToolbarWithName.
        /// </summary>
        unsafe internal Toolbar FindToolbar(CFxString* name)
        {
            WeakReference currentMacro = null;
            if (m_ToolbarDictionary != null)
            {
                string currentString = new string(NativeStrings.GetUnicodeChars(name));
                if (m_ToolbarDictionary.ContainsKey(currentString))
                {
                    currentMacro = null;
                    m_ToolbarDictionary.TryGetValue(currentString, out currentMacro);
                    // A key that is present but whose target has been collected falls through to
                    // the null return below.
                    if (currentMacro.IsAlive)
                    {
                        return (Toolbar)currentMacro.Target;
                    }
                }
                return null;
            }

            return null;
        }
    };
};
