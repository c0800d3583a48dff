using System.ComponentModel;
using System.Runtime.CompilerServices;
using Insight.Common.Interfaces;
using Insight.ViewModels;

namespace Insight
{
    /// <summary>
    /// This is our extension to the NotifyPropertyChanged event declared in <see cref="INotifyPropertyChanged"/> and used across our codebase.
    /// It adds special code to perform some checks each time a new NotifyPropertyChanged event is raised:
    /// - Identify if we're starting up <see cref="InsightAppSetup.InStartupMode"/> and disregard
    /// - Set <see cref="Project.ChangeSinceSaved"/> to true whenever a change happens (other than at startup)
    /// - Do some data validation if raised on an <see cref="IViewModel"/>
    /// </summary>
    [System.Serializable]
    public static class NotifyPropertyChanged
    {
        /// <summary>
        /// Nothing reaches subscribers until setup exists and startup has ended. After that, the
        /// project is marked modified before handlers run, even when there are no subscribers.
        /// </summary>
        public static void Raise(this PropertyChangedEventHandler obj, INotifyPropertyChanged sender, [CallerMemberName] string propertyName = null)
        {
            if (InsightAppSetup.Singleton == null || InsightAppSetup.Singleton.InStartupMode)
            {
                return;
            }

            if (Project.Current != null)
            {
                Project.Current.ChangeSinceSaved = true;
            }

            if (obj != null)
            {
                obj(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Ignores startup mode and never marks the project modified, so this fires even during
        /// startup.
        /// </summary>
        public static void RaiseSimple(this PropertyChangedEventHandler obj, INotifyPropertyChanged sender, [CallerMemberName] string propertyName = null)
        {
            if (obj != null)
            {
                obj(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Validation runs after the handlers, so it sees any state they changed. It is skipped
        /// entirely during startup.
        /// </summary>
        public static void RaiseAndValidate(this PropertyChangedEventHandler obj, IViewModel sender, [CallerMemberName] string propertyName = null)
        {
            if (InsightAppSetup.Singleton == null || InsightAppSetup.Singleton.InStartupMode)
            {
                return;
            }

            if (Project.Current != null)
            {
                Project.Current.ChangeSinceSaved = true;
            }

            if (obj != null)
            {
                obj(sender, new PropertyChangedEventArgs(propertyName));
            }

            Validation.Validate(sender);
        }

        /// <summary>
        /// Signifies notification is coming from UI updates (i.e. binding).
        /// This was at one time optimized to eliminate certain situations, 
        /// however there are only a few of these left and it does not break
        /// anything if we allow it to proceed.
        /// </summary>
        public static void RaiseFromUI(this PropertyChangedEventHandler obj, INotifyPropertyChanged sender, [CallerMemberName] string propertyName = null)
        {
            // Unlike Raise, this leaves ChangeSinceSaved untouched, so binding round-trips do not
            // mark the project modified.
            if (InsightAppSetup.Singleton == null || InsightAppSetup.Singleton.InStartupMode)
            {
                return;
            }

            if (obj != null)
            {
                obj(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Same startup rule as RaiseFromUI. Validation follows the handlers, and the project is
        /// never marked modified.
        /// </summary>
        public static void RaiseAndValidateFromUI(this PropertyChangedEventHandler obj, IViewModel sender, [CallerMemberName] string propertyName = null)
        {
            if (InsightAppSetup.Singleton == null || InsightAppSetup.Singleton.InStartupMode)
            {
                return;
            }

            if (obj != null)
            {
                obj(sender, new PropertyChangedEventArgs(propertyName));
            }

            Validation.Validate(sender);
        }
    }
}
