using System;
using System.Runtime.InteropServices;

namespace Teigha.Customization
{
    /// <summary>
    /// A collection (ArrayList) of RibbonItems
    /// </summary>
    public abstract class RibbonItemCollection : CustomizationCollection
    {
        /// <summary>
        /// Create clone of the source item and insert it before insertBefore item.
        /// </summary>
        /// <param name="source">Item to clone</param>
        /// <param name="insertBefore">Item to insert before</param>
        /// <returns>The cloned item.</returns>
        public abstract RibbonItem Clone(RibbonItem source, RibbonItem insertBefore);

        public RibbonItem this[string elementId]
        {
            get
            {
                return null;
            }
        }

        public RibbonItem this[int index]
        {
            get
            {
                // Goes through the base indexer, so a negative index yields null. A non-RibbonItem
                // element throws on the cast.
                return (RibbonItem)(object)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Validate ribbon item on insert
        /// </summary>
        /// <param name="idx">Ribbon item position</param>
        /// <param name="o">Ribbon value to validate</param>
        protected override void OnInsertComplete(int idx, object o)
        {
        }

        /// <summary>
        /// Create clone element and insert before insertBefore element.
        /// If insertBefore is null the new element inserted at the end of the collection.
        /// </summary>
        /// <param name="source">Element to clone</param>
        /// <param name="insertBefore">Element to insert before</param>
        /// <param name="action">
        /// Container action.
        /// </param>
        /// <returns>
        /// The cloned element.
        /// </returns>
        public virtual CustomizationElement Clone(CustomizationElement source, CustomizationElement insertBefore, ref ContainerCloneAction action)
        {
            return null;
        }

        /// <summary>
        /// This method is called after the custom element was created.
        /// Future modifications will be placed through modified action.
        /// </summary>
        /// <param name="owner">Parent MenuGroup</param>
        protected override void PostProcessCollection(CustomizationElement owner)
        {
        }

        /// <summary>
        /// Add a RibbonItem to *this.
        /// </summary>
        /// <param name="item">
        /// RibbonItem instance.
        /// </param>
        public virtual void Add(RibbonItem item)
        {
        }

        /// <summary>
        /// Remove the RibbonItem at position <paramref name="index="/> from *this.
        /// </summary>
        /// <param name="index">
        /// Index of item to remove.
        /// </param>
        public virtual void Remove(int index)
        {
        }

        /// <summary>
        /// Remove the RibbonItem <paramref name="item="/> from *this.
        /// </summary>
        /// <param name="item">
        /// Item to remove.
        /// </param>
        public virtual void Remove(RibbonItem item)
        {
        }

        /// <summary>
        /// Insert the RibbonItem <paramref name="value="/> at <paramref name="index="/>.
        /// </summary>
        /// <param name="index">
        /// Index where the item will be inserted.
        /// </param>
        /// <param name="value">
        /// Item to insert.
        /// </param>
        public virtual void Insert(int index, RibbonItem value)
        {
        }

        /// <summary>
        /// Return index of the element, if exist, -1 if not.
        /// </summary>
        /// <param name="value">Ribbon item to find in collection</param>
        /// <returns>
        /// Position of the found element or -1
        /// </returns>
        public virtual int IndexOf(RibbonItem value)
        {
            return 0;
        }

        /// <summary>
        /// Determinates if given item with specific ValueID exist in collection
        /// </summary>
        /// <param name="elementId">Value to check</param>
        /// <returns>
        /// True if item exist else false
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(string elementId)
        {
            return false;
        }

        /// <summary>
        /// Determinates if given element exist in collection
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <returns>
        /// True if item exist else false
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(RibbonItem value)
        {
            return false;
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
        public virtual void CopyTo(RibbonItem[] array, int index)
        {
        }

        /// <summary>
        /// Uses the parameterless base constructor, so Owner starts null.
        /// </summary>
        public RibbonItemCollection()
        {
        }
    }
}
