/*
 * A Base viewport that registers itself through AppViewModel.Viewport when constructed, which also
 * sets the base Insight viewport static.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Base.UserInterface
{
    class BaseViewport : Insight.UserInterface.InsightViewport, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies no info label groups; it returns null rather than an empty list.
        /// </summary>
        internal override List<List<Insight.UserInterface.IInfoLabel>> InfoObjects => null;

        public BaseViewport()
        {
            ViewModels.AppViewModel.Viewport = this;
        }

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
