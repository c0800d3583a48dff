/*
 * Base product project that keeps the binding container and Insight.Project.Current pointing at
 * one instance. The Current setter writes the binding container, then the base Current, then
 * copies this project's options across. A loaded project can optionally become current, and it
 * records the path it came from.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Xml.Serialization;
using Detect3D;
using Insight.CreateGeometry;

namespace Base
{
    [Serializable]
    public class Project : Insight.Project, INotifyPropertyChanged
    {
        internal new static Project Current
        {
            // Returns null if the container holds a project that is not this Base type.
            get => Insight.StaticBindingsContainer.Instance.Project as Project;
            set
            {
                Insight.StaticBindingsContainer.Instance.Project = value;

                #region copy the binding project to the header project

                Insight.Project.Current = value;
                Insight.Project.Current.ProjectSettings = value.ProjectSettings;

                #endregion
            }
        }

        #region Public Properties

        public ProjectOptions ProjectSettings
        {
            get { return projectSettings; }
            set
            {
                projectSettings = value;
                // This writes into whichever project is Insight.Project.Current, which is this
                // instance only when it is current. The field initializer below bypasses this
                // setter.
                Insight.Project.Current.ProjectSettings = ProjectSettings;
            }
        }

        private ProjectOptions projectSettings = new ProjectOptions();


        #endregion Public Properties

        #region Ctors

        internal Project()
        {
            GeometryProject = new CreateGeometryProject();
        }

        #endregion Ctors



        protected override void SerializeThisProject(BinaryFormatter bf, Stream fs)
        {
            // Serializes the derived object, so Base-only fields are stored as well.
            bf.Serialize(fs, this);
        }

        internal override void InstantiateCurrentProject()
        {
            Current = new Project();
        }

        internal override void PostDeserializationAction(string path, bool setAsCurrent = true)
        {
            // When false, the loaded project does not replace the current one, but its path is
            // still stored.
            if (setAsCurrent)
            {
                Current = this;
            }

            projectPath = path;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, propertyName);
        }
    }
}
