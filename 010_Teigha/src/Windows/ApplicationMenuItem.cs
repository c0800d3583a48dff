using System;
using System.Windows.Media;
using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows
{
    /// <summary>
    /// Each ApplicationMenuItem wraps one CFxUIRibbonSystemMenuItem object.
    /// </summary>
    public partial class ApplicationMenuItem : RibbonMenuItem
    {
        /// <summary>
        /// Button text.
        /// </summary>
        internal string m_Text;
        /// <summary>
        /// Small image for the menu item.
        /// </summary>
        internal ImageSource m_Image;
        /// <summary>
        /// Large image for a menu item.
        /// </summary>
        internal ImageSource m_LargeImage;
        /// <summary>
        /// Item size.
        /// </summary>
        internal RibbonItemSize m_Size;
        /// <summary>
        /// Boolean indicating if the text should be displayed
        /// </summary>
        internal bool m_bShowText;
        /// <summary>
        /// Boolean indicating if the image should be displayed
        /// </summary>
        internal bool m_bShowImage;
        /// <summary>
        /// Full description for the menu item.
        /// </summary>
        internal string m_Description;
        /// <summary>
        /// Maximum number of lines required for description within the menu item.
        /// </summary>
        internal int nMaxDescriptionLines;
        /// <summary>
        /// Public key string other code can compare against.
        /// </summary>
        public static readonly string AppearsOnTop = "AppearsOnTop";
        /// <summary>
        /// Instantiates a new ApplicationMenuItem class instance with the corresponding CFxUIRibbonSystemMenuItem.
        /// </summary>
        /// <param name="pRibbonSystemMenuItem">
        /// [in]  A pointer to CFxUIRibbonSystemMenuItem that will be wrapped.
        /// </param>
        internal unsafe ApplicationMenuItem(CFxUIRibbonSystemMenuItem* pRibbonSystemMenuItem)
            : base((CFxUIRibbonItem*)pRibbonSystemMenuItem)
        {
            // Set again after the base constructor, so both paths point at the same native menu
            // item.
            m_pImpl = (CFxUIRibbonItem*)pRibbonSystemMenuItem;
        }
        /// <summary>
        /// Stored as given, with no range check; zero or negative values are kept.
        /// </summary>
        public int MaxDescriptionLines
        {
            get { return nMaxDescriptionLines; }
            set { nMaxDescriptionLines = value; }
        }
        /// <summary>
        /// Wrap IFxUIRibbonItem::GetShowImage.
        /// </summary>
        /// <returns>
        /// True for show image and false for hide image.
        /// </returns>
        internal override bool GetShowImage()
        {
            // Reads the managed field only; the native item is not queried.
            return !m_bShowImage ? false : true;
        }
        /// <summary>
        /// Wrap IFxUIRibbonItem::SetShowImage.
        /// </summary>
        /// <param name="bShow">
        /// [in] True for show image and false for hide image.
        /// </param>
        internal override void SetShowImage(bool bShow)
        {
            // Stored only on the managed side; nothing is pushed to the native item.
            m_bShowImage = bShow;
        }
        /// <summary>
        /// Wrap IFxUIRibbonItem::GetShowText.
        /// </summary>
        /// <returns>
        /// True for show text and false for hide text.
        /// </returns>
        internal override bool GetShowText()
        {
            // Same value as the flag field, read only on the managed side.
            return !m_bShowText ? false : true;
        }
        /// <summary>
        /// Wrap IFxUIRibbonItem::SetShowText.
        /// </summary>
        /// <param name="bShow">
        /// [in] True for show text and false for hide text.
        /// </param>
        internal override void SetShowText(bool bShow)
        {
            m_bShowText = bShow;
        }
        /// <summary>
        /// Visibility and enabled state always read false, and the setters drop their value.
        /// </summary>
        internal override bool GetIsVisible() { return false; }
        internal override void SetVisible(bool bIsVisible) { }
        internal override bool GetIsEnable() { return false; }
        internal override void SetEnable(bool bIsEnable) { }
        /// <summary>
        /// Size is kept only in the managed field.
        /// </summary>
        internal override RibbonItemSize GetRibbonSize() { return m_Size; }
        internal override void SetRibbonSize(RibbonItemSize Size) { m_Size = Size; }
        internal override object GetTooltip()
        {
            // No tooltip is kept, so the getter is always null and the setter ignores its value.
            return null;
        }
        internal override void SetTooltip(object pToolTip) { }
        /// <summary>
        /// Returns null, so Clone on a menu item yields no copy.
        /// </summary>
        internal override object CloneItem() { return null; }
    }
}
