/*
 * Groups monitors under a name and colour. Membership is not stored here: it is worked out each
 * time by picking the project's monitors whose Group is this object. The group keeps a three-state
 * visibility that it can push down to its members or recompute from them. Removing a group clears
 * its members' group, takes it out of the project and refreshes any open optimisation or
 * group-manager windows. A colour change recolours every member's entity and redraws the viewport.
 */
using Insight.Common;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// Represents a group of monitors.
    /// </summary>
    [Serializable]
    [DisplayName("Monitor Group")]
    public class MonitorGroup : Group, INotifyPropertyChanged
    {
        /// <summary>
        /// A single shared "Unassigned" gray group, marked with IsNullGroup.
        /// </summary>
        internal static MonitorGroup NullGroup = new MonitorGroup("Unassigned", System.Drawing.Color.Gray) { IsNullGroup = true };
        /// <summary>
        /// Null means the members have mixed visibility.
        /// </summary>
        private bool? visible = true;

        /// <summary>
        /// Gets a read only list of monitors in this group.
        /// </summary>
        [Browsable(false)]
        public List<Monitor> Monitors
        {
            // Builds a new list on every call, so changes to it do not affect membership. Returns
            // an empty list when no project is loaded.
            get
            {
                if (CFDProject.CurrentCFDProject == null) return new List<Monitor>();
                return CFDProject.CurrentCFDProject.AllMonitors.Where(m => m.Group == this).ToList();
            }
        }

        /// <summary>
        /// Gets or sets the visibility state in the viewport.
        /// </summary>
        [Category("Information")]
        [Description("The visibility of the monitors in the group.")]
        public bool? Visible
        {
            get { return visible; }
            // Monitors are changed only when the value really changes to true or false. Null only
            // shows that visibility is mixed. The notification is raised even when nothing
            // changed.
            set
            {
                var valueChanged = visible != value;
                visible = value;
                if(valueChanged && visible != null)
                    Monitor.SetVisibility(Monitors, (bool)visible);
                NotifyPropertyChanged("Visible");
            }
        }

        [Browsable(false)]
        public bool IsSelected { get; set; }

        [Browsable(false)]
        public bool IsNullGroup { get; set; }

        /// <summary>
        /// Gets the command that sets all monitors in the group to a purpose.
        /// </summary>
        [Browsable(false)]
        public ICommand SetAllToPurposeCommand { get { return new DelegateCommand(SetAllToPurpose); } }

        [field: NonSerialized]
        /// <summary>
        /// Occurs when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates a new MonitorGroup object.
        /// </summary>
        public MonitorGroup(string groupName)
        {
            Name = groupName;
        }

        /// <summary>
        /// Creates a new MonitorGroup object.
        /// </summary>
        public MonitorGroup(string groupName, System.Drawing.Color groupColor)
            : this(groupName)
        {
            Color = groupColor;
        }

        /// <summary>
        /// Removes the group from the project.
        /// </summary>
        /// <param name="obj">Whether or not the user has been prompted with a confirmation dialogue.</param>
        internal override void Remove(object obj)
        {
            // The members are captured before their Group is cleared. Once cleared, this getter
            // would return an empty list.
            var monitors = Monitors;
            // Passing true means the user has already confirmed, so both prompts are skipped.
            if (!(obj is bool && (bool)obj))
            {
                if (monitors.Count > 0)
                {
                    // If monitors still use the group, an OK is required. An empty group needs a
                    // Yes instead.
                    if (InsightApp.IssueWarning("There are some monitors that use this group.\n\nRemoving the group will reset the group of these monitors.\n\nContinue anyway?", "Group Removal Warming") != System.Windows.MessageBoxResult.OK)
                        return;
                }
                else if (InsightApp.IssueYesNoWarning("Are you sure you want to remove this group", "Group Removal Warming") != System.Windows.MessageBoxResult.Yes)
                    return;
            }
            monitors.ForEach(d => d.Group = null);
            CFDProject.CurrentCFDProject.MonitorGroups.Remove(this);
            UpdateActiveWindows(this, false);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Passing true adds the group to each open GasDetectorOptimization window's monitor sets,
        /// and false removes it. In both cases, every open MonitorGroupManager then reloads its
        /// selectable monitors.
        /// </summary>
        internal static void UpdateActiveWindows(MonitorGroup group, bool add)
        {
            foreach (var window in System.Windows.Application.Current.Windows.OfType<Insight.UserInterface.RiskAnalysis.GasDetectorOptimization>())
            {
                if (add)
                    window.PublicSettings.AddToMonitorSets(null, group);
                else
                    window.PublicSettings.RemoveFromMonitorSets(null, group);
            }

            foreach (var window in System.Windows.Application.Current.Windows.OfType<Insight.CFD.UserInterface.MonitorGroupManager>())
            {
                window.SetSelectableMonitors();
            }                
        }

        /// <summary>
        /// Mixed members give null. All visible gives true. All hidden, or no members, gives false.
        /// </summary>
        internal void CheckVisibility()
        {
            bool visibleSelected = Monitors.Any(m => m.Visible);
            bool invisibleSelected = Monitors.Any(m => !m.Visible);
            if (visibleSelected && invisibleSelected)
                Visible = null;
            else Visible = visibleSelected;
        }

        /// <summary>
        /// The argument's text is parsed as a MonitorPurpose. A null or unparseable value does
        /// nothing.
        /// </summary>
        internal void SetAllToPurpose(object obj)
        {
            MonitorPurpose purpose;
            if (obj != null && Enum.TryParse(obj.ToString(), out purpose))
                Monitor.SetAllToPurpose(Monitors, purpose);
        }

        /// <summary>
        /// Hides the base static method. It raises "Monitors" on a copy of the project's group list
        /// for each group.
        /// </summary>
        internal static new void NotifyGroupChanged()
        {
            if (CFDProject.CurrentCFDProject.MonitorGroups != null)
            {
                CFDProject.CurrentCFDProject.MonitorGroups.ToList().ForEach(g => {
                    g.NotifyPropertyChanged("Monitors");
                });
            }
        }

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
            // Only a colour change touches the monitors: each entity is recoloured and the
            // viewport is redrawn.
            if(propertyName == "Color")
            {
                Monitors.ForEach(m => m.SetEntityColor(false));
                AppViewModel.InvalidateViewport(false);
            }
        }
    }
}
