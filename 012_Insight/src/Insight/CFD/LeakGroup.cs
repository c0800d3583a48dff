/*
 * Defines a named, coloured group of inflows that is edited through a property grid. Membership is
 * not stored: AssociatedLeaks queries the current project's inflows whose Group is this group on
 * every access. Visible is tri-state, with null meaning mixed. Setting it pushes visibility to the
 * members, while CheckVisibility pulls it back from them. Remove detaches the members before
 * dropping the group from the project.
 */
using Insight.Common;
using Insight.Maths;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Insight.CFD
{
	[Serializable]
	public class LeakGroup :
		Group,
		INotifyPropertyChanged
	{
		#region Static Fields
		/// <summary>
		/// A shared instance that stands for "no group". IsNullGroup lets callers tell it apart.
		/// </summary>
		internal static LeakGroup NullGroup = new LeakGroup("Unassigned", System.Drawing.Color.Gray) { IsNullGroup = true };
		#endregion

		#region Private Fields
		private bool? visible = true;
		#endregion

		#region Properties
		[Browsable(false)]
		public List<Inflow> AssociatedLeaks
		{
			get
			{
				// Without a current project the list is empty rather than null.
				if (CFDProject.CurrentCFDProject == null) return new List<Inflow>();
				return CFDProject.CurrentCFDProject.AllInflows.Where(inf => inf.Group == this).ToList();
			}
		}
		[Category("Information")]
		[Description("The visibility of the inflows in the group.")]
		public bool? Visible
		{
			get
			{
				return visible;
			}
			set
			{
				var changed = !(visible == value);
				visible = value;
				// Visibility is pushed only on a real change to true or false. The change
				// notification is raised on every set, including to null.
				if (changed && visible.HasValue)
				{
					Inflow.SetVisibility(AssociatedLeaks, visible.Value);
				}
				NotifyPropertyChanged("Visible");
			}
		}
		[Browsable(false)]
		public bool IsSelected { get; set; }
		[Browsable(false)]
		public bool IsNullGroup { get; set; }
		#endregion

		#region Constructors
		internal LeakGroup()
		{
		}
		internal LeakGroup(string name)
		{
			Name = name;
		}
		public LeakGroup(string groupName, System.Drawing.Color groupColor) : this(groupName)
		{
			Color = groupColor;
		}
		#endregion

		#region Internal Methods
		internal override void Remove(object obj)
		{
			// Passing boolean true skips both confirmation prompts.
			if (!(obj is bool && (bool)obj))
			{
				if (AssociatedLeaks.Count > 0)
				{
					if (InsightApp.IssueWarning("There are some inflows that use this group.\n\nRemoving the group will reset the group of these inflows.\n\nContinue anyway?", "Group Removal Warming") != MessageBoxResult.OK) return;
				}
				else if (InsightApp.IssueYesNoWarning("Are you sure you want to remove this group", "Group Removal Warming") != MessageBoxResult.Yes) return;
			}

			// Members are detached first, because AssociatedLeaks finds them through their Group
			// reference.
			AssociatedLeaks.ForEach(d => d.Group = null);
			CFDProject.CurrentCFDProject.LeakGroups.Remove(this);
			Project.Current.NotifyDisplayObjectsChanged(true);
		}
		internal void CheckVisibility()
		{
			// With no members, both flags are false and the group becomes not visible.
			var anyVisible = AssociatedLeaks.Any(m => m.Visible);
			var anyInvisible = AssociatedLeaks.Any(m => !m.Visible);
			if (anyVisible && anyInvisible)
			{
				Visible = null;
				return;
			}
			Visible = anyVisible;
		}
		internal static void NotifyGroupChanged()
		{
			if (CFDProject.CurrentCFDProject.LeakGroups != null)
			{
				// ToList iterates over a copy, so handlers can change LeakGroups without breaking
				// the loop.
				CFDProject.CurrentCFDProject.LeakGroups.ToList().ForEach(g => g.NotifyPropertyChanged("AssociatedLeaks"));
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Subscribers are kept out of serialization.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		internal override void NotifyPropertyChanged(string propertyName)
		{
			Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
		}
		#endregion

		#region Overridden Methods
		public override string ToString()
		{
			return Name;
		}
		#endregion
	}
}
