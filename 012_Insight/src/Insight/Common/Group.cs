/*
 * Abstract base for named, describable, colored groups that can sit under a parent group and show
 * up in a property grid. Each settable property stores its value and then calls the abstract
 * NotifyPropertyChanged with its own name, so derived types decide how changes are broadcast.
 * Removal is left to derived types and is exposed as a command for the UI.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Common
{
    [Serializable]
    public abstract class Group
    {

        private string name = "";
        private string description = "";

        /// <summary>
        /// Each new group gets its own random bright color with alpha 128, drawn when the instance
        /// is built.
        /// </summary>
        private Color color = Utilities.GetRandomColor(ColorScheme.Bright, 128);

        /// <summary>
        /// Writing this field directly skips the Parent change notification that the property
        /// raises.
        /// </summary>
        internal Group parent;

        internal abstract void Remove(object obj);

        [Category("Information")]
        [Description("The name of the group.")]
        [PropertyOrder(1)]
        public virtual string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Notification comes after the store, so listeners already read the new name.
                NotifyPropertyChanged("Name");
            }
        }

        [Category("Information")]
        [Description("A description of the group.")]
        [PropertyOrder(2)]
        public virtual string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        [Category("Information")]
        [Description("The color of the group.")]
        public virtual Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                NotifyPropertyChanged("Color");
            }
        }

        [Browsable(false)]
        internal Group Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
                NotifyPropertyChanged("Parent");
            }
        }

        [Browsable(false)]
        public ICommand RemoveCommand { get { return new DelegateCommand(Remove); } }

        internal abstract void NotifyPropertyChanged(string propertyName);

        public override string ToString()
        {
            // The displayed text is the group name, so an unnamed group shows as an empty string.
            return Name;
        }
    }
}
