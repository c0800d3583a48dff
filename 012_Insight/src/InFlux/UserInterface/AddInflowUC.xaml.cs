/*
 * Base user control for inflow panels. Its shutdown flag raises a change notification and, when
 * cleared, wipes the inflow's ShutdownTime. Inflow, CreateNewDataContext, SetTemplate and
 * NotifyChanged do nothing here and are left for subclasses to override.
 */
using System.Windows;
using System.Windows.Controls;
using Insight;
using Insight.CFD;
using InFlux.ViewModels;
using Insight.UserInterface;

namespace InFlux.UserInterface;

public class BaseAddInflowUC : UserControl
{
    private bool hasShutdown;
    public bool HasShutdown
    {
        get => hasShutdown;
        set
        {
            hasShutdown = value;
            NotifyChanged("HasShutdown");
            // Clearing the flag discards any stored shutdown time, while setting it leaves the
            // time as is; with the base Inflow returning null, nothing is touched.
            if (Inflow != null && !hasShutdown)
                Inflow.ShutdownTime = null;
        }
    }

    public virtual Inflow Inflow => null;

    public bool AutoUpdatePreview { get; set; }


    public BaseAddInflowUC()
    {
    }

    public virtual void CreateNewDataContext() {}

    public virtual void SetTemplate(Inflow inflow){}

    internal virtual void NotifyChanged(string propertyName) {}
}
