/*
 * Holds one selected AddItemType and turns it into WPF Visibility values, so a view can show
 * exactly one per-type panel, a preview control and an add control. Two static tables, built once
 * in the static constructor, give each type a display label and a preview flag. Setting
 * SelectedItemType stores the value, raises its own change, then raises a change for every derived
 * Visibility property so bound controls read them again. Every getter computes its result from the
 * stored field alone, so no derived state has to be kept in step. All notifications go through
 * NotifyPropertyChanged.RaiseFromUI with this instance as sender.
 */
using Insight;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using InFlux.UserInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace InFlux.ViewModels
{
    public class AddItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only Geometry is given an explicit value (0), and the rest count up from it, so Gas is 1
        /// and Contour is 7. Inserting or reordering members changes these numbers. Each member
        /// needs an entry in both static tables.
        /// </summary>
        public enum AddItemType
        {
            Geometry = 0,
            Gas,
            Inflow,
            HVAC,
            Ventilation,
            Dispersion,
            Fire,
            Contour,
            Vector,
            Isosurface,
            Streamlines,
            MonitorPoint,
            MonitorLine,
            MonitorSurface,
            MonitorRegion,
            MonitorGroup,
            LeakGroup,
            PorousRegion,
            HotSurface,
            RiskAnalysis,
            RiskContour,
            RiskIsosurface
        }

        /// <summary>
        /// Maps each of the 22 AddItemType members to its display label. The private setter means
        /// only this class can replace the dictionary, and here only the static constructor does.
        /// </summary>
        public  static Dictionary<AddItemType, string> AddItemTypes { get; private set; }
        /// <summary>
        /// Maps each type to whether a preview control should be offered. CanPreviewVisibility
        /// indexes this table directly, so a member without an entry makes that getter throw
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<AddItemType, bool> CanPreview { get; private set; }
        /// <summary>
        /// Runs once before the type is first used. Both tables use collection initializers, which
        /// call Add, so a repeated key throws ArgumentException and type initialization fails.
        /// </summary>
        static AddItemViewModel()
        {
            // Labels do not always echo the member names. For example, Gas shows as "Fluid
            // Definition", Inflow as "Gas Leak or Emission" and RiskAnalysis as "Risk Data Set".
            AddItemTypes = new Dictionary<AddItemType, string> 
            {
                {AddItemType.Geometry, "Geometry" },
                {AddItemType.PorousRegion, "Porous Region" },
                {AddItemType.HotSurface, "Hot Surface" },
                {AddItemType.Gas, "Fluid Definition" },
                {AddItemType.Inflow, "Gas Leak or Emission" },
                {AddItemType.HVAC, "HVAC or Fans" },
                {AddItemType.Ventilation, "Ventilation Simulation" },
                {AddItemType.Dispersion, "Dispersion Simulation" },
                {AddItemType.Fire, "Fire Simulation" },
                {AddItemType.MonitorPoint, "Monitor Point" },
                {AddItemType.MonitorLine, "Monitor Line" },
                {AddItemType.MonitorSurface, "Monitor Surface" },
                {AddItemType.MonitorRegion, "Monitor Region" },
                {AddItemType.MonitorGroup, "Monitor Group" },
                {AddItemType.LeakGroup, "Leak Group" },
                {AddItemType.Contour, "Contour" },
                {AddItemType.Isosurface, "Isosurface" },
                {AddItemType.Vector, "Vector" },
                {AddItemType.Streamlines, "Streamlines" },
                {AddItemType.RiskAnalysis, "Risk Data Set" },
                {AddItemType.RiskContour, "Risk Contour" },
                {AddItemType.RiskIsosurface, "Risk Isosurface" }
            };

            // Inflow, HVAC, the post-processing visuals, the single monitors, PorousRegion and the
            // risk types are previewable. Geometry, Gas, the three simulation types, MonitorGroup,
            // LeakGroup and HotSurface are not.
            CanPreview = new Dictionary<AddItemType, bool>
            {
                {AddItemType.Geometry, false },
                {AddItemType.Gas, false },
                {AddItemType.Inflow, true },
                {AddItemType.HVAC, true },
                {AddItemType.Ventilation, false },
                {AddItemType.Dispersion, false },
                {AddItemType.Fire, false },
                {AddItemType.Contour, true },
                {AddItemType.Vector, true },
                {AddItemType.Isosurface, true },
                {AddItemType.Streamlines, true },
                {AddItemType.MonitorPoint, true },
                {AddItemType.MonitorLine, true },
                {AddItemType.MonitorSurface, true },
                {AddItemType.MonitorRegion, true },
                {AddItemType.MonitorGroup, false },
                {AddItemType.LeakGroup, false },
                {AddItemType.PorousRegion, true },
                {AddItemType.HotSurface, false },
                {AddItemType.RiskAnalysis, true },
                {AddItemType.RiskContour, true},
                {AddItemType.RiskIsosurface, true }
            };
        }

        /// <summary>
        /// Never explicitly initialized, so it starts as Geometry (value 0). Before any set,
        /// AddGeometryVisibility is therefore Visible and AddVisibility is Collapsed.
        /// </summary>
        private AddItemType selectedItemType;

        /// <summary>
        /// The setter does not compare against the old value, so assigning the current type again
        /// still raises all 25 notifications.
        /// </summary>
        public AddItemType SelectedItemType
        {
            get { return selectedItemType; }
            set
            {
                selectedItemType = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedItemType");
                // Runs after SelectedItemType's own notification, so listeners see the new
                // selection first and the dependent visibilities after it.
                NotifySelectionChanged();
            }
        }

        /// <summary>
        /// Each string must match a Visibility property name exactly. A misspelled name raises an
        /// event no binding listens for, and any new Visibility property must be added here or its
        /// bindings will not refresh when the selection changes.
        /// </summary>
        private void NotifySelectionChanged()
        {
            NotifyChanged("AddGeometryVisibility");
            NotifyChanged("AddGasVisibility");
            NotifyChanged("AddVentilationVisibility");
            NotifyChanged("AddContourVisibility");
            NotifyChanged("AddVectorsVisibility");
            NotifyChanged("AddIsosurfaceVisibility");
            NotifyChanged("AddStreamlinesVisibility");
            NotifyChanged("AddInflowVisibility");
            NotifyChanged("AddHVACVisibility");
            NotifyChanged("AddDispersionVisibility");
            NotifyChanged("AddFireVisibility");
            NotifyChanged("AddMonitorPointVisibility");
            NotifyChanged("AddMonitorLineVisibility");
            NotifyChanged("AddMonitorSurfaceVisibility");
            NotifyChanged("AddMonitorRegionVisibility");
            NotifyChanged("AddMonitorGroupVisibility");
            NotifyChanged("AddLeakGroupVisibility");
            NotifyChanged("AddPorousRegionVisibility");
            NotifyChanged("AddHotSurfaceVisibility");
            NotifyChanged("AddRiskVisibility");
            NotifyChanged("CanPreviewVisibility");
            NotifyChanged("AddVisibility");
            NotifyChanged("AddRiskContourVisibility");
            NotifyChanged("AddRiskIsosurfaceVisibility");
        }

        /// <summary>
        /// Each per-type property below compares the field with one distinct member. Exactly one of
        /// these 22 properties is Visible at a time, and all the others are Collapsed.
        /// </summary>
        public Visibility AddGeometryVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Geometry)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddGasVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Gas)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddVentilationVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Ventilation)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddContourVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Contour)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Tied to AddItemType.Vector even though the property name is plural. The notification
        /// string in NotifySelectionChanged uses the plural form to match.
        /// </summary>
        public Visibility AddVectorsVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Vector)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddIsosurfaceVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Isosurface)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddStreamlinesVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Streamlines)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddInflowVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Inflow)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddHVACVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.HVAC)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddDispersionVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Dispersion)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddFireVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Fire)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddMonitorPointVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.MonitorPoint)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddMonitorLineVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.MonitorLine)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddMonitorSurfaceVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.MonitorSurface)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddMonitorRegionVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.MonitorRegion)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddMonitorGroupVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.MonitorGroup)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddLeakGroupVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.LeakGroup)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddPorousRegionVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.PorousRegion)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddHotSurfaceVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.HotSurface)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Tied to AddItemType.RiskAnalysis, the type whose label is "Risk Data Set".
        /// </summary>
        public Visibility AddRiskVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.RiskAnalysis)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddRiskContourVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.RiskContour)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AddRiskIsosurfaceVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.RiskIsosurface)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads the preview flag for the current selection from the static table. For example,
        /// Inflow maps to true and gives Visible, while Geometry maps to false and gives Collapsed.
        /// </summary>
        public Visibility CanPreviewVisibility
        {
            get
            {
                if (CanPreview[selectedItemType])
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The inverse of AddGeometryVisibility: it is Collapsed only when Geometry is selected.
        /// Every other type, such as Gas, gives Visible.
        /// </summary>
        public Visibility AddVisibility
        {
            get
            {
                if (selectedItemType == AddItemType.Geometry)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        #region NotifyPropertyChanged
        /// <summary>
        /// The attribute targets the event's backing delegate field, so subscribers are left out
        /// when the object is serialized by a formatter that honours NonSerialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so any caller can raise a change for any property name. It forwards to the same
        /// RaiseFromUI helper the SelectedItemType setter uses.
        /// </summary>
        public void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, propertyName);
        }
        #endregion NotifyPropertyChanged
    }
}
