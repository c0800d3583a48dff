using Insight;
using Insight.CFD;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace InFlux
{
    /// <summary>
    /// The inFlux project: the CFD project the program creates, saves and loads (*.ifx).
    /// </summary>
    [Serializable]
    public class Project : CFDProject, INotifyPropertyChanged
    {
        /// <summary>
        /// The current project, held by the shared bindings container like every product's project.
        /// </summary>
        public static new Project Current
        {
            get { return StaticBindingsContainer.Instance.Project as Project; }
            set
            {
                StaticBindingsContainer.Instance.Project = value;
                // Shared code reads the settings through the base project (units, labels).
                if (value != null) Insight.Project.Current.ProjectSettings = value.ProjectSettings;
            }
        }

        public Project() : base() { }

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        internal override void InstantiateCurrentProject()
        {
            Current = new Project();
        }

        protected override void SerializeThisProject(BinaryFormatter bf, Stream fs)
        {
            bf.Serialize(fs, this);
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
