/*
 * Drives an add-item panel: the user picks an item type, and one Visibility property per type
 * switches that type's panel between Visible and Collapsed. Setting SelectedItemType stores the
 * value and notifies, then calls NotifySelectionChanged. That method shows info messages when
 * contours or isovolumes cannot be added and announces every visibility property so bound panels
 * re-read them. Two static dictionaries keyed by AddItemType give each type a display label and a
 * preview flag. Both hold an entry for every enum member, which CanPreviewVisibility relies on.
 */
using Detect3D.FireMapping;
using Insight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Detect3D.ViewModels
{
    public class AddItemViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Static and shared by all instances. CanPreviewVisibility indexes it directly, so a type
        /// with no entry throws KeyNotFoundException and a new AddItemType member needs a row here.
        /// Geometry, RiskGrade, Group and Isovolume are the four types with preview off.
        /// </summary>
        private static Dictionary<AddItemType, bool> canPreview = new Dictionary<AddItemType, bool>()
        {
            {AddItemType.Geometry, false},
            {AddItemType.Location, true },
            {AddItemType.Zone, true },
            {AddItemType.RiskGrade, false },
            {AddItemType.Group, false },
            {AddItemType.Subzone, true},
            {AddItemType.Nullzone, true },
            {AddItemType.FlameDetector, true },
            {AddItemType.FlameDetectorModel, true},
            {AddItemType.PointGasDetector, true },
            {AddItemType.LineGasDetector, true },
            {AddItemType.Contour, true },
            {AddItemType.Isovolume, false },
            {AddItemType.Target, true },
            {AddItemType.AcousticLeakDetector, true},
        };

        /// <summary>
        /// Returns the same dictionary instance, so a caller who changes an entry changes it for
        /// every view model.
        /// </summary>
        public static Dictionary<AddItemType, bool> CanPreview
        {
            get
            {
                return canPreview;
            }
        }

        /// <summary>
        /// Display text per type; a label can differ from its member name, for example
        /// LineGasDetector is shown as "Open-Path Gas Detector".
        /// </summary>
        private static Dictionary<AddItemType, string> addItemTypes = new Dictionary<AddItemType, string>()
        {
            {AddItemType.Geometry, "Geometry"},
            {AddItemType.Location, "Location"},
            {AddItemType.Zone, "Zone" },
            {AddItemType.RiskGrade, "Risk Grade" },
            {AddItemType.Group, "Group" },
            {AddItemType.Subzone, "Sub-Zone" },
            {AddItemType.Nullzone, "Null-Zone" },
            {AddItemType.FlameDetector,  "Flame Detector" },
            {AddItemType.FlameDetectorModel, "Flame Detector Model" },
            {AddItemType.PointGasDetector, "Point Gas Detector" },
            {AddItemType.LineGasDetector, "Open-Path Gas Detector" },
            {AddItemType.AcousticLeakDetector, "Acoustic Leak Detector" },
            {AddItemType.Contour, "Contour" },
            {AddItemType.Isovolume, "Isovolume" },
            {AddItemType.Target, "Target" }
        };

        /// <summary>
        /// An instance property over the static dictionary; every instance returns the same object.
        /// </summary>
        public Dictionary<AddItemType, string> AddItemTypes
        {
            get
            {
                return addItemTypes;
            }
        }

        /// <summary>
        /// Left at its default until the setter runs, so a new view model starts at Geometry (value
        /// 0) without NotifySelectionChanged having run and with no info message shown.
        /// </summary>
        private AddItemType selectedItemType;
        public AddItemType SelectedItemType
        {
            get
            {
                return selectedItemType;
            }
            set
            {
                // The field is written before NotifySelectionChanged because every visibility
                // property it reads and announces is computed from it.
                selectedItemType = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedItemType");
                // Runs even when the value is unchanged, so picking Isovolume or Contour again
                // shows its info message again.
                NotifySelectionChanged();
            }
        }

        /// <summary>
        /// Only warns: the selection stays as set whatever message is shown, and nothing is
        /// returned to the caller.
        /// </summary>
        private void NotifySelectionChanged()
        {
            // Isovolume selected: with no zones, the wording depends on whether the app is in
            // ZoneLicensing mode. With zones, a message appears only when every one is Locked,
            // because All over a non-empty list is true only then.
            if (AddIsovolumeVisibility == Visibility.Visible)
            {
                if (Detect3D.Project.Current.AllZones.Count == 0)
                {
                    if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
                    {
                        InsightApp.IssueInfo("Isovolumes are added to unlocked zones, and there are no zones currently defined in the project.", "Isovolume Info");
                    }
                    else
                    {
                        InsightApp.IssueInfo("Isovolumes can only be added if there are zones defined in the project.", "Isovolume Info");
                    }
                }
                else if (Detect3D.Project.Current.AllZones.All(z => z.Locked))
                {
                    InsightApp.IssueInfo("Isovolumes can only be added to unlocked zones.", "Isovolume Info");
                }
            }
            else if (AddContourVisibility == Visibility.Visible)
            {
                // Same checks as the isovolume branch with contour wording; the two branches never
                // both run, as only one type can be selected at a time.
                if (Detect3D.Project.Current.AllZones.Count == 0)
                {
                    if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
                    {
                        InsightApp.IssueInfo("Contours are added to unlocked zones, and there are no zones currently defined in the project.", "Contour Info");
                    }
                    else
                    {
                        InsightApp.IssueInfo("Contours can only be added if there are zones defined in the project.", "Contours Info");
                    }
                }
                else if (Detect3D.Project.Current.AllZones.All(z => z.Locked))
                {
                    InsightApp.IssueInfo("Contours can only be added to unlocked zones.", "Contour Info");
                }
            }

            // Every visibility property is announced on each change, not just the old and new
            // ones, since no previous type is kept. A new visibility property must be added to
            // this list or its binding will not update.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddGeometryVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddLocationVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddZoneVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddRiskGradeVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddGroupVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddFlameDetectorVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddFlameDetectorModelVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddPointGasDetectorVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddLineGasDetectorVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddContourVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddIsovolumeVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddTargetVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddSubzoneVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddNullzoneVisibility");
            // Announced with the per-type properties because it is also computed from
            // SelectedItemType.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CanPreviewVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AddAcousticLeakDetectorVisibility");
        }

        /// <summary>
        /// Each Add...Visibility property compares SelectedItemType with one member, so for any
        /// defined type exactly one of them is Visible. Collapsed rather than Hidden means the
        /// other panels take no layout space.
        /// </summary>
        public Visibility AddGeometryVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Geometry)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddLocationVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Location)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddZoneVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Zone)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddRiskGradeVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.RiskGrade)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddGroupVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Group)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddFlameDetectorVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.FlameDetector)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddFlameDetectorModelVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.FlameDetectorModel)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddPointGasDetectorVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.PointGasDetector)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddLineGasDetectorVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.LineGasDetector)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Declared between the line gas and contour properties rather than in enum order; it
        /// matches AcousticLeakDetector, the last enum member.
        /// </summary>
        public Visibility AddAcousticLeakDetectorVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.AcousticLeakDetector)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Also read by NotifySelectionChanged to decide whether the contour info checks run.
        /// </summary>
        public Visibility AddContourVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Contour)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Also read by NotifySelectionChanged; it is tested before AddContourVisibility.
        /// </summary>
        public Visibility AddIsovolumeVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Isovolume)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddTargetVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Target)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddSubzoneVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Subzone)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility AddNullzoneVisibility
        {
            get
            {
                if (SelectedItemType == AddItemType.Nullzone)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Looks up the current type in CanPreview; for example Isovolume maps to false, so the
        /// preview control is Collapsed, while Contour maps to true and gives Visible.
        /// </summary>
        public Visibility CanPreviewVisibility
        {
            get
            {
                if (CanPreview[SelectedItemType])
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Members number in declaration order from Geometry = 0, so Nullzone is 6, Contour 11 and
        /// AcousticLeakDetector 14. Inserting a member before the end changes the number of every
        /// later member.
        /// </summary>
        public enum AddItemType
        {
            Geometry = 0,
            Location,
            Zone,
            RiskGrade,
            Group,
            Subzone,
            Nullzone,
            FlameDetector,
            FlameDetectorModel,
            PointGasDetector,
            LineGasDetector,
            Contour,
            Isovolume,
            Target,
            AcousticLeakDetector
        }

        /// <summary>
        /// Passed as the handler list to NotifyPropertyChanged.RaiseFromUI by the SelectedItemType
        /// setter and by NotifySelectionChanged.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
