using devDept.Eyeshot.Entities;
using Insight.CFD;
using Insight.Maths;
using Insight.UserInterface;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Insight
{
    /// <summary>
    /// A work item that the <see cref="SolverSchedule"/> can process.
    /// </summary>
    /// <seealso cref="Insight.Work" />
    public class SolverWork : Work
    {
        /// <summary>
        /// The <see cref="CFDSimulationWrapper"/> that will be processed by this work.
        /// </summary>
        public CFDSimulationWrapper Wrapper { get; set; }
        /// <summary>
        /// Reads the wrapper's dependency at each call rather than a copy taken at construction, so
        /// it needs Wrapper to be non-null.
        /// </summary>
        internal CFDSimulationWrapper Dependency { get { return Wrapper.Dependency; } }
        internal bool HasDependency { get { return Wrapper.HasDependency; } }
        /// <summary>
        /// Internal and settable, so callers inside the assembly can assign it after construction.
        /// </summary>
        internal int Index { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolverWork" /> class.
        /// </summary>
        /// <param name="wrapper">The wrapper.</param>
        public SolverWork(CFDSimulationWrapper wrapper) : base(wrapper.Solve, wrapper.SimulationName )
        {
            // The base call reads wrapper.Solve and wrapper.SimulationName before this body runs,
            // so a null wrapper fails there, not here.
            Wrapper = wrapper;
            // Only a pre-initialized wrapper has its simulation marked Scheduled here; any other
            // wrapper's status is left untouched.
            if (wrapper.PreInitialized)
                wrapper.Simulation.SetStatus(SimulationStatus.Scheduled, true);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Two works are equal when they hold the same wrapper, as judged by its == operator,
            // whatever else differs between them.
            return obj is SolverWork && Wrapper == (obj as SolverWork).Wrapper;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


    /// <summary>
    /// Serializable container for storing information about a particular CFD simulation project.
    /// </summary>
    [Serializable, System.ComponentModel.DisplayName("Project Settings")]
    public class CFDProjectOptions : ProjectOptions, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Default color map of the application. Additional color maps are stored here.
        /// </summary>
        [System.ComponentModel.Category("Defaults")]
        [System.ComponentModel.DisplayName("Default Color Map")]
        [System.ComponentModel.Description("The color map used for entities such as contours and vectors.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObject]
        public ColorMap DefaultColorMap
        {
            get { return defaultColorMap; }
            set
            {
                defaultColorMap = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "DefaultColorMap");
            }
        }
        /// <summary>
        /// Each new options object starts with its own Jet color map. The radiation options default
        /// to Inferno instead.
        /// </summary>
        private ColorMap defaultColorMap = new ColorMap(Colormap.Jet, 128);

        /// <summary>
        /// Internal, so only this assembly creates options objects.
        /// </summary>
        internal CFDProjectOptions() { }


        /// <summary>
        /// Keeps subscribers out of the serialized field, so listeners are not written with the
        /// options and need not be serializable.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets the base type raise change notifications through this class's event.
        /// </summary>
        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
    }

    /// <summary>
    /// Serializable radiation project options. They have the same shape as CFDProjectOptions, but
    /// the default color map is Inferno.
    /// </summary>
    [Serializable]
    public class RadiationProjectOptions : ProjectOptions, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Default color map of the application. Additional color maps are stored here.
        /// </summary>
        [System.ComponentModel.Category("Defaults")]
        [System.ComponentModel.DisplayName("Default Color Map")]
        [System.ComponentModel.Description("The color map used for entities such as contours.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObject]
        public ColorMap DefaultColorMap
        {
            get { return defaultColorMap; }
            set
            {
                defaultColorMap = value;
                Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, "DefaultColorMap");
            }
        }
        private ColorMap defaultColorMap = new ColorMap(Colormap.Inferno, 128);

        internal RadiationProjectOptions() { }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
    }
}
