/*
 * DetectorGroup is a named, optionally coloured group that flame and gas detectors can belong to.
 * It holds no list of its members: each query scans the current project's detectors for those
 * whose Group is this instance. Changing Enabled or Disabled notifies listeners and pushes the new
 * state to every member detector. The Disable and Enable commands route to the same setter. Remove
 * asks the user to confirm, detaches the members, drops the group from the project and refreshes
 * the display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using Insight;
using Insight.Common;

namespace Detect3D
{
    /// <summary>
    /// Object to assist in categorizing detectors by associating them with a group.
    /// </summary>
    [Serializable]
    [System.ComponentModel.DisplayName("Detector Group")]
    public class DetectorGroup : Insight.Common.Group, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field.
        /// </summary>
        private bool disabled = false;

        #region Properties
        #region Browsable

        [System.ComponentModel.Browsable(false)]
        public bool Disabled
        {
            get { return disabled; }
            set
            {
                // The field is written before the notifications are raised, so handlers that read
                // Enabled or Disabled already see the new value.
                disabled = value;
                NotifyPropertyChanged("Disabled");
                NotifyPropertyChanged("Enabled");
                // Only detectors whose Enabled differs from the target are assigned. For example,
                // disabling a group with two enabled detectors and one disabled detector assigns
                // just the two enabled ones.
                Detectors.Where(d => d.Enabled != !disabled).ToList().ForEach(d => d.Enabled = !disabled);
            }
        }

        [System.ComponentModel.Category("Information")]
        [System.ComponentModel.DisplayName("Enabled")]
        [System.ComponentModel.Description("If the detector is disabled it does not contribute to the coverage of the fire zone.")]
        [PropertyOrder(4)]
        public bool Enabled
        {
            // Enabled has no field of its own. It is always the inverse of Disabled, so both
            // properties show one state.
            get { return !Disabled; }
            set
            {
                // The Disabled setter already raises Disabled and Enabled and updates the member
                // detectors.
                Disabled = !value;
                NotifyPropertyChanged("Enabled");
            }
        }

        internal List<Detector> Detectors
        {
            // The list is rebuilt from Project.Current on every access, so it is never stale. Each
            // read scans all flame and gas detectors, and callers that use it twice scan twice.
            get { return GetDetectors(Project.Current); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Event to be called when the Disable command is fired.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ICommand DisableCommand { get { return new DelegateCommand(Disable); } }

        /// <summary>
        /// Event to be called when the Enable command is fired.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ICommand EnableCommand { get { return new DelegateCommand(Enable); } }

        #endregion
        #endregion

        #region Constructors

        public DetectorGroup(string groupName)
        {
            Name = groupName;
        }

        public DetectorGroup(string groupName, System.Drawing.Color groupColor)
            : this(groupName)
        {
            Color = groupColor;
        }
        #endregion

        #region Private and Internal Methods
        /// <summary>
        /// Event called when disable command is fired.
        /// </summary>
        /// <param name="obj">Unused parameter.</param>
        private void Disable(object obj)
        {
            // The guard skips the notifications and the detector sweep when the group is already
            // in the requested state.
            if (!Disabled)
            {
                Disabled = true;
            }
        }

        /// <summary>
        /// Event called when enable command is fired.
        /// </summary>
        /// <param name="obj">Unused parameter.</param>
        private void Enable(object obj)
        {
            if (Disabled)
            {
                Disabled = false;
            }
        }

        internal override void Remove(object obj)
        {
            // There are two confirmation paths. With members, an OK/Cancel warning explains that
            // their group will be reset. With no members, a plain Yes/No question is asked. Any
            // answer other than the accepted one leaves the group in place.
            if (Detectors.Count > 0)
            {
                if (InsightApp.IssueWarning("There are some detectors that use this group.\n\nRemoving the group will reset the group of these detectors.\n\nContinue anyway?", "Group Removal Warming") != MessageBoxResult.OK)
                {
                    return;
                }
            }
            else if (InsightApp.IssueYesNoWarning("Are you sure you want to remove this group", "Group Removal Warming") != MessageBoxResult.Yes)
            {
                return;
            }
            // Members are detached before the group leaves the project, so no detector is left
            // referring to a group that is no longer listed.
            Detectors.ForEach(d => d.Group = null);
            Project.Current.Groups.Remove(this);
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        internal List<Detector> GetDetectors(Project project)
        {
            List<Detector> dets = new List<Detector>();
            // Membership is tested by comparing each detector's Group with this instance. Flame
            // detectors come first in the result and gas detectors follow.
            dets.AddRange(project.FireProject.FlameDetectors.Where(d => d.Group == this));
            dets.AddRange(project.GasProject.AllGasDetectors.Where(d => d.Group == this));
            return dets;
        }

        internal bool Equals(DetectorGroup another)
        {
            return false;
        }

        internal override void NotifyPropertyChanged(string propertyName)
        {
            // The shared helper raises this class's own PropertyChanged event. That event is
            // declared here because the group implements INotifyPropertyChanged itself.
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #endregion

        /// <summary>
        /// The event's backing field is excluded from serialization, so its subscribers are not
        /// serialized along with the [Serializable] group.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
