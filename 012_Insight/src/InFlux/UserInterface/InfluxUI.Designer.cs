namespace InFlux.UserInterface
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Shell;

    /// <summary>
    /// InfluxUI
    /// </summary>
    public partial class InfluxUI : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
#pragma warning disable 1591

        #region Private Methods

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            System.Windows.EventSetter eventSetter;
            switch(connectionId)
            {
                case 7:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 8:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 9:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 10:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 11:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 12:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 13:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 14:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 15:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 16:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 17:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 18:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 19:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 20:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                case 25:
                    eventSetter = new System.Windows.EventSetter();
                    eventSetter.Event = System.Windows.Controls.MenuItem.ClickEvent;
                    eventSetter.Handler = new System.Windows.RoutedEventHandler(this.changeCameraMenuItem_Click);
                    ((System.Windows.Style)(target)).Setters.Add(eventSetter);
                    break;
                case 41:
                    eventSetter = new System.Windows.EventSetter();
                    eventSetter.Event = System.Windows.Controls.MenuItem.ClickEvent;
                    eventSetter.Handler = new System.Windows.RoutedEventHandler(this.changeCameraMenuItem_Click);
                    ((System.Windows.Style)(target)).Setters.Add(eventSetter);
                    break;
                case 55:
                    eventSetter = new System.Windows.EventSetter();
                    eventSetter.Event = System.Windows.Controls.MenuItem.ClickEvent;
                    eventSetter.Handler = new System.Windows.RoutedEventHandler(this.ribbonMenuItemAddItem_Click);
                    ((System.Windows.Style)(target)).Setters.Add(eventSetter);
                    break;
                case 82:
                    eventSetter = new System.Windows.EventSetter();
                    eventSetter.Event = System.Windows.Controls.Primitives.ButtonBase.ClickEvent;
                    eventSetter.Handler = new System.Windows.RoutedEventHandler(this.popup_Click);
                    ((System.Windows.Style)(target)).Setters.Add(eventSetter);
                    break;
                case 90:
                    eventSetter = new System.Windows.EventSetter();
                    eventSetter.Event = System.Windows.Controls.ListBoxItem.SelectedEvent;
                    eventSetter.Handler = new System.Windows.RoutedEventHandler(this.ribbonMenuItemAddItem_Click);
                    ((System.Windows.Style)(target)).Setters.Add(eventSetter);
                    break;
                case 137:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.checkBoxGeometry_Click);
                    break;
                case 138:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.checkBoxGeometryLayer_Click);
                    break;
                case 174:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.InvalidateMainViewport);
                    break;
                default:
                    break;
            }
        }

        #endregion Private Methods

#pragma warning restore 1591
    }
}
