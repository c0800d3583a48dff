/*
 * Abstract base of ribbon items. Each public property forwards to a matching internal abstract
 * Get/Set pair, so a subclass decides where a value lives, such as in its own fields or through
 * the native item pointer m_pImpl. Clone also delegates to the abstract CloneItem. Tag,
 * IsToolTipEnabled, OnPropertyChanged, OnInitialized and CopyFrom keep no state here.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows
{
    public abstract partial class RibbonItem : ICloneable
    {
        /// <summary>
        /// Native item pointer; it is null after the public constructor and holds the passed
        /// pointer after the internal one.
        /// </summary>
        internal unsafe CFxUIRibbonItem* m_pImpl;

        /// <summary>
        /// These are the hooks behind the public properties; every concrete subclass must implement
        /// each of them, even if only to return a fixed value.
        /// </summary>
        internal abstract ImageSource GetImage();
        internal abstract void SetImage(ImageSource Img);
        internal abstract ImageSource GetLargeImage();
        internal abstract void SetLargeImage(ImageSource LargeImage);
        internal abstract bool GetShowImage();
        internal abstract void SetShowImage(bool bShow);
        internal abstract bool GetShowText();
        internal abstract void SetShowText(bool bShow);
        internal abstract bool GetIsVisible();
        internal abstract void SetVisible(bool bIsVisible);
        internal abstract bool GetIsEnable();
        internal abstract void SetEnable(bool bIsEnable);
        internal abstract RibbonItemSize GetRibbonSize();
        internal abstract void SetRibbonSize(RibbonItemSize Size);
        internal abstract string GetAutoName();
        internal abstract string GetText();
        internal abstract void SetText(string strText);
        internal abstract string GetDescription();
        internal abstract void setDescription(string strDescription);
        internal abstract object GetTooltip();
        internal abstract void SetTooltip(object pToolTip);
        internal abstract object CloneItem();

        public unsafe RibbonItem()
        {
            m_pImpl = null;
        }
        internal unsafe RibbonItem(CFxUIRibbonItem* pImpl)
        {
            m_pImpl = pImpl;
        }
        public string AutomationName
        {
            // This property is read-only, with no setter, so its value comes only from the
            // subclass's GetAutoName.
            get { return GetAutoName(); }
        }
        public ImageSource Image
        {
            get { return GetImage(); }
            set { SetImage(value); }
        }
        public ImageSource LargeImage
        {
            get { return GetLargeImage(); }
            set { SetLargeImage(value); }
        }
        public bool ShowImage
        {
            get { return GetShowImage(); }
            set { SetShowImage(value); }
        }
        public bool ShowText
        {
            get { return GetShowText(); }
            set { SetShowText(value); }
        }
        public RibbonItemSize Size
        {
            get { return GetRibbonSize(); }
            set { SetRibbonSize(value); }
        }
        public string Text
        {
            get { return GetText(); }
            set { SetText(value); }
        }
        public string Description
        {
            get { return GetDescription(); }
            set { setDescription(value); }
        }
        public object ToolTip
        {
            get { return GetTooltip(); }
            set { SetTooltip(value); }
        }
        public string Id
        {
            get { return GetId(); }
            set { SetId(value); }
        }
        public bool IsEnabled
        {
            get { return GetIsEnable(); }
            set { SetEnable(value); }
        }
        public bool IsVisible
        {
            get { return GetIsVisible(); }
            set { SetVisible(value); }
        }
        public object Tag
        {
            // Tag ignores assignment and always reads null, so nothing set through it is kept.
            get { return null; }
            set { }
        }
        public bool IsToolTipEnabled
        {
            // It always reports true and discards any assigned value.
            get { return true; }
            set { }
        }
        public virtual object Clone()
        {
            // Returns whatever the subclass's CloneItem gives, which may be null or any object
            // type, so a cast of the result can fail.
            return CloneItem();
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
        }
        protected virtual void OnInitialized(object sender, EventArgs e)
        {
        }
        public virtual void CopyFrom(RibbonItem source)
        {
        }
    }
}
