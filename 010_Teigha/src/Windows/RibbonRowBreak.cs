/*
 * Ribbon item that wraps a native row item and can only be created inside this assembly. Its
 * overrides report fixed values: null for images and text, false for visibility, enablement and
 * the show flags, and Standard for size. All setters discard their input, so nothing set on it is
 * read back.
 */
namespace Teigha.Windows
{
  public class RibbonRowBreak : RibbonItem
  {
    #region Constructor
        /// <summary>
        /// The row-item pointer is cast to the base item pointer for RibbonItem; because the
        /// constructor is internal, only this assembly can create a row break.
        /// </summary>
        internal unsafe RibbonRowBreak(CFxUIRibbonRowItem* pRibbonRowBreak)
            : base((CFxUIRibbonItem*)pRibbonRowBreak)
    {
    }
        #endregion
        internal override System.Windows.Media.ImageSource GetImage() { return null; }
        internal override void SetImage(System.Windows.Media.ImageSource A_0) { }

        internal override System.Windows.Media.ImageSource GetLargeImage() { return null; }
        internal override void SetLargeImage(System.Windows.Media.ImageSource A_0) { }

        internal override bool GetShowImage() { return false; }
        internal override void SetShowImage(bool A_0) { }
        internal override bool GetShowText() { return false; }
        internal override void SetShowText(bool A_0) { }
        /// <summary>
        /// Visibility and enablement both report false, so a row break reads as hidden and
        /// disabled.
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
