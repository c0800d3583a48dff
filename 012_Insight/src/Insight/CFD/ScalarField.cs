namespace Insight.CFD
{
  using Insight.Common;
  using Insight.Octrees;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows;

  /// <summary>
  /// Represents a field of a scalar property such as velocity, temperature, density, etc.
  /// </summary>
  [Serializable]
  public class ScalarField : INotifyPropertyChanged
  {
    [NonSerialized]
    private string name;

    [NonSerialized]
    private CFDSimulation simulation;

    /// <summary>
    /// The min and max values are serialized, unlike the name and simulation. They survive loading
    /// while Simulation stays null until it is set again.
    /// </summary>
    private float maxValue;

    private float minValue;

    [NonSerialized]
    private BackgroundWorker minMaxWorker;

    /// <summary>
    /// Gets or sets the name of the field.
    /// </summary>
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    internal Scalar ThisScalar { get; set; }

    /// <summary>
    /// Gets or sets the CFD Simulation that uses this field as part of its governing equations.
    /// </summary>
    internal CFDSimulation Simulation
    {
      get { return simulation; }
      set { simulation = value; }
    }

    /// <summary>
    /// Gets or sets the current maximum value of the field.
    /// </summary>
    public float MaxValue
    {
      get { return maxValue; }
      set { maxValue = value; NotifyChanged("MaxValue"); }
    }

    /// <summary>
    /// Gets or sets the current minimum value of the field.
    /// </summary>
    public float MinValue
    {
      get { return minValue; }
      set { minValue = value; NotifyChanged("MinValue"); }
    }

    /// <summary>
    /// Gets the difference between the maximum and minimum values of the field at any instance.
    /// </summary>
    public float Range
    {
      get
      {
        return MaxValue - MinValue;
      }
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    [field: NonSerialized]
    internal event EventHandler ValuesUpdated;

    internal ScalarField()
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarField"/> class with a reference to a CFD simulation.
    /// </summary>
    /// <param name="simulation">Reference to a CFD simulation.</param>
    internal ScalarField(CFDSimulation simulation, Scalar scalar)
    {
      ThisScalar = scalar;
      Name = CFDSimulation.ScalarNames[ThisScalar];
      this.Simulation = simulation;
    }

    /// <summary>
    /// Sets the values of the current field on all boundary nodes on the octree.
    /// </summary>
    internal virtual void SetBoundaryValues()
    {
      Simulation.SetBoundaryValues(ThisScalar, false);
    }

    /// <summary>
    /// Stores the current and the previous values of this field as old values on all solver nodes.
    /// </summary>
    internal void StoreOldValues()
    {
      if (CFDSimulation.HasOldValue(ThisScalar))
      {
        var getValue = CFDSimulation.GetScalarValue[ThisScalar];
        var getOldValue = CFDSimulation.GetScalarOldValue[ThisScalar];
        var setOldValue = CFDSimulation.SetScalarOldValue[ThisScalar];
        var setOldOldValue = CFDSimulation.SetScalarOldOldValue[ThisScalar];

        Parallel.ForEach<Tuple<int, int>>(Simulation.Octree.SolverNodePartitioner,
          (partRange) =>
          {
            CFDNode node;
            for (int i = partRange.Item1; i < partRange.Item2; i++)
            {
              node = Simulation.Octree.SolverNodes[i];
              
              setOldOldValue(node, getOldValue(node));
              setOldValue(node, getValue(node));
            }
          });
      }
    }

    internal void RefreshStats(bool fireEvents = true, bool forceUpdate = false)
    {
      // During a run, only transport equations and pressure refresh their stats unless the refresh
      // is forced.
      if (!forceUpdate && Simulation.Status.HasFlag(SimulationStatus.Running) && !(this is TransportEquation) && ThisScalar != Scalar.P) { return; } //no need to update values during simulation

      // Without a WPF application, stats are never computed here.
      if (Application.Current == null) { return; }
      // Off the UI thread the stats are computed synchronously. On it they run on a background
      // worker so the UI does not block.
      if (!InsightApp.ThisIsUIThread())
      {
        MinMaxWorker_DoWork(null, new DoWorkEventArgs(fireEvents));
      }
      else
      {
        if (minMaxWorker == null)
        {
          minMaxWorker = new BackgroundWorker();
          minMaxWorker.DoWork += new DoWorkEventHandler(MinMaxWorker_DoWork);
        }
        // A request made while the worker is busy is dropped, not queued.
        if (!minMaxWorker.IsBusy)
        {
          minMaxWorker.RunWorkerAsync(fireEvents);
        }
      }
    }

    private void MinMaxWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      UpdateStats((bool)e.Argument);
    }

    internal void UpdateStats(bool fireEvents)
    {
      if (Simulation != null && Simulation.Octree != null)
      {
        try
        {
          var getValue = CFDSimulation.GetScalarValue[ThisScalar];
          // The fields are written directly, so no change notifications fire until the end.
          minValue = 0;
          maxValue = 0;
          var lockObj = new object();

          var minValues = new List<float>();
          var maxValues = new List<float>();

          Parallel.ForEach<Tuple<int, int>>(Simulation.Octree.SolverNodePartitioner, partRange =>
          {
            float tempVal;
            // Each range starts from node 0's value, so node 0 counts towards every range's
            // extremes.
            float tempMin = getValue(Simulation.Octree.SolverNodes[0]);
            float tempMax = getValue(Simulation.Octree.SolverNodes[0]);
            CFDNode node;
            for (int i = partRange.Item1; i < partRange.Item2; i++)
            {
              node = Simulation.Octree.SolverNodes[i];
              tempVal = getValue(node);
              if (tempVal < tempMin)
              {
                tempMin = tempVal;
              }
              else if (tempVal > tempMax)
              {
                tempMax = tempVal;
              }
            }
            // The per-range results go into shared lists, so the adds are locked.
            lock (lockObj)
            {
              minValues.Add(tempMin);
              maxValues.Add(tempMax);
            }
          });
          // If no range produced a value, Min throws. The catch below then leaves both values at
          // zero, and notifications still fire.
          minValue = minValues.Min();
          maxValue = maxValues.Max();

          foreach (var bc in Simulation.BoundaryConditions.Where(bc => bc.BoundaryNodes.Count > 0))
          {
            //include wall values as zero
            if (bc is Wall)
            {
              // Walls widen the range to include zero for the velocity components and k, without
              // reading their nodes.
              if (ThisScalar == Scalar.U || ThisScalar == Scalar.V || ThisScalar == Scalar.W || ThisScalar == Scalar.k)
              {
                minValue = (0 < minValue) ? 0 : minValue;
                maxValue = (0 > maxValue) ? 0 : maxValue;
                continue;
              }
            }
            //don't consider boundary conditions if they are zero gradient, since they are part of the computation
            if (!bc.SolverZeroGradientScalars.Contains(ThisScalar))
            {
              float val;
              var nodes = bc.BoundaryNodes.Where(bn => bn.AdjacentNode != null && bn.AdjacentNode.isSolverNode);
              foreach (var bn in nodes)
              {
                val = getValue(bn.Node);
                if (val < minValue)
                {
                  minValue = val;
                }
                else if (val > maxValue)
                {
                  maxValue = val;
                }
              }
            }
          }
        }
        catch (Exception)
        {
        }
        // These notifications fire even when computing the stats threw.
        NotifyChanged("MinValue");
        NotifyChanged("MaxValue");
        if (fireEvents) { OnValuesUpdated(); }
      }
    }

    internal virtual void Reset()
    {
      // The setters already notify for min and max; Range is raised separately because it has no
      // setter.
      MinValue = 0;
      MaxValue = 0;
      NotifyChanged("MinValue");
      NotifyChanged("MaxValue");
      NotifyChanged("Range");
    }

    /// <summary>
    /// Raises every solver node below minValue up to it. The parameter shadows the field of the
    /// same name.
    /// </summary>
    internal void SetMinimumValue(float minValue)
    {
      Parallel.ForEach<Tuple<int, int>>(Simulation.Octree.SolverNodePartitioner, partRange =>
      {
        var setValue = CFDSimulation.SetScalarValue[ThisScalar];
        var getValue = CFDSimulation.GetScalarValue[ThisScalar];
        CFDNode node;

        for (int i = partRange.Item1; i < partRange.Item2; i++)
        {
          node = Simulation.Octree.SolverNodes[i];
          if (getValue(node) < minValue)
          {
            setValue(node, minValue);
          }
        }
      });
    }

    public override string ToString()
    {
      return Name + " (Min:" + MinValue.ToString() + ", Max:" + MaxValue.ToString() + ")";
    }

    internal void FireEventInUIThread(EventHandler eventToFire)
    {
      // The handler always runs on the UI thread, so subscribers may touch WPF objects.
      InsightApp.InUIThread(() => eventToFire?.Invoke(this, null));
    }

    internal void FireValuesUpdatedEvent()
    {
      if (ValuesUpdated != null)
      {
        FireEventInUIThread(ValuesUpdated);
      }
    }

    protected virtual void OnValuesUpdated(EventArgs args = null)
    {
      try
      {
        FireValuesUpdatedEvent();
      }
      catch (Exception)
      {
      }
    }

    protected virtual void NotifyChanged(string property)
    {
      NotifyPropertyChanged.Raise(PropertyChanged, this, property);
    }
  }
}
