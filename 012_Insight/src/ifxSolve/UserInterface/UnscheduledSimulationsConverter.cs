using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using Insight;
using Insight.CFD;

namespace ifxSolve.UserInterface
{
    /// <summary>
    /// The Unscheduled list of the ifxSolve screen: of the project's simulations (first value,
    /// CFDProject.AllSimulations) those that are neither in the scheduler's queue (second value,
    /// SimulationScheduler.ObservableSimulationSchedule) nor complete. The screen binds both values,
    /// so the list is made again whenever either change notice is raised.
    /// </summary>
    public class UnscheduledSimulationsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With no project the values are unset, and the list is empty.
            var all = values.Length > 0 ? values[0] as IEnumerable<CFDSimulationWrapper> : null;
            if (all == null)
            {
                return null;
            }
            var schedule = values.Length > 1 ? values[1] as IEnumerable<SolverWork> : null;
            var queued = new HashSet<CFDSimulationWrapper>((schedule ?? Enumerable.Empty<SolverWork>()).Select(sw => sw.Wrapper));
            return new ObservableCollection<CFDSimulationWrapper>(all.Where(s => !s.IsComplete && !queued.Contains(s)));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
