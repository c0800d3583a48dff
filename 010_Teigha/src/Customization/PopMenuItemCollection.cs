using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Teigha.Customization
{
    /// <summary>
    /// A collection (ArrayList) of PopMenuItemBase
    /// </summary>
    public class PopMenuItemCollection : CustomizationCollection
    {
        internal unsafe CFxUIMenuItemCollection* m_pImpl;

        internal unsafe CFxUIMenuItemCollection* getImpl()
        {
            return m_pImpl;
        }

        internal void AddInternal(PopMenuItemBase item)
        {
            List.Add(item);
        }

        /// <summary>
        /// The owner must be a PopMenu, because the mutators cast Owner to PopMenu and throw
        /// InvalidCastException otherwise.
        /// </summary>
        public PopMenuItemCollection(CustomizationElement owner) : base(owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// A negative index reads as null and a negative set is ignored. A set notifies the owner
        /// as an addition, not a replacement.
        /// </summary>
        public new PopMenuItemBase this[int index]
        {
            get
            {
                if (index >= 0)
                {
                    return (PopMenuItemBase)List[index];
                }
                return null;
            }
            set
            {
                if (index >= 0)
                {
                    List[index] = value;
                    ((PopMenu)(object)Owner).OnPopMenuItemAdded(value);
                }
            }
        }

        protected override void OnValidate(object value)
        {
        }

        /// <summary>
        /// Add item to popmenu
        /// </summary>
        /// <param name="popMenuItem">Popmupitem to insert into PopMenu</param>
        public void Add(PopMenuItemBase popMenuItem)
        {
            // The list is updated before the owner is notified, so the owner already sees the item
            // in the collection.
            List.Add(popMenuItem);
            ((PopMenu)(object)Owner).OnPopMenuItemAdded(popMenuItem);
        }

        /// <summary>
        /// Remove popmenuitem from collection
        /// </summary>
        /// <param name="element">Item to remove</param>
        public void Remove(PopMenuItemBase element)
        {
            // The owner is notified even when the element was not in the collection.
            List.Remove(element);
            ((PopMenu)(object)Owner).OnPopMenuItemRemoved(element);
        }

        /// <summary>
        /// Remove item from collection by position
        /// </summary>
        /// <param name="index">Position of removing item</param>
        public void Remove(int index)
        {
            // A negative index is ignored with no notification. An index at or past Count throws
            // before the owner is notified.
            if (index >= 0)
            {
                List.RemoveAt(index);
                ((PopMenu)(object)Owner).OnPopMenuItemRemoved(index);
            }
        }

        /// <summary>
        /// Insert object into the colleciton.
        /// If index is less then 0 the value side be add to the end of the collection.
        /// </summary>
        /// <param name="index">Index to insert</param>
        /// <param name="element">Item to insert</param>
        public void Insert(int index, PopMenuItemBase element)
        {
            // A negative index appends and notifies the owner with an add, not an insert.
            if (index >= 0)
            {
                List.Insert(index, element);
                ((PopMenu)(object)Owner).OnPopMenuItemInserted(index, element);
            }
            else
            {
                List.Add(element);
                ((PopMenu)(object)Owner).OnPopMenuItemAdded(element);
            }
        }

        /// <summary>
        /// Replace existElement by newElement, if existElement exist 
        /// else does nothing.
        /// This new item MUST be a clone of the old item else everything will be lost.
        /// </summary>
        /// <param name="existElement">Element to replace</param>
        /// <param name="newElement">Element to replace with</param>
        public void Replace(PopMenuItemBase existElement, PopMenuItemBase newElement)
        {
        }

        /// <summary>
        /// Return index of the element, if exist, -1 if not.
        /// </summary>
        /// <param name="element">
        /// Element to find in collection
        /// </param>
        /// <returns>
        /// Position of the found element or -1
        /// </returns>
        public int IndexOf(PopMenuItemBase element)
        {
            // Uses the elements' Equals, which is reference equality unless an element type
            // overrides it.
            return List.IndexOf(element);
        }

        /// <summary>
        /// Determinates if given element exist in collection
        /// </summary>
        /// <param name="element">Item to check</param>
        /// <returns>
        /// True if item exist else false
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(PopMenuItemBase element)
        {
            return List.Contains(element);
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
        public void CopyTo(PopMenuItemBase[] array, int index)
        {
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Create clone element and insert before insertBefore element.
        /// If insertBefore is null the new element inserted at the end of the collection.
        /// </summary>
        /// <param name="sourceMenuItem">Element to clone</param>
        /// <param name="insertBefore">Element to insert before</param>
        /// <returns>
        /// The cloned item.
        /// </returns>
        public PopMenuItemBase Clone(PopMenuItemBase sourceMenuItem, PopMenuItemBase insertBefore)
        {
            return null;
        }
    }
}
