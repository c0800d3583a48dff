namespace Insight.CFD
{
  using Insight.Common;
  using Insight.Common.Units;
  using Insight.Maths;
  using Insight.Octrees;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Threading.Tasks;
  using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

  /// <summary>
  /// Represents a momentum-driven buoyant gas jet.
  /// </summary>
  [Serializable]
  [DisplayName("Generic Emission")]
  public class GenericEmission : Inflow, INotifyPropertyChanged, IDeserializationCallback
  {
    /// <summary>
    /// Default release speed of 10; the constructors that take a speed replace it.
    /// </summary>
    Speed releaseVelocity = new Speed(10d);
    Temperature releaseTemperature = new Temperature(283.15, TemperatureUnit.centigrade, 2);
    Insight.Maths.LengthPoint diameter;

    /// <summary>
    /// This flag is not serialized, so it is false again after loading.
    /// </summary>
    [NonSerialized]
    internal bool UseHPDivide = false;

    [Category("Release Conditions")]
    [DisplayName("Shape")]
    [Description("The shape of the gas emission source.")]
    [ExpandableObject]
    [PropertyOrder(8)]
    public override InflowShape FlowSurface 
    {
      get { return flowSurface; }
      set { flowSurface = value; NotifyChanged("FlowSurface"); }
    }
    
    [Category("Release Conditions")]
    [DisplayName("Velocity")]
    [Description("The velocity of the inflow.")]
    [ReadOnly(true)]
    [PropertyOrder(1)]
    public virtual Speed ReleaseVelocity
    {
      get { return releaseVelocity; }
      set
      {
        releaseVelocity = value;
        NotifyChanged("ReleaseVelocity");
        // Setters regenerate only once the emission is part of a project. The full constructor
        // calls Regen itself after setting every value.
        if (InProject)
        {
          Regen(false);
        }
      }
    }

    [Category("Release Conditions")]
    [DisplayName("Temperature")]
    [Description("The temperature of the inflow.")]
    [ReadOnly(true)]
    [PropertyOrder(2)]
    public virtual Temperature ReleaseTemperature
    {
      get { return releaseTemperature; }
      set
      {
        releaseTemperature = value;
        NotifyChanged("ReleaseTemperature");
        if (InProject)
        {
          Regen(false);
        }
      }
    }

    [Category("Release Conditions")]
    [DisplayName("Volume Flow Rate")]
    [Description("The volume flow rate of the release.")]
    [ReadOnly(true)]
    [PropertyOrder(3)]
    public override VolumeFlowRate VolumeFlowRate
    {
      get { return volumeFlowRate; }
      set
      {
        volumeFlowRate = value;
        NotifyChanged("VolumeFlowRate");
      }
    }

    [Category("Release Conditions")]
    [DisplayName("Mass Flow Rate")]
    [Description("The mass flow rate of the release.")]
    [ReadOnly(true)]
    [PropertyOrder(4)]
    public override MassFlowRate MassFlowRate
    {
      get { return massFlowRate; }
      set
      {
        massFlowRate = value;
        NotifyPropertyChanged.Raise(PropertyChanged, this, "MassFlowRate");
      }
    }

    [Category("Release Conditions")]
    [DisplayName("Power")]
    [Description("The total power of the release, if combustible.")]
    [ReadOnly(true)]
    [Browsable(true)]
    [PropertyOrder(8)]
    public override Power TotalPower
    {
      get 
      {
        return base.TotalPower;
      }
    }

    [Category("Release Conditions")]
    [DisplayName("Density")]
    [Description("The fluid density of the release.")]
    [ReadOnly(true)]
    [Browsable(true)]
    [PropertyOrder(6)]
    public virtual Density Density
    {
      get
      {
        // Recomputed on every read from the fluid at the release temperature, so it follows later
        // changes to either.
        return new Density((double)Fluid.CalcDensity(ReleaseTemperature));
      }
    }
    
    [Category("Release Conditions")]
    [DisplayName("Froude Number")]
    [Description("The Froude number of the release.")]
    [ReadOnly(true)]
    [Browsable(true)]
    [PropertyOrder(7)]
    public override double FroudeNumber
    {
      get
      {
        return base.FroudeNumber;
      }
    }

    [Browsable(false)]
    internal override Temperature BoundaryConditionTemperature
    {
      get { return ReleaseTemperature; }
    }

    [Browsable(false)]
    internal override Speed BoundaryConditionVelocity
    {
      get { return ReleaseVelocity; }
    }

    [Browsable(false)]
    public override string ToolTipSummary
    {
      get
      {
        return "Custom Emission\n" +
               Fluid.ToString() + "\n" +
               MassFlowRate.ToStringWithoutBrackets() + "\n" +
               ReleaseTemperature.ToStringWithoutBrackets();
      }
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="GenericEmission"/> class for serialization.
    /// </summary>
    internal GenericEmission()
    {
      InstantiateLabels("Preview: Gas Release");
      EntityColor = Color.Yellow;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericEmission"/> class with a specified name.
    /// </summary>
    /// <param name="name">Name of the new inflow.</param>
    internal GenericEmission(string name) : this()
    {
      Name = name;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericEmission"/> class as a copy of another one already existing.
    /// </summary>
    /// <param name="another">Existing instance to copy.</param>
    internal GenericEmission(GenericEmission another)
      : this("Copy of " + another.Name, another)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericEmission"/> class as a copy of another one already existing but with a different name.
    /// </summary>
    /// <param name="name">Name of the new object.</param>
    /// <param name="another">Existing instance to copy.</param>
    internal GenericEmission(string name, GenericEmission another)
      : this(name, another.FlowSurface, another.Fluid, another.ReleaseVelocity, another.ReleaseTemperature)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericEmission"/> class with all the necessary geometrical and thermo-mechanical properties.
    /// </summary>
    /// <param name="name">Name of the new inflow.</param>
    /// <param name="origin">Position of the center of the circle.</param>
    /// <param name="normal">Normal direction vector at the center of the circle.</param>
    /// <param name="diameter">Diameter of the inflow.</param>
    /// <param name="fluid">Fluid released by the emission source.</param>
    /// <param name="speed">Speed of the release in m/s.</param>
    /// <param name="temperature">Temperature of the release.</param>
    internal GenericEmission(string name, LengthPoint3D origin, devDept.Geometry.Vector3D normal, Fluid fluid, Speed speed, Temperature temperature, LengthPoint diameter) : this(name, new CircularInflow(origin, normal, diameter), fluid, speed, temperature)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericEmission"/> class with all the necessary geometrical and thermo-mechanical properties.
    /// </summary>
    /// <param name="name">Name of the new inflow.</param>
    /// <param name="surface">Surface of the flow.</param>
    /// <param name="fluid">Fluid released by the emission source.</param>
    /// <param name="speed">Speed of the release in m/s.</param>
    /// <param name="temperature">Temperature of the release.</param>
    internal GenericEmission(string name, InflowShape surface, Fluid fluid, Speed speed, Temperature temperature)
      : this()
    {
      // Fluid and shape are assigned before speed and temperature because the flow rates come from
      // the density and area.
      Name = name;
      Fluid = fluid;
      FlowSurface = surface;
      ReleaseVelocity = new Speed(speed);
      ReleaseTemperature = new Temperature(temperature);
      Visible = true;
      Regen(false);
    }

    internal override void CalcProperties()
    {
      // Example: 10 m/s over 0.05 m² gives 0.5 m³/s. At a density of 1.2 kg/m³ the next line gives
      // 0.6 kg/s.
      VolumeFlowRate = new VolumeFlowRate(ReleaseVelocity.Value * FlowSurface.Area.Value); //the volume flow rate at ReleaseTemperature
      MassFlowRate = new MassFlowRate(Density.Value * VolumeFlowRate.Value); //the density is calculated at the release temperature
    }

    internal override void CalcPropertiesFromFlowRate(MassFlowRate flowRate)
    {
      // With an invalid shape nothing changes, and the previous velocity and flow rates stay.
      if (FlowSurface.IsValid())
      {
        // This inverts the mass flow rate, so 0.6 kg/s at 1.2 kg/m³ over 0.05 m² gives 10 m/s.
        ReleaseVelocity = new Speed(flowRate.Value / (this.Density.Value * FlowSurface.Area.Value));
        CalcProperties();
      }
    }

    internal override void CalcPropertiesFromPower(Power power)
    {
      // Power is only converted for a hydrocarbon on a valid shape; otherwise this call changes
      // nothing.
      if (FlowSurface.IsValid() && Fluid.IsHydrocarbon)
      {
        var simpleReaction = new HydrocarbonReaction(Fluid);
        // The heat of reaction is negated, so a negative (exothermic) value gives a positive rate.
        // Multiplying by the fuel molar mass turns per-mole heat into per-mass heat. Dividing by
        // the fuel mass fraction scales fuel mass up to the whole release.
        var flowRate = power.Value * simpleReaction.Fuel.MolarMass / (Fluid.GetOverlappingMassFraction(simpleReaction.Fuel) * -simpleReaction.HeatOfReaction);
        CalcPropertiesFromFlowRate(new MassFlowRate(flowRate));
      }
    }

    internal override List<BoundaryCondition> CreateBoundaryConditions(CFDSimulation simulation)
    {
      // The Froude number is v / sqrt(9.81 L). For example, 0.5 m/s with L = 1 gives about 0.16.
      // Only such slow hydrocarbon releases in fire simulations get combustion air mixed into the
      // inlet.
      if (simulation.AssociatedWrapper is FireSimulation &&
          Fluid.IsHydrocarbon &&
          BoundaryConditionVelocity.Value / Math.Sqrt(9.81 * FlowSurface.CharacteristicLength) < 1 ) // Froude number < 1
      {
        BoundaryNodeReference bnRef = new BoundaryNodeReference(simulation, BoundaryNodeReferenceType.Inflow, new List<object>() { this });

        // The surface normal is rotated into the octree frame by the domain's angle from X.
        float alpha = (float)Utilities.deg2rad(simulation.AssociatedWrapper.DomainAngleFromX);
        Vector3F normalOctree = Utilities.FromGlobalToOctree((Vector3F)FlowSurface.Normal, alpha);

        Fluid fuel = simulation.Settings.Reaction.Fuel;
        float massFuel = Fluid.GetOverlappingMassFraction(fuel);
        float massAirInFlow = Fluid.GetOverlappingMassFraction(Fluid.Air);
        // Example: a fuel mass fraction of 1 with a stoichiometric ratio of 17.2 requires 17.2 /
        // 0.2448 ≈ 70.3 parts of air.
        float massAirRequired = massFuel * simulation.Settings.Reaction.StoichiometricMassRatio / 0.2448f;

        // If the release already carries that much air, the base inlet is used unchanged.
        if (massAirInFlow < massAirRequired)
        {
          // A single fluid is handled as a one-component mixture with mass fraction 1.
          var fluidList = Fluid is FluidMixture ? ((FluidMixture)Fluid).Components.ToList() : new List<Fluid>() { Fluid };
          var massFList = Fluid is FluidMixture ? ((FluidMixture)Fluid).MassFractions.ToList() : new List<float>() { 1 };
          // Air is appended with zero mass when absent, so the lookup below always finds it.
          if (!fluidList.Any(f => f.Equals(Fluid.Air)))
          {
            fluidList.Add(Fluid.Air);
            massFList.Add(0);
          }
          var index = fluidList.IndexOf(fluidList.First(f => f.Equals(Fluid.Air)));
          // The air fraction is replaced, not added to. Example: pure fuel [1, 0] becomes [1,
          // 0.5], sums to 1.5 and normalises to [0.667, 0.333].
          massFList[index] = massAirRequired;
          var sumMF = massFList.Sum();
          massFList = massFList.Select(mf => mf / sumMF).ToList();

          // Mass fractions become mole fractions by dividing by molar mass and renormalising,
          // because the mixture is built from these.
          var volFList = new List<float>();
          for (int i = 0; i < fluidList.Count; i++)
          {
            volFList.Add(massFList[i] / fluidList[i].MolarMass);
          }
          var sumVF = volFList.Sum();
          volFList = volFList.Select(vf => vf / sumVF).ToList();

          var newFlowFluid = new FluidMixture(Fluid.Name + " + AIR", fluidList, volFList);
          // Velocity grows by the same factor as the total mass, so a sum of 1.5 gives 1.5 times
          // the release velocity.
          var velocity = BoundaryConditionVelocity.Value * sumMF;

          var inlet = new Inlet(simulation, bnRef, Name + " Inlet Boundary", normalOctree * (float)velocity, (float)BoundaryConditionTemperature.Value, newFlowFluid);
          return new List<BoundaryCondition>() { inlet };
        }
        else
        {
          return base.CreateBoundaryConditions(simulation);
        }
      }
      else
      {
        return base.CreateBoundaryConditions(simulation);
      }
    }

    internal override Action<List<CFDVoxel>> CustomDivideFunction(CFDOctree octree)
    {
      int maxLevel = GetMaxLevel(octree.Settings, true);

      if (UseHPDivide)
      {
        // This path refines with a fixed value of 100, whatever the release velocity.
        return OctreeDivideFunctions.JetProfileDivide(this, maxLevel, 100, 0);
      }
      else if (FlowSurface is CircularInflow)
      {
        // Half the release velocity, bounded between 10 (fire) or 5 (otherwise) and 100. For
        // example, 4 m/s gives 10 in a fire simulation, and 300 m/s gives 100.
        return OctreeDivideFunctions.JetProfileDivide(this, maxLevel, Utilities.Limit(ReleaseVelocity.Value * 0.5, octree.AssociatedSimulation.AssociatedWrapper is FireSimulation ? 10 : 5, 100), 0);
      }
      else
      {
        // Other shapes are refined voxel by voxel, testing for a position in front of the surface.
        return voxels =>
        {
          if (voxels.Count > 0)
          {
            // Voxels are split into index ranges processed in parallel, and each voxel is visited
            // by exactly one range.
            Parallel.ForEach(
            Utilities.CreatePartitioner(voxels.Count, -1, 100),
            (part, loopState) =>
            {
              for (int i = part.Item1; i < part.Item2; i++)
              {
                var voxel = voxels[i];
                // Voxels with no edge levels are never refined here.
                if (voxel.EdgeLevel != null && voxel.EdgeLevel.Any(e => e < maxLevel))
                {
                  //divide only if any edge level is less than the max level

                  if (voxel.Contains(this))
                  {
                    OctreeDivideFunctions.SetAdaptionIfEdgesOK(voxel, maxLevel, this);
                  }
                  else
                  {
                    double x, y, z;
                    (var vx, var vy, var vz) = voxel.GetCenterPoint();
                    (var gx, var gy, var gz) = octree.FromOctreeToGlobalT(vx, vy, vz);
                    (x, y, z) = (gx, gy, gz);

                    //first, check if the center of the voxel lies in front of the flow surface plane
                    //(use dot product with the normal of the flow surface and the POINT on it)
                    double a = x - FlowSurface.Center.X;
                    double b = y - FlowSurface.Center.Y;
                    double c = z - FlowSurface.Center.Z;

                    var dot = a * FlowSurface.Normal.X + b * FlowSurface.Normal.Y + c * FlowSurface.Normal.Z;
                    // This is the signed distance in characteristic lengths. Voxels on or behind
                    // the plane are never refined by this branch.
                    var distanceToPlane = dot / FlowSurface.CharacteristicLength;
                    if (distanceToPlane > 0)
                    {
                      //find the point on the plane to find the division rate...
                      var AC = 1 + 0.5 * distanceToPlane;
                      // With the subtraction below, this leaves a point in the surface plane. Its
                      // offset from the centre is the voxel's sideways offset times 1 + 1/AC. For
                      // example, at a distance of 2 the factor is 1.5.
                      var planePoint = new double[3]{ x - (dot * FlowSurface.Normal.X - a) / AC,
                                                      y - (dot * FlowSurface.Normal.Y - b) / AC,
                                                      z - (dot * FlowSurface.Normal.Z - c) / AC};
                      //if this point is within the surface, subdivide
                      if (InflowEntity == null)
                      {
                        // The mesh entity is created on first use because the point test below
                        // needs it.
                        GenerateInflowEntity(false);
                      }
                      bool ptInSurface = false;
                      //remove the doubled normal
                      planePoint[0] -= FlowSurface.Normal.X * dot;
                      planePoint[1] -= FlowSurface.Normal.Y * dot;
                      planePoint[2] -= FlowSurface.Normal.Z * dot;
                      // The allowed distance shrinks as a voxel nears maxLevel. Any level
                      // qualifies within 1 length, at most maxLevel-2 within 3, at most maxLevel-3
                      // within 10, and at most maxLevel-4 within 20. Voxels beyond 20 lengths are
                      // never refined.
                      if (distanceToPlane < 1)
                      {
                        ptInSurface = InflowEntity.PointOnMeshSurface(planePoint[0], planePoint[1], planePoint[2], 0.001);
                      }
                      else if (distanceToPlane < 3 && voxel.Level.NumLevel < maxLevel - 1)
                      {
                        ptInSurface = InflowEntity.PointOnMeshSurface(planePoint[0], planePoint[1], planePoint[2], 0.001);
                      }
                      else if (distanceToPlane < 10 && voxel.Level.NumLevel < maxLevel - 2)
                      {
                        ptInSurface = InflowEntity.PointOnMeshSurface(planePoint[0], planePoint[1], planePoint[2], 0.001);
                      }
                      else if (distanceToPlane < 20 && voxel.Level.NumLevel < maxLevel - 3)
                      {
                        ptInSurface = InflowEntity.PointOnMeshSurface(planePoint[0], planePoint[1], planePoint[2], 0.001);
                      }
                      if (ptInSurface) OctreeDivideFunctions.SetAdaptionIfEdgesOK(voxel, maxLevel, this);
                    }
                  }
                }
              }
            });
          }
        };
      }
    }

    internal override void OnDeserializationAction()
    {
      if (FlowSurface == null)
      {
        // When the loaded data has no shape, a circle is built from origin, normal and diameter.
        // These are then cleared so the shape is the only source afterwards.
        FlowSurface = new CircularInflow(origin, (devDept.Geometry.Vector3D)normal, diameter);
        origin = null; normal = null; diameter = null;
      }
      base.OnDeserializationAction();
    }

    internal override bool HasSameConditionsAs(Inflow another)
    {
      var other = another as GenericEmission;
      // Values are compared with exact floating-point equality, so even tiny differences count as
      // different conditions.
      return other != null &&
             other.FlowSurface.IsSameAs(this.FlowSurface) && 
             other.ReleaseTemperature.Value == this.ReleaseTemperature.Value && 
             other.ReleaseVelocity.Value == this.ReleaseVelocity.Value &&
             other.MassFlowRate.Value == this.MassFlowRate.Value && 
             other.Fluid.Equals(Fluid);
    }

    internal override void NotifyChanged(string propertyName)
    {
      NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
