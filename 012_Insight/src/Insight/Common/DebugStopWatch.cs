using System.Diagnostics;

namespace Insight.Common
{
    /// <summary>
    /// A <see cref="Stopwatch"/> for debugging purposes. Includes a message option and obeys <see cref="DebugWatchSet.Controller"/>.
    /// </summary>
    internal class DebugStopwatch : Stopwatch
    {
        internal string Message { get; set; }
        internal bool HasData { get { return string.IsNullOrWhiteSpace(Message) && ElapsedMilliseconds == 0; } }

        internal void Start(string message)
        {
            Message = message;
            Start();
        }

        internal void Restart(string message)
        {
            Message = message;
            base.Restart();
        }

        /// <summary>
        /// `new` hides Stopwatch.Start, so Controller is obeyed only through a DebugStopwatch
        /// reference. Restart calls base.Restart and runs regardless of Controller.
        /// </summary>
        internal new void Start()
        {
            if (DebugWatchSet.Controller)
            {
                base.Start();
            }
        }
    }
}
