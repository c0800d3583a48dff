/*
 * Abstract combo list item whose overrides return fixed defaults: null for images, text,
 * description, tooltip and clone, false for the show flags, and Standard for size. Every setter
 * discards its value, so nothing written is ever read back.
 */
namespace Teigha.Windows
{
  abstract public class RibbonCombo : RibbonList
  {
    #region Constructor
      public RibbonCombo() { }
    #endregion

        internal override System.Windows.Media.ImageSource GetImage() { return null; }
        internal override void SetImage(System.Windows.Media.ImageSource A_0) {}

        internal override System.Windows.Media.ImageSource GetLargeImage() { return null; }
        internal override void SetLargeImage(System.Windows.Media.ImageSource A_0) {}

        internal override bool GetShowImage() { return false; }
        internal override void SetShowImage(bool A_0) {}
        internal override bool GetShowText() { return false; }
        internal override void SetShowText(bool A_0) { }
        /// <summary>
        /// Size always reports Standard, whatever SetRibbonSize was given.
        /// </summary>
        internal override RibbonItemSize GetRibbonSize() { return RibbonItemSize.Standard; }
        internal override void SetRibbonSize(RibbonItemSize A_0) { }

        internal override string GetAutoName() { return null; }
        internal override string GetText() { return null; }
        internal override void SetText(string A_0) {}
        internal override string GetDescription() {return null;}
        internal override void setDescription(string A_0) { }
        internal override object GetTooltip() { return null; }
        internal override void SetTooltip(object A_0) { }
        /// <summary>
        /// Cloning gives null, not a new item.
        /// </summary>
        internal override object CloneItem() { return null; }
  }
}
