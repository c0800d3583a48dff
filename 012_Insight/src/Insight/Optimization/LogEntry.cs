/*
 * Describes one log line with a generation number, a message, a creation time, a text colour and
 * expandable sub-messages. TextBrush and IsExpanded raise PropertyChanged so bound views can
 * update. The brush is not serialized. Its colour is also kept as a System.Drawing.Color, and
 * SetBrush must be called after deserialization to rebuild the brush, because OnDeserialization
 * does nothing.
 */
using Insight.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Insight.Optimization
{
    [Serializable]
    public class LogEntry : INotifyPropertyChanged, IDeserializationCallback
    {
        public int Generation { get; set; }

        public string Message { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// This serializable copy of the brush colour lets SetBrush rebuild the brush.
        /// </summary>
        private System.Drawing.Color textBrushColor;

        /// <summary>
        /// The brush is left out of serialization and is null after deserialization until SetBrush
        /// runs.
        /// </summary>
        [NonSerialized]
        private SolidColorBrush textBrush;

        public SolidColorBrush TextBrush
        {
            get { return textBrush; }
            set
            {
                textBrush = value;
                PropertyChanged.Raise(this, "TextBrush");
            }
        }

        public ObservableCollection<string> SubMessages { get; set; }

        private bool isExpanded;
        public bool IsExpanded
        {
            get {
                return isExpanded;
            }
            set {
                isExpanded = value;
                PropertyChanged.Raise(this, "IsExpanded");
            }
        }

        /// <summary>
        /// When a colour or sub-message list is not given, these overloads use black and an empty
        /// list.
        /// </summary>
        internal LogEntry(int generation, string message)
            : this(generation, message, System.Windows.Media.Colors.Black, new List<string>())
        { }

        internal LogEntry(int generation, string message, System.Windows.Media.Color textColor)
            : this(generation, message, textColor, new List<string>())
        { }

        internal LogEntry(int generation, string message, List<string> submessages)
            : this(generation, message, System.Windows.Media.Colors.Black, submessages)
        { }
        
        internal LogEntry(int generation, string message, System.Windows.Media.Color textColor, List<string> submessages)
        {
            Generation = generation;
            Message = message;
            // The timestamp is set when the entry is created, in local time.
            TimeStamp = DateTime.Now;
            textBrushColor = Utilities.ColorConversion(textColor);
            TextBrush = new SolidColorBrush(textColor);
            // The given list is copied, so later changes to it do not show up in SubMessages.
            SubMessages = new ObservableCollection<string>(submessages);
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// The delegate field is not serialized, so subscribers are not written out with the entry.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IDeserializationCallback

        public void OnDeserialization(object sender)
        {
        }

        internal void SetBrush()
        {
            // Converts the stored colour back to a media colour and assigns it through TextBrush,
            // which also raises PropertyChanged.
            TextBrush = new SolidColorBrush(Utilities.ColorConversion(textBrushColor));
        }
        #endregion
    }
}
