using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Teigha.Customization
{
    /// <summary>
    /// A contener of customization elements. This class is used instead of ArrayList.
    /// </summary>
    public class CustomizationCollection : CollectionBase
    {
        /// <summary>
        /// Parent element of the collection. Both constructors set it through Owner, and derived
        /// collections cast it to their own owner type.
        /// </summary>
        internal CustomizationElement m_Owner;

        /// <summary>
        /// Every insert, remove, set and clear sets this through OnModified. Nothing in this class
        /// resets it to false after construction.
        /// </summary>
        internal bool m_IsModified;

        protected CustomizationCollection(CustomizationElement owner)
        {
            Owner = owner;
            m_IsModified = false;
        }

        internal CustomizationCollection()
        {
            Owner = null;
            m_IsModified = false;
        }

        /// <summary>
        /// Get or set the parent Customization element for the collection
        /// </summary>
        protected CustomizationElement Owner
        {
            get
            {
                return m_Owner;
            }
            set
            {
                m_Owner = value;
            }
        }

        /// <summary>
        /// A negative index reads as null instead of throwing, but an index at or past Count still
        /// throws from the underlying list. The setter passes any index straight to the list.
        /// </summary>
        public CustomizationElement this[int index]
        {
            get
            {
                if (index >= 0)
                {
                    return (CustomizationElement)List[index];
                }
                return null;
            }
            set
            {
                List[index] = value;
            }
        }

        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        /// <summary>
        /// OnClear runs before the list is emptied, so even clearing an empty collection marks it
        /// modified.
        /// </summary>
        protected override void OnClear()
        {
            OnModified();
        }

        /// <summary>
        /// Overrides OnRemoveComplete.
        /// Marks this collection as modified whenever an element is removed.
        /// </summary>
        /// <param name="idx">Remove location</param>
        /// <param name="o">Element to remove</param>
        protected override void OnRemoveComplete(int idx, object o)
        {
            OnModified();
        }

        /// <summary>
        /// Marks the collection modified. Derived collections can override this to drop references
        /// held elsewhere to the removed object.
        /// </summary>
        protected virtual void RemoveReferences(object o)
        {
            OnModified();
        }

        /// <summary>
        /// Overrides OnInsertComplete.
        /// Marks this collection as modified whenever an element is inserted.
        /// </summary>
        /// <param name="idx">Insert location</param>
        /// <param name="o">Element to insert</param>
        protected override void OnInsertComplete(int idx, object o)
        {
            OnModified();
        }

        protected override void OnSetComplete(int idx, object oldObject, object newObject)
        {
            OnModified();
        }

        /// <summary>
        /// Update collection state.
        /// </summary>
        protected virtual void OnModified()
        {
            // This is the only place the collection records a change. An override that skips this
            // base call leaves m_IsModified false.
            m_IsModified = true;
        }

        protected virtual void PostProcessCollection(CustomizationElement owner)
        {
        }

        /// <summary>
        /// Determines whether customElement exists in the collection.
        /// </summary>
        /// <param name="customElement">CustomizationElement to find in collection</param>
        /// <returns>
        /// A value of the bool data type.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(CustomizationElement customElement)
        {
            return List.Contains(customElement);
        }

        /// <summary>
        /// Return index of the element, if exist, -1 if not.
        /// </summary>
        /// <param name="elementId">Element ElementID to find</param>
        /// <returns>
        /// Integer position of the found element or -1
        /// </returns>
        public virtual int IndexOf(string elementId)
        {
            // Linear scan using ordinal, case-sensitive string equality on ElementID. When IDs
            // repeat, the first match wins. Every stored item must be a CustomizationElement or
            // the cast throws.
            for (uint num = 0u; num < Count; num++)
            {
                if (((CustomizationElement)List[(int)num]).ElementID == elementId)
                {
                    return (int)num;
                }
            }
            return -1;
        }

        protected virtual void OnInsert(int index, CustomizationElement element)
        {
            base.OnInsert(index, element);
        }

        /// <summary>
        /// Replace existElement by newElement, if existElement exist 
        /// else does nothing.
        /// This new item MUST be a clone of the old item else everything will be lost.
        /// </summary>
        /// <param name="existElement">Element to replace</param>
        /// <param name="newElement">Element to replace with</param>
        public virtual void Replace(CustomizationElement existElement, CustomizationElement newElement)
        {
            // Removing and then inserting at the same index keeps the position. For example,
            // replacing B in [A,B,C] gives [A,X,C]. Only the first occurrence is replaced, and
            // both the remove and the insert hooks fire, so OnModified runs twice.
            if (List.Contains(existElement))
            {
                int num = List.IndexOf(existElement);
                if (num >= 0)
                {
                    List.RemoveAt(num);
                    List.Insert(num, newElement);
                }
            }
        }

        protected void MoveItems(object tabItemInsertBefore, ArrayList movedItems)
        {
        }
    }

    /// <summary>
    /// Collection to store different alias strings.
    /// </summary>
    public class AliasCollection : CustomizationCollection
    {
        internal AliasCollection()
        {
        }

        /// <summary>
        /// Hides the base indexer so that strings come back. A negative index reads as null and a
        /// negative set is ignored.
        /// </summary>
        public new string this[int index]
        {
            get
            {
                if (index >= 0)
                {
                    return (string)List[index];
                }
                return null;
            }
            set
            {
                if (index >= 0)
                {
                    List[index] = value;
                }
            }
        }

        /// <summary>
        /// Check item before adding
        /// </summary>
        /// <param name="value">Value to validate</param>
        protected override void OnValidate(object value)
        {
        }

        /// <summary>
        /// Add new string to collection
        /// </summary>
        /// <param name="alias">Value to add</param>
        /// <param name="insertBefore">Item to insert before</param>
        public void Add(string alias, string insertBefore)
        {
            // A non-null insertBefore that is not found means the alias is not added at all. Only
            // a null insertBefore appends. For example, Add("x","b") on ["a","b"] gives
            // ["a","x","b"]. Duplicates are allowed.
            if (insertBefore != null)
            {
                int idx = List.IndexOf(insertBefore);
                if (idx >= 0)
                {
                    List.Insert(idx, alias);
                }
            }
            else
            {
                List.Add(alias);
            }
        }

        public void Add(string alias)
        {
            List.Add(alias);
        }

        /// <summary>
        /// Remove string from the collection
        /// </summary>
        /// <param name="alias">Value to remove</param>
        public void Remove(string alias)
        {
            // Removes only the first equal string. Removing an absent alias does nothing.
            List.Remove(alias);
        }

        /// <summary>
        /// Remove string collection item 
        /// </summary>
        /// <param name="index">Item index</param>
        public void Remove(int index)
        {
            // A negative index is ignored, but an index at or past Count throws.
            if (index >= 0)
            {
                List.RemoveAt(index);
            }
        }

        /// <summary>
        /// Insert object into the colleciton.
        /// </summary>
        /// <param name="index">Index to insert</param>
        /// <param name="alias">String value to insert</param>
        public void Insert(int index, string alias)
        {
            // A negative index is ignored. An index equal to Count appends.
            if (index >= 0)
            {
                List.Insert(index, alias);
            }
        }

        /// <summary>
        /// Return index of the item in the collection, if exist, -1 else.
        /// </summary>
        /// <param name="alias">Value to find in collection</param>
        /// <returns>
        /// An integer value.
        /// </returns>
        public override int IndexOf(string alias)
        {
            return List.IndexOf(alias);
        }

        /// <summary>
        /// Determinates if given value exist in collection
        /// </summary>
        /// <param name="alias">Value to check</param>
        /// <returns>
        /// True if item exist else false
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(string alias)
        {
            return List.Contains(alias);
        }

        /// <summary>
        /// Copies the elements of the System.Collections.ArrayList to an System.Array
        /// compatible one-dimensional array, starting at the specified index of the
        /// target array.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional System.Array that is the destination of the values copied
        /// from System.Collections.ArrayList.
        /// </param>
        /// <param name="index">The zero-based index in array where copying begins.</param>
        public void CopyTo(string[] array, int index)
        {
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Replace one alias to another, if oldAlias is not exist then
        /// nothing happen.
        /// </summary>
        /// <param name="newAlias">New value to insert</param>
        /// <param name="oldAlias">Value to replace</param>
        public void Replace(string newAlias, string oldAlias)
        {
            // The new value comes first in the argument list. Only the first occurrence of
            // oldAlias changes, and the indexer set fires OnSetComplete, which marks the
            // collection modified.
            int num = List.IndexOf(oldAlias);
            if (num >= 0)
            {
                List[num] = newAlias;
            }
        }
    }
}
