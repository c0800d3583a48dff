/*
 * Ribbon item for a row of items; it wraps a native row item pointer and implements
 * IRibbonItemSource. Every override returns a fixed default (null, false or Standard), and every
 * setter discards its argument, so state set through these accessors is never read back.
 */
using System.Xml.Serialization;
using System.Windows.Controls;

namespace Teigha.Windows
{
  public class RibbonRowPanel : RibbonItem, IRibbonItemSource
  {
    #region Public constructors
        /// <summary>
        /// Internal and unsafe, so only this assembly builds panels; it passes a native row
        /// pointer, upcast for the base RibbonItem constructor.
        /// </summary>
        internal unsafe RibbonRowPanel(CFxUIRibbonRowItem* pRibbonRowPanel)
            : base((CFxUIRibbonItem*)pRibbonRowPanel)
    {
    }
    #endregion
    /// <summary>
    /// No code in this class assigns the collection, so here it keeps its default null.
    /// </summary>
    internal RibbonItemCollection m_Items;
    
        internal override System.Windows.Media.ImageSource GetImage() { return null; }
        internal override void SetImage(System.Windows.Media.ImageSource A_0) { }

        internal override System.Windows.Media.ImageSource GetLargeImage() { return null; }
        internal override void SetLargeImage(System.Windows.Media.ImageSource A_0) { }

        internal override bool GetShowImage() { return false; }
        internal override void SetShowImage(bool A_0) { }
        internal override bool GetShowText() { return false; }
        internal override void SetShowText(bool A_0) { }
        /// <summary>
        /// Reports false for visibility and enablement, whatever SetVisible or SetEnable received.
        /// </summary>
        internal override bool GetIsVisible() { return false; }
        internal override void SetVisible(bool A_0) { }
        internal override bool GetIsEnable() { return false; }
        internal override void SetEnable(bool A_0) { }
        internal override RibbonItemSize GetRibbonSize() { return RibbonItemSize.Standard; }
        internal override void SetRibbonSize(RibbonItemSize A_0) { }

        internal override string GetAutoName() { return null; }
        internal override string GetText() { return null; }
        internal override void SetText(string A_0) { }
        internal override string GetDescription() { return null; }
        internal override void setDescription(string A_0) { }
        internal override object GetTooltip() { return null; }
        internal override void SetTooltip(object A_0) { }
        internal override object CloneItem() { return null; }
    }

}
