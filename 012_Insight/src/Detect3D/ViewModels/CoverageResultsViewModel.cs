/*
 * Builds the coverage results tables for fire and gas mapping. For each zone it gathers an overall
 * row, one row per visible risk grade and one per subzone into a flat collection, then exposes
 * that collection through its default collection view. Each view is filtered by CoverageFilter,
 * which combines the FilterType level with per-zone expansion lists. This lets one zone be opened
 * to risk grade or subzone rows while the others stay at the chosen level. Changing FilterType
 * clears the expansions and refreshes both views.
 */
using Detect3D.FireMapping;
using Insight;
using Insight.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Detect3D.ViewModels
{
    public class CoverageResultsViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<CoverageResults> fireMappingResults = new ObservableCollection<CoverageResults>();
        private ObservableCollection<CoverageResults> gasMappingResults = new ObservableCollection<CoverageResults>();

        /// <summary>
        /// Set only in Refresh, which the constructor calls, so both views exist before FilterType
        /// can be set.
        /// </summary>
        private ICollectionView fireMappingCoverage;
        private ICollectionView gasMappingCoverage;
        /// <summary>
        /// 0 shows overall rows only, 1 adds risk grade rows, and 2 adds subzone rows outside
        /// ZoneLicensing mode. Any other value hides every row not kept by an expansion.
        /// </summary>
        private int filterType;
        private bool showFireRiskGradeDescriptions;
        private bool showGasRiskGradeDescriptions;

        public ICollectionView FireMappingCoverage
        {
            get
            {
                return fireMappingCoverage;
            }
        }

        public ICollectionView GasMappingCoverage
        {
            get
            {
                return gasMappingCoverage;
            }
        }
        public int FilterType
        {
            get
            {
                return filterType;
            }
            set
            {
                filterType = value;
                // Expansions are dropped before the refresh so the new level applies to every zone
                // alike.
                ExpandedToRiskGrade = new List<CoverageResults>();
                ExpandedToSubzone = new List<CoverageResults>();
                FireMappingCoverage.Refresh();
                GasMappingCoverage.Refresh();
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FilterType");
            }
        }

        /// <summary>
        /// Entries are matched by their AssociatedZone only, so one entry for a zone opens all of
        /// that zone's rows; the filter reads these lists but never changes them.
        /// </summary>
        public List<CoverageResults> ExpandedToRiskGrade { get; set; }

        public List<CoverageResults> ExpandedToSubzone { get; set; }

        public CoverageResultsViewModel()
        {
            ExpandedToRiskGrade = new List<CoverageResults>();
            ExpandedToSubzone = new List<CoverageResults>();
            Refresh();
        }

        /// <summary>
        /// Rebuilds the rows from the project's current fire and gas zones. The expansion lists are
        /// kept, so a zone stays expanded if its CommonZone object is still in the project.
        /// </summary>
        public void Refresh()
        {
            fireMappingResults.Clear();
            gasMappingResults.Clear();
            foreach (CommonZone z in Detect3D.Project.Current.FireProject.FireZones)
            {
                fireMappingResults.AddRange(GetCommonZoneData(z));
            }
            foreach (CommonZone z in Detect3D.Project.Current.GasProject.GasZones)
            {
                gasMappingResults.AddRange(GetCommonZoneData(z));
            }
            // The filter is assigned again after each rebuild, and both properties are announced
            // so bindings pick up the views.
            fireMappingCoverage = CollectionViewSource.GetDefaultView(fireMappingResults);
            gasMappingCoverage = CollectionViewSource.GetDefaultView(gasMappingResults);
            fireMappingCoverage.Filter = new Predicate<object>(CoverageFilter);
            gasMappingCoverage.Filter = new Predicate<object>(CoverageFilter);

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FireMappingCoverage");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "GasMappingCoverage");
        }

        private bool CoverageFilter(object obj)
        {
            CoverageResults result = obj as CoverageResults;
            // Risk grade row: hidden when its zone is expanded to subzones, shown when expanded to
            // risk grades, otherwise left to the FilterType rules. ExpandedToSubzone is checked
            // first, so a zone in both lists shows subzone rows.
            if (result.Type == CoverageResultsType.RiskGrade)
            {
                CommonZone cz = result.AssociatedZone as CommonZone;
                if (cz != null)
                {
                    if (ExpandedToSubzone.Any(c => c.AssociatedZone == cz))
                        return false;

                    if (ExpandedToRiskGrade.Any(c => c.AssociatedZone == cz))
                        return true;
                }
            }
            else if (Detect3DAppSetup.Singleton.AppMode != AppMode.ZoneLicensing &&
                result.Type == CoverageResultsType.Subzone)
            {
                // The parent CommonZone is found by matching BaseZone to the subzone's zone in
                // whichever list holds this row; First throws if no zone matches. Example: with
                // FilterType 2 and zone A in ExpandedToRiskGrade, A shows its overall and risk
                // grade rows, and other zones show overall and subzone rows.
                SubZone sz = result.AssociatedZone as SubZone;
                CommonZone cz = null;
                if (fireMappingResults.Contains(result))
                {
                    cz = Project.Current.FireProject.FireZones.First(z => z.BaseZone == sz.Zone);
                }
                else if(gasMappingResults.Contains(result))
                {
                    cz = Project.Current.GasProject.GasZones.First(z => z.BaseZone == sz.Zone);
                }
                if (cz != null)
                {
                    if (ExpandedToSubzone.Any(c => c.AssociatedZone == cz))
                        return true;

                    if (ExpandedToRiskGrade.Any(c => c.AssociatedZone == cz))
                        return false;
                }
            }

            // In ZoneLicensing mode, subzone rows never pass: they skip the expansion checks, and
            // level 2 falls through to false.
            if (filterType == 0)
            {
                return result.Type == CoverageResultsType.Overall;
            }
            else if (filterType == 1)
            {
                return (result.Type == CoverageResultsType.Overall || result.Type == CoverageResultsType.RiskGrade);
            }
            else if (Detect3DAppSetup.Singleton.AppMode != AppMode.ZoneLicensing && filterType == 2)
            {
                return (result.Type == CoverageResultsType.Overall || result.Type == CoverageResultsType.Subzone); 
            }
            return false;
        }

        public bool ShowFireRiskGradeDescriptions
        {
            get
            {
                return showFireRiskGradeDescriptions;
            }
            set
            {
                showFireRiskGradeDescriptions = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ShowFireRiskGradeDescriptions"); 
            }
        }

        public bool ShowGasRiskGradeDescriptions
        {
            get
            {
                return showGasRiskGradeDescriptions;
            }
            set
            {
                showGasRiskGradeDescriptions = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ShowGasRiskGradeDescriptions");
            }
        }

        private ObservableCollection<CoverageResults> GetCommonZoneData(CommonZone z)
        {
            // Within a zone, the overall row comes first, then risk grades not marked hidden, then
            // one row per subzone of the base zone, using that subzone's fire or gas coverage to
            // match the zone.
            var res = new ObservableCollection<CoverageResults>() { z.Coverage};
            res.AddRange(z.RiskGradeCoverage.Where(c => !c.AssociatedRiskGrade.IsHidden));
            foreach (SubZone sz in z.BaseZone.Subzones)
            {
                if (z.IsFireZone)
                {
                    res.Add(sz.FireMappingCoverage);
                }
                else
                {
                    res.Add(sz.GasMappingCoverage);
                }
            }

            return res;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
