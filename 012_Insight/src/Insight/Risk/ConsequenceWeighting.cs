/*
 * Holds one weighting factor that defaults to 1, raises PropertyChanged each time Value is set and
 * prints with two decimals, so 1 shows as "1.00"; Frequency multiplies by it to build a Risk.
 */
using Insight.Common;
using System.ComponentModel;

namespace Insight.Risk
{
    [System.Serializable]
    public class ConsequenceWeighting : INotifyPropertyChanged
    {
        private double weighting = 1;
        public double Value
        {
            get { return weighting; }
            set
            {
                weighting = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Value");
            }
        }

        internal ConsequenceWeighting(double value = 1)
        {
            Value = value;
        }

        /// <summary>
        /// The event's backing field is left out of serialization, so subscribers are not
        /// serialized with the object and the event is null after deserialization.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            return Value.ToString("0.00");
        }
    }
}
