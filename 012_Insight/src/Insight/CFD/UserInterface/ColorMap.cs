/*
 * A CFD colour map whose displayed range comes either from the variable's own minimum and maximum
 * or from user-entered limits, chosen by AutoLimit, which the property grid shows as
 * AutoLimitMethod. MinValue and MaxValue override the base class to read whichever source is
 * active, while their setters always write the user limits. SetVariableRange fills the variable
 * limits from a CFD simulation or from a risk visual, then raises change notifications so bound
 * views refresh.
 */
using Insight.Risk;
using Insight.Risk.PostProcessing;
using Insight.UserInterface;
using System;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// An extension to the ColorMap base class.  Adds CFD specific
    /// default states and AutoLimiting step for variable range.
    /// </summary>
    [Serializable]
    [DisplayName("Color Map")]
    public class ColorMap : Insight.UserInterface.ColorMap, INotifyPropertyChanged
    {
        /// <summary>
        /// True by default, so a new map follows the variable's range until User Defined is chosen.
        /// </summary>
        private bool autoLimit = true;

        #region Properties

        [Browsable(false)]
        public bool AutoLimit
        {
            get { return autoLimit; }
            set
            {
                autoLimit = value;
                // MinValue, MaxValue and AutoLimitMethod are all derived from this flag, so each
                // is notified as well.
                NotifyChanged("AutoLimit", true);
                NotifyChanged("MinValue", false);
                NotifyChanged("MaxValue", false);
                NotifyChanged("AutoLimitMethod", false);
            }
        }

        [DisplayName("Value Range")]
        [PropertyOrder(2)]
        public AutoLimitMethod AutoLimitMethod
        {
            // A two-state view of AutoLimit: Variable means true, and any other value sets it
            // false.
            get { return AutoLimit ? AutoLimitMethod.Variable : AutoLimitMethod.User; }
            set { AutoLimit = (value == AutoLimitMethod.Variable); }
        }


        /// <summary>
        /// Filled only by SetVariableRange; until then both stay 0, so a map from the default
        /// constructor reports 0 to 0 while AutoLimit is on.
        /// </summary>
        private double variableMinValue;
        private double variableMaxValue;

        [Category("Range")]
        [DisplayName("Variable Minimum Value")]
        [PropertyOrder(3)]
        [ReadOnly(true)]
        public double VariableMinValue
        {
            get { return variableMinValue; }
        }

        [Category("Range")]
        [DisplayName("Variable Maximum Value")]
        [PropertyOrder(4)]
        [ReadOnly(true)]
        public double VariableMaxValue
        {
            get { return variableMaxValue; }
        }

        private double userMinValue;

        [Category("Range")]
        [DisplayName("User Minimum Value")]
        [PropertyOrder(5)]
        public double UserMinValue
        {
            get { return userMinValue; }
            set
            {
                userMinValue = value;
                NotifyChanged("UserMinValue", true);
            }
        }

        /// <summary>
        /// Starts at 1.0 so the user range defaults to 0 to 1.
        /// </summary>
        private double userMaxValue = 1.0;

        [Category("Range")]
        [DisplayName("User Maximum Value")]
        [PropertyOrder(6)]
        public double UserMaxValue
        {
            get { return userMaxValue; }
            set
            {
                userMaxValue = value;
                NotifyChanged("UserMaxValue", true);
            }
        }

        [Browsable(false)]
        internal double OrderedUserMinValue
        {
            // Takes the smaller of the two user limits so a reversed entry still gives an ordered
            // range; e.g. UserMin 5 and UserMax 2 give 2 here and 5 from OrderedUserMaxValue.
            get { return UserMinValue < UserMaxValue ? UserMinValue : UserMaxValue; }
        }

        [Browsable(false)]
        internal double OrderedUserMaxValue
        {
            get { return UserMaxValue > UserMinValue ? UserMaxValue : UserMinValue; }
        }


        [Browsable(false)]
        public override double MinValue
        {
            get
            {
                if (AutoLimit)
                {
                    return VariableMinValue;
                }
                return OrderedUserMinValue;
            }
            // Writes the user limit even while AutoLimit is on, in which case the getter keeps
            // returning the variable minimum.
            set
            {
                UserMinValue = value;
                NotifyChanged("MinValue", false);
            }
        }

        [Browsable(false)]
        public override double MaxValue
        {
            get
            {
                if (AutoLimit)
                {
                    return VariableMaxValue;
                }
                return OrderedUserMaxValue;
            }
            // As with MinValue, this sets the user limit regardless of AutoLimit.
            set
            {
                UserMaxValue = value;
                NotifyChanged("MaxValue", false);
            }
        }

        #endregion

        #region Set Color Map variable range Methods

        /// <summary>
        /// Default ColorMap constructor
        /// </summary>
        internal ColorMap() : base(Insight.UserInterface.Colormap.Jet, 128) { }

        /// <summary>
        /// ColorMap constructor that sets the ranges from a postVariable
        /// </summary>
        internal ColorMap(CFDSimulationWrapper wrapper, PostVariable variable,
            Insight.UserInterface.Colormap palette = Insight.UserInterface.Colormap.Jet, int colorLength = 128)
            : base(palette, colorLength)
        {
            SetVariableRange(wrapper, variable);
        }

        /// <summary>
        /// ColorMap constructor that copies another ColorMap
        /// </summary>
        internal ColorMap(Insight.UserInterface.ColorMap another) : base(another) { }

        internal ColorMap(Insight.UserInterface.Colormap map, int numIntervals) : base(map, numIntervals) { }

        internal void SetVariableRange(CFDSimulationWrapper wrapper, PostVariable variable)
        {
            // Falls back to 0 to 1 when either argument is null or the wrapper observes no
            // variable with the same value functions, so the variable is only queried against a
            // simulation that holds it.
            if (variable == null || wrapper == null || !wrapper.ObservableVariables.Any(v => variable.EqualValueFuncs(v)))
            {
                variableMinValue = 0;
                variableMaxValue = 1;
            }
            else
            {
                variableMinValue = variable.GetMinValue(wrapper.Simulation);
                variableMaxValue = variable.GetMaxValue(wrapper.Simulation);
            }

            // MinValue and MaxValue only change here while they track the variable range; in user
            // mode they come from the user limits.
            if (AutoLimit)
            {
                NotifyChanged("MinValue", false);
                NotifyChanged("MaxValue", false);
            }
            NotifyChanged("VariableMinValue", false);
            NotifyChanged("VariableMaxValue", false);
        }

        internal void SetVariableRange(RiskVisual riskVisual)
        {
            if (riskVisual == null || riskVisual.Analysis == null || riskVisual.Analysis.Variable == null)
            {
                variableMinValue = 0;
                variableMaxValue = 1;
            }
            else if (riskVisual.Analysis.IncludedSimulations != null && riskVisual.Analysis.IncludedSimulations.Count > 0)
            {
                // Risk ranges start at 0, and the maximum depends on DataType.
                variableMinValue = 0;
                if (riskVisual.DataType == RiskDataType.Scenario)
                {
                    // Scenario mode counts the included simulations; e.g. three included IDs give
                    // a range of 0 to 3.
                    variableMaxValue = riskVisual.Analysis.IncludedSimulationIDs.Count;
                }
                else if (riskVisual.DataType == RiskDataType.Frequency)
                {
                    // Sums ScenarioFrequency over the included simulations that are inflow
                    // simulations; others are skipped.
                    variableMaxValue = CFDProject.CurrentCFDProject.GetSimulationsFromIDs(riskVisual.Analysis.IncludedSimulationIDs).Where(w => w is InflowSimulation).Sum(w => (w as InflowSimulation).ScenarioFrequency.Value);
                }
                else if (riskVisual.DataType == RiskDataType.Risk)
                {
                    // Same as frequency, but summing each inflow simulation's Risk value.
                    variableMaxValue = CFDProject.CurrentCFDProject.GetSimulationsFromIDs(riskVisual.Analysis.IncludedSimulationIDs).Where(w => w is InflowSimulation).Sum(w => (w as InflowSimulation).Risk.Value);
                }
                else
                {
                    // Any other data type uses a fixed maximum of 100.
                    variableMaxValue = 100;
                }
            }
            else
            {
                // An analysis with no included simulations gets the same 0 to 1 default as a
                // missing analysis.
                variableMinValue = 0;
                variableMaxValue = 1;
            }

            NotifyChanged("VariableMinValue", false);
            NotifyChanged("VariableMaxValue", false);
        }


        #endregion
    }
}
