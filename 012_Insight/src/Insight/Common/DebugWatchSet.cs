/*
 * Keeps a fixed-size list of debug stopwatches, pre-filled at construction, and starts, restarts
 * and stops them by index. A static switch and two shared static sets let timing code anywhere in
 * the program record into slot n. Show then reports the watches it selects as a message box and as
 * CSV text on the clipboard.
 */
using System.Windows;
using System;
using System.Text;
using System.Collections.Generic;

namespace Insight.Common
{
    /// <summary>
    /// A <see cref="List{T}"/> of <see cref="DebugStopwatch"/>, primarily for debugging purposes. Includes a public <see cref="Controller"/> to turn the clocks on and off.
    /// </summary>
    internal class DebugWatchSet : List<DebugStopwatch>
    {
        /// <summary>
        /// Show does nothing while this is false, and a watch's parameterless Start only runs the
        /// clock while it is true.
        /// </summary>
        internal static bool Controller = true;
        /// <summary>
        /// Primary and Secondary are process-wide sets of 20 watches each, so slot numbers must be
        /// agreed on among all the code that uses them.
        /// </summary>
        internal static DebugWatchSet Primary = new DebugWatchSet(20);
        internal static DebugWatchSet Secondary = new DebugWatchSet(20);

        internal DebugWatchSet(int nWatches) : base(nWatches)
        {
            for (int i = 0; i < nWatches; i++)
            {
                Add(new DebugStopwatch());
            }
        }

        /// <summary>
        /// An index at or above Count is ignored rather than throwing, so a set can be given
        /// out-of-range slots.
        /// </summary>
        internal void Start(int n, string message = "")
        {
            if (n < Count)
            {
                this[n].Start(message: message);
            }
        }

        internal void Restart(int n, string message = "")
        {
            if (n < Count)
            {
                this[n].Restart(message: message);
            }
        }

        internal void StopAll()
        {
            ForEach(w => 
            {
                if (w.IsRunning) w.Stop();
            });
        }

        internal void Reset()
        {
            ForEach(w => w.Reset());
        }

        internal void Stop(int n)
        {
            if (n < Count)
            {
                this[n].Stop();
            }
        }

        internal void Show()
        {
            if (Controller)
            {
                var builder = new StringBuilder();
                var csvbuilder = new StringBuilder();
                
                for (int i = 0; i < Count; i++)
                {
                    // A watch is listed unless HasData is true, and HasData is true only for a
                    // watch with a blank message and zero elapsed milliseconds.
                    if (!this[i].HasData)
                    {
                        // Watches with no message are labelled by their slot, e.g. "Watch 3".
                        var message = string.IsNullOrWhiteSpace(this[i].Message) ? "Watch " + i : this[i].Message;
                        builder.AppendLine(message + " : " + this[i].ElapsedMilliseconds).AppendLine();
                        csvbuilder.AppendLine(message + "," + this[i].ElapsedMilliseconds);
                    }
                }

                // Dispatcher.Invoke runs the clipboard write and message box synchronously on the
                // WPF UI thread, so Show can be called from worker threads.
                Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    Clipboard.SetText(csvbuilder.ToString(), TextDataFormat.CommaSeparatedValue);
                    MessageBox.Show(builder.ToString());
                }));
            }
        }
    }
}
