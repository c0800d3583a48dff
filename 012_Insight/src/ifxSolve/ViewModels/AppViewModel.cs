using Insight;
using Insight.CFD;
using Insight.ViewModels;
using System;
using System.ComponentModel;

namespace ifxSolve.ViewModels;

/// <summary>
/// Represents app interactions in the Project. This class implements the singleton class design pattern.
/// </summary>
public class AppViewModel : Insight.ViewModels.AppViewModel, INotifyPropertyChanged
{
    internal static AppViewModel current;

    /// <summary>
    /// The setter mirrors the value into CurrentBase, so base-class code reads the same instance.
    /// </summary>
    public new static AppViewModel Current
    {
        get => current;
        set
        {
            current = value;
            Insight.ViewModels.AppViewModel.CurrentBase = Current;
        }
    }

    internal override void NotifyModeChanged(AppMode oldAppMode)
    {
        base.NotifyModeChanged(oldAppMode);
        // Base handling runs first. Subscribers then get the old mode and the mode now held by the
        // app setup.
        ModeChanged?.Invoke(this, new ModeChangeEventArgs(oldAppMode, InsightAppSetup.Singleton.AppMode));
        // Entering Viewing mode stops running simulations, after the ModeChanged subscribers have
        // run.
        if (InsightAppSetup.Singleton.AppMode == AppMode.Viewing)
            CFDProject.CurrentCFDProject.StopSimulations();
    }

    internal override void NotifyPropertyChanged(string propertyName) => Insight.NotifyPropertyChanged.RaiseFromUI(
        PropertyChanged, this, propertyName);

    public event PropertyChangedEventHandler PropertyChanged;

    //this event will be invoked when the project enters managing, editing and viewing mode.
    internal event EventHandler<ModeChangeEventArgs> ModeChanged;
}
