using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

using Teigha.Runtime;
using Teigha.Internal;

namespace Teigha.Windows
{
    /// <summary>
    /// This class represents a PaletteSet.
    /// </summary>
    public partial class PaletteSet : Window, ICollection
    {
        /// <summary>
        /// A public field, so outside code can invoke or replace the delegate directly without
        /// going through the StateChanged event.
        /// </summary>
        public PaletteSetStateEventHandler m_pStateChanged;

        internal PaletteSetStyles m_Style;
        internal ArrayList m_List;
        internal unsafe CFxPaletteSet *m_PS;
        internal unsafe CFxPaletteSetNofityReactor *m_pReactor;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="name">The palette name.</param>
        /// <param name="toolID">The palette ID</param>
        /// <param name="cmd">The command</param>
        public unsafe PaletteSet(string name, string cmd, ValueType toolID) : base(CreateInternalPalette(name), false)
        {
            // ok becomes true only after the body has finished. If anything throws first, the
            // finally block disposes the partly built window before the exception propagates.
            bool ok = false;
            try
            {
                m_List = new ArrayList();
                ok = true;
            }
            finally
            {
                // Runs only on failure. Dispose(true) releases what the base constructor has
                // already set up.
                if (!ok)
                    Dispose(true);
            }
        }

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="name">The palette name.</param>
        public unsafe PaletteSet(string name, ValueType toolID) : base(CreateInternalPalette(name), false)
        {
            // Same failure cleanup as the first constructor. The toolID argument is not used.
            bool ok = false;
            try
            {
                m_List = new ArrayList();
                ok = true;
            }
            finally
            {
                if (!ok)
                    Dispose(true);
            }
        }
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="name">The palette name.</param>
        public unsafe PaletteSet(string name) : base(CreateInternalPalette(name), false)
        {
            // Same guard. A failed construction disposes the object instead of leaving it half
            // initialized.
            bool ok = false;
            try
            {
                m_List = new ArrayList();
                ok = true;
            }
            finally
            {
                if( !ok )
                    Dispose(true);
            }
        }

        /// <summary>
        /// Gets or sets the palette style.
        /// </summary>
        public PaletteSetStyles Style
        {
            get { return m_Style; }
            set { m_Style = value; }
        }

        /// <summary>
        /// Returns a palette at the given index.
        /// </summary>
        /// <param name="index"></param>
        public Palette this[int index]
        {
            get
            {
                // The cast throws InvalidCastException if the list holds something other than a
                // Palette. An index outside 0..Count-1 throws ArgumentOutOfRangeException.
                return (Palette)m_List[index];
            }
        }

        /// <summary>
        /// Gets the count of palettes in this <c>PaletteSet</c> object.
        /// </summary>
        public virtual int Count
        {
            get
            {
                return m_List.Count;
            }
        }

        /// <summary>
        /// Not synchronized. Callers on more than one thread must lock externally.
        /// </summary>
        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // Returns null. Locking on a null SyncRoot throws, so callers need their own lock
            // object.
            get { return null; }
        }

        void ICollection.CopyTo(Array arr, int index)
        {
            // Uses ArrayList.CopyTo rules: it throws if arr is too small from index onward or is
            // of an incompatible type.
            m_List.CopyTo(arr, index);
        }

        /// <summary>
        /// Returns an enumerator over the palettes.
        /// </summary>
        /// <returns>palette enumerator</returns>
        public virtual IEnumerator GetEnumerator()
        {
            // The enumerator becomes invalid if the list changes while it is in use.
            return m_List.GetEnumerator();
        }

        /// <summary>
        /// An event to indicate the state changed action.
        /// </summary>
        public event PaletteSetStateEventHandler StateChanged
        {
            add
            {
                m_pStateChanged += value;
            }
            remove
            {
                m_pStateChanged -= value;
            }
        }
        /// <summary>
        /// Handlers run synchronously. Nothing is raised when there are no subscribers.
        /// </summary>
        internal void raise_StateChanged(object sender, PaletteSetStateEventArgs e)
        {
            if (m_pStateChanged != null)
                m_pStateChanged(sender, e);
        }

        /// <summary>
        /// Returns a CFxMainFrame._DockWidgetArea
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private CFxMainFrame._DockWidgetArea ToDockArea(DockSides side)
        {
            // Flags are combined with OR, so several sides map to the union of their areas. For
            // example, Left|Right gives kDockWidgetLeft|kDockWidgetRight, and None gives 0.
            int defValue = 0;
            defValue = (((side & DockSides.Top) != 0) ? (int)CFxMainFrame._DockWidgetArea.kDockWidgetTop : 0);
            defValue = defValue | (((side & DockSides.Bottom) != 0) ? (int)CFxMainFrame._DockWidgetArea.kDockWidgetBottom : 0);
            defValue = defValue | (((side & DockSides.Left) != 0) ? (int)CFxMainFrame._DockWidgetArea.kDockWidgetLeft : 0);
            defValue = defValue | (((side & DockSides.Right) != 0) ? (int)CFxMainFrame._DockWidgetArea.kDockWidgetRight : 0);
            return (CFxMainFrame._DockWidgetArea)defValue;
        }
        /// <summary>
        /// Returns a DockSides
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        private DockSides ToDockSide(CFxMainFrame._DockWidgetArea area)
        {
            // kNoDockWidgetArea is checked before the bit tests, so it always maps to
            // DockSides.None.
            if(area == CFxMainFrame._DockWidgetArea.kNoDockWidgetArea)          
                return DockSides.None;
            // Area bits that match no side are dropped, so converting to an area and back keeps
            // only the top, bottom, left and right flags.
            int defValue = 0;
            defValue = (((area & CFxMainFrame._DockWidgetArea.kDockWidgetTop) != 0) ? (int)DockSides.Top : 0);
            defValue = defValue | (((area & CFxMainFrame._DockWidgetArea.kDockWidgetBottom) != 0) ? (int)DockSides.Bottom : 0);
            defValue = defValue | (((area & CFxMainFrame._DockWidgetArea.kDockWidgetLeft) != 0) ? (int)DockSides.Left : 0);
            defValue = defValue | (((area & CFxMainFrame._DockWidgetArea.kDockWidgetRight) != 0) ? (int)DockSides.Right : 0);
            return (DockSides)defValue;
        }
    }

    /// <summary>
    /// Represents a toggle button on the ribbon user interface.
    /// </summary>
    public partial class RibbonToggleButton : RibbonButton
    {
        /// <summary>
        /// All of the check state below is constant. Setters are ignored, so IsChecked always reads
        /// false.
        /// </summary>
        internal unsafe RibbonToggleButton(CFxUIRibbonItem *pImpl) : base(pImpl) { }
        #region Properties
        /// <summary>
        /// Checked State
        /// </summary>
        public Nullable<bool> CheckState
        {
            // Returns false, never null, even when IsThreeState is set.
            get
            {
                return false;
            }
            set
            {                
            }
        }
        /// <summary>
        /// Checked State Binding
        /// </summary>
        public System.Windows.Data.BindingBase CheckStateBinding
        {
            get
            {
                return null;
            }
            set
            {                
            }
        }
        /// <summary>
        /// Checked State
        /// </summary>
        public override bool IsChecked
        {
            get
            {
                return false;
            }
            set
            {                
            }
        }
        /// <summary>
        /// Checked State Binding
        /// </summary>
        public override System.Windows.Data.BindingBase IsCheckedBinding
        {
            get
            {
                return null;
            }
            set 
            {                
            }
        }
        /// <summary>
        /// Three States Indicator
        /// </summary>
        public bool IsThreeState
        {
            get
            {
                return false;
            }
            set
            {                
            }
        }
        #endregion

        /// <summary>
        /// Gets CheckStatePropertyName.
        /// </summary>
        public static readonly string CheckStatePropertyName = "CheckStatePropertyName";
        /// <summary>
        /// Gets IsThreeStatePropertyName.
        /// </summary>
        public static readonly string IsThreeStatePropertyName = "IsThreeStatePropertyName";

        #region Internal methods
        ///<summary>
        ///OnPropertyChanged.
        ///<param name="PropertyName">The changed property.</param>
        ///</summary>
        protected override void OnPropertyChanged(string propertyName)
        {            
        }
        /// <summary>
        /// OnCheckStateChanged.
        /// </summary>
        protected virtual void OnCheckStateChanged()
        {            
        }
        /// <summary>
        /// Copies the state of the given instance.
        /// </summary>
        /// <param name="source"></param>
        public override void CopyFrom(RibbonItem source)
        {
        }
        #endregion

        #region ImpObjEd Specific
     
        /// <summary>
        /// Like RibbonSplitButton, restyles through UpdateSplitButtonStyle after storing the value.
        /// </summary>
        internal override void SetShowText(bool A_0)
        {
            m_bShowText = A_0;
            UpdateSplitButtonStyle();
        }
        internal override RibbonItemSize GetRibbonSize()
        {
            return m_Size;
        }
        internal override void SetRibbonSize(RibbonItemSize s)
        {
            m_Size = s;
            UpdateSplitButtonStyle();
        }
        /// <summary>
        /// The automatic name is the button text, as in RibbonButton.
        /// </summary>
        internal override string GetAutoName()
        {
            return GetText();
        }
        #endregion
    }
}
