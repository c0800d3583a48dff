/*
 * Base product project options: a serializable subclass of the Insight options with its own change
 * event. Its NotifyPropertyChanged uses Raise, not the RaiseFromUI used by the other Base types.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Insight;
using Detect3D.FireMapping;

namespace Base
{
    [Serializable]
    [DisplayName("Project Options")]
    public class ProjectOptions : Insight.ProjectOptions, INotifyPropertyChanged, IDeserializationCallback
    {
        #region Ctors

        internal ProjectOptions()
        {

        }

        #endregion

        #region Events

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }


        #endregion
    }
}
