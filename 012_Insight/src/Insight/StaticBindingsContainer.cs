/*
 * Holds one shared instance, made by the static constructor, for bindings to the static Instance.
 * Each assignment to Project raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Insight {
    /// <summary>
    /// Class that can be used for static binding
    /// </summary>
    public class StaticBindingsContainer : INotifyPropertyChanged {

        public static StaticBindingsContainer Instance { get; set; }

        /// <summary>
        /// The field target puts the attribute on the event's backing field, so serialization skips
        /// its subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private Project project;
        public Project Project {
            get { return project; }
            set {
                project = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Project");
            }
        }

        static StaticBindingsContainer() {
            Instance = new StaticBindingsContainer();
        }

        private StaticBindingsContainer() { }
    }
}
