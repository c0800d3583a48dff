/*
 * Holds MenuMacro items in the inherited List and tells the owning MenuGroup about changes made
 * through the public members. Add, Insert and the indexer setter call OnMenuMacroAdded, and
 * Remove(MenuMacro) calls OnMenuMacroRemoved. Remove(int) only marks the group modified.
 * AddInternal appends silently. Null macros are ignored by Add, Remove, Insert and Contains. The
 * base collection hooks are overridden to do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Teigha.Customization
{
    public class MenuMacroCollection : MenuGroupItemsCollection
    {
        public MenuMacroCollection(MenuGroup menugroup)
        {
            m_MenuGroup = menugroup;
        }

        public MenuMacroCollection() { }

        /// <summary>
        /// Appends without notifying the MenuGroup, so there is no OnMenuMacroAdded call and the
        /// group is not marked modified.
        /// </summary>
        public void AddInternal(MenuMacro menuMacro)
        {
            this.List.Add(menuMacro);
        }


        public MenuMacro this[int index]
        {
            get
            {
                return (MenuMacro)this.List[index];
            }
            // The replaced macro is not reported as removed; only the new value is reported as
            // added, and this happens even when it is null.
            set
            {
                this.List[index] = value;
                if (m_MenuGroup != null)
                    m_MenuGroup.OnMenuMacroAdded(value);
            }
        }

        public void Add(MenuMacro menuMacro)
        {
            if (menuMacro != null)
            {
                this.List.Add(menuMacro);
                if (m_MenuGroup != null)
                    m_MenuGroup.OnMenuMacroAdded(menuMacro);
            }
        }

        public void Remove(MenuMacro element)
        {
            if (element != null)
            {
                this.List.Remove(element);
                if (m_MenuGroup != null)
                    m_MenuGroup.OnMenuMacroRemoved(element);
            }
        }

        /// <summary>
        /// Negative indexes are ignored. Unlike Remove(MenuMacro), this calls only SetIsModified,
        /// not OnMenuMacroRemoved.
        /// </summary>
        public void Remove(int index)
        {
            if (index >= 0)
            {
                List.RemoveAt(index);
                if (m_MenuGroup != null)
                    m_MenuGroup.SetIsModified();
            }
        }

        public void Insert(int index, MenuMacro value)
        {
            if (index >= 0 && value != null)
            {
                List.Insert(index, value);
                if (m_MenuGroup != null)
                    m_MenuGroup.OnMenuMacroAdded(value);
            }
        }

        public override int IndexOf(string macroID)
        {
            // Defers entirely to the base lookup by macro id.
            return base.IndexOf(macroID);
        }

        public int IndexOf(MenuMacro item)
        {
            return List.IndexOf(item);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(MenuMacro value)
        {
            if (value != null)
                return List.Contains(value);
            return false;
        }

        /// <summary>
        /// Copies only when array is non-null, index is non-negative and index is below the current
        /// count; otherwise nothing happens and no exception is raised.
        /// </summary>
        public void CopyTo(MenuMacro[] array, int index)
        {
            if (array != null && index >= 0 && index < List.Count)
            {
                List.CopyTo(array, index);
            }
        }

        /// <summary>
        /// This and the next three overrides are empty, so the base collection's clear, insert and
        /// remove hooks do nothing for this collection.
        /// </summary>
        protected override void OnClear()
        {
            return;
        }

        protected override void OnRemoveComplete(int idx, object o)
        {
            return;
        }

        protected override void RemoveReferences(object o)
        {
            return;
        }

        protected override void OnInsertComplete(int idx, object o)
        {
            return;
        }

        /// <summary>
        /// Stays null after the parameterless constructor, and then none of the members above
        /// notify anyone.
        /// </summary>
        internal MenuGroup m_MenuGroup;
    }
};
