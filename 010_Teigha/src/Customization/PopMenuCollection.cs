/*
 * Keeps PopMenu items in the inherited List alongside a name-keyed dictionary of weak references
 * that serves FindPopWithName. Add, Remove and Insert update the list and report the change to the
 * Owner MenuGroup. They touch the dictionary only when Owner is non-null, while AddInternal and
 * the indexer setter update it regardless. AllAliases, IsNameFree, both AddPopMenu overloads,
 * FindPopWithAlias, NextAlias and both Clone overloads return fixed results (null or false), so
 * alias lookup and cloning yield nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace Teigha.Customization
{
    [XmlType]
    public class PopMenuCollection : MenuGroupItemsCollection
    {
        /// <summary>
        /// Maps menu names to weak references, so a name can remain after its menu has been
        /// collected; lookups then return null.
        /// </summary>
        internal Dictionary<string, WeakReference> m_PopMenuDictioneryName;

        internal PopMenuCollection(MenuGroup menugroup)
        {
            this.Owner = menugroup;
            this.m_PopMenuDictioneryName = new Dictionary<string, WeakReference>();
        }

        internal void AddInternal(PopMenu popmenu)
        {
            this.List.Add(popmenu);
            // Indexer assignment means a second menu with the same name replaces the earlier entry
            // instead of throwing; a null Name throws ArgumentNullException from the dictionary.
            this.m_PopMenuDictioneryName[popmenu.Name] = new WeakReference(popmenu);
        }

        public StringCollection AllAliases
        {
            get
            {
                return null;
            }
        }



        public PopMenu this[int index]
        {
            get
            {
                // A negative index returns null instead of reaching the list.
                if (index >= 0)
                {
                    return (PopMenu)(this.List[index]);
                }
                return null;
            }
            set
            {
                if (index >= 0)
                {
                    // The new value is reported as added; the name dictionary follows the
                    // replacement.
                    PopMenu oldMenu = (PopMenu)(this.List[index]);
                    // The old name is removed before the new one is stored. If both menus are
                    // called "File", the new entry survives; doing it the other way round would
                    // delete it.
                    if (oldMenu != null)
                        this.m_PopMenuDictioneryName.Remove(oldMenu.Name);
                    List[index] = value;
                    Owner.OnPopMenuAdded(value);
                    if (value != null)
                        this.m_PopMenuDictioneryName[value.Name] = new WeakReference(value);
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool AddPopMenu(PopMenu popMenu, PopMenu insertBefore)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool AddPopMenu(PopMenu pm)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsNameFree(string pmName)
        {
            return false;
        }

        /// <summary>
        /// The dictionary-based lookup returns null when the dictionary is null, the name is absent
        /// or the menu has been collected; a null pmName makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public PopMenu FindPopWithName(string pmName)
        {
            WeakReference wr = null;
            if (m_PopMenuDictioneryName != null)
            {
                if (m_PopMenuDictioneryName.ContainsKey(pmName))
                {
                    wr = null;
                    m_PopMenuDictioneryName.TryGetValue(pmName, out wr);
                    if (wr.IsAlive)
                    {
                        return (PopMenu)wr.Target;
                    }
                }
                return null;
            }
            return null;
        }

        public PopMenu FindPopWithAlias(string pmAlias)
        {
            return null;
        }

        /// <summary>
        /// Returns null whichever value isContext has.
        /// </summary>
        public string NextAlias([MarshalAs(UnmanagedType.U1)] bool isContext)
        {
            if(isContext)
                return null;
            return null;
        }

        public void Add(PopMenu popMenu)
        {
            // The menu is appended even without an Owner, but it is then neither reported nor
            // entered in the name dictionary.
            List.Add(popMenu);
            MenuGroup mGroup = Owner;
            if (mGroup != null)
            {
                mGroup.OnPopMenuAdded(popMenu);
                this.m_PopMenuDictioneryName[popMenu.Name] = new WeakReference(popMenu);
            }
        }

        public void Remove(PopMenu popMenu)
        {
            // The list removal happens first and always; the Owner notification and the dictionary
            // removal follow only when Owner is non-null.
            List.Remove(popMenu);
            MenuGroup mGroup = Owner;
            if (mGroup != null)
            {
                mGroup.OnPopMenuRemoved(popMenu);
                if (popMenu != null)
                    this.m_PopMenuDictioneryName.Remove(popMenu.Name);

            }
        }

        public void Remove(int index)
        {
            if (index >= 0)
            {
                // The menu is read before RemoveAt so that its name is still available for the
                // dictionary. Owner is notified by index while the item is still in place.
                PopMenu mMenu = this[index];
                Owner.OnPopMenuRemoved(index);
                if (mMenu != null)
                    this.m_PopMenuDictioneryName.Remove(mMenu.Name);
                List.RemoveAt(index);
            }
        }

        public void Insert(int index, PopMenu value)
        {
            // A negative index appends instead of inserting, and the change is reported as
            // OnPopMenuAdded rather than OnPopMenuInsert.
            if (index >= 0)
            {
                MenuGroup mGroup = Owner;
                List.Insert(index, value);
                if (mGroup != null)
                {
                    mGroup.OnPopMenuInsert(index, value);
                    this.m_PopMenuDictioneryName[value.Name] = new WeakReference(value);
                }
            }
            else
            {
                List.Add(value);
                MenuGroup mGroup = Owner;
                if (mGroup != null)
                {
                    mGroup.OnPopMenuAdded(value);
                    this.m_PopMenuDictioneryName[value.Name] = new WeakReference(value);
                }
            }
        }

        public int IndexOf(PopMenu value)
        {
            return List.IndexOf(value);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(PopMenu value)
        {
            return List.Contains(value);
        }

        public void CopyTo(PopMenu[] array, int index)
        {
            // Copies straight through to the list with no argument checks, unlike the
            // MenuMacroCollection version.
            List.CopyTo(array, index);
        }

        public PopMenu Clone(PopMenu sourceMenu, PopMenu insertBefore, ref ContainerCloneAction action)
        {
            return null;
        }

        public override CustomizationElement Clone(CustomizationElement source, CustomizationElement insertBefore, ref ContainerCloneAction action)
        {
            return null;
        }
    };
};
