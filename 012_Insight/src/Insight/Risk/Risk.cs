using System;
using System.ComponentModel;

namespace Insight.Risk
{
    /// <summary>
    /// Information about the risk of an event (i.e., a combination of the frequency and consequence).
    /// </summary>
    [Serializable]
    public class Risk : INotifyPropertyChanged
    {
        private Frequency frequency = new Frequency();

        /// <summary>
        /// The event frequency.
        /// </summary>
        public Frequency Frequency
        {
            get
            {
                return frequency;
            }
            set
            {
                // The handler is moved from the old frequency to the new one, so a replaced
                // Frequency no longer triggers Value changes here.
                if (frequency != null)
                    frequency.PropertyChanged -= this.propertyChanged;

                frequency = value;

                if (frequency != null)
                    frequency.PropertyChanged += this.propertyChanged;

                NotifyPropertyChanged.Raise(PropertyChanged, this, "Frequency");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
            }
        }

        private ConsequenceWeighting consequence = new ConsequenceWeighting(1.0);

        /// <summary>
        /// The event consequence (or consequence weighting).
        /// </summary>
        public ConsequenceWeighting Consequence
        {
            get
            {
                return consequence;
            }
            set
            {
                if (consequence != null)
                    consequence.PropertyChanged -= this.propertyChanged;

                consequence = value;

                if (consequence != null)
                    consequence.PropertyChanged += this.propertyChanged;

                NotifyPropertyChanged.Raise(PropertyChanged, this, "Consequence");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
            }
        }

        private void propertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change inside Frequency or Consequence is re-raised as a change of Value.
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
        }

        /// <summary>
        /// The event risk (frequency multiplied by consequence).
        /// </summary>
        public double Value
        {
            // Needs both Frequency and Consequence to be non-null.
            get { return this.Frequency.Value * this.Consequence.Value; }
        }

        internal Risk()
        {
            frequency.PropertyChanged += this.propertyChanged;
            consequence.PropertyChanged += this.propertyChanged;
        }

        /// <summary>
        /// Calls for a new event risk, given the frequency and consequence.
        /// </summary>
        /// <param name="frequency">The event frequency.</param>
        /// <param name="consequence">The event consequence.</param>
        internal Risk(Frequency frequency, ConsequenceWeighting consequence)
        {
            // Set through the properties so that change handlers are attached.
            this.Frequency = frequency;
            this.Consequence = consequence;
        }

        public override string ToString()
        {
            // Zero prints as "0 [ 1/yr ]"; 0.000123 prints as "1.23E-04 [ 1/yr ]".
            return String.Format((this.Value == 0 ? "0" : this.Value.ToString("0.00#E00")) + " [ 1/yr ]");
        }

        #region INotifyPropertyChanged	

        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
