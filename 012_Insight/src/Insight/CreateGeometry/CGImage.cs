/*
 * Wraps a viewport Picture as a named, layered image item whose setters push changes into the
 * viewport and raise PropertyChanged for bound views. Visible is the switch that adds the picture
 * to the viewport or removes it. It uses the layer of GeomLayer, or the viewport's creation layer
 * when GeomLayer is null. Remove hides the picture first, then drops the item from the project's
 * image list and notifies the project.
 */
using System;
using System.Collections.Generic;
using Insight.Common;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Insight.Geometry;

using System.Windows.Input;
using System.ComponentModel;
using Insight.ViewModels;

using Insight.UserInterface;

namespace Insight.CreateGeometry
{
  [Serializable]
  public class CGImage : INotifyPropertyChanged
  {
    private bool visible;
    string name { get; set; }
    [Category("Information")]
    [Description("The name of the line.")]
    public string Name
    {
      get { return name; }
      set
      {
        name = value;
        NotifyPropertyChanged.Raise(PropertyChanged, this, "Name");
      }
    }

    [Browsable(false)]
    internal Picture Picture { get; set; }

    [Category("Appearance")]
    [Description("The visibility of the image in the main window.")]
    public bool Visible
    {
      get { return visible; }
      set
      {
        // Returning on an unchanged value keeps the picture from being added or removed twice. The
        // field starts false, so the constructor's Visible = true is what first adds the picture
        // to the viewport.
        if(visible == value) { return; }

        visible = value;
        if(Picture != null)
        {
          AppViewModel.Viewport.AddRemoveEntities(Picture, Layer, visible, true);
        }
        NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible");
      }
    }
    [Browsable(false)]
    internal Layer Layer { get { if(geomLayer != null) { return geomLayer.Layer; } return AppViewModel.Viewport.CreateLayer; } }
    LayerViewModel geomLayer;
    [DisplayName("Layer")]
    public LayerViewModel GeomLayer
    {
      get { return geomLayer;}
      set { geomLayer = value;
        NotifyPropertyChanged.Raise(PropertyChanged, this, "GeomLayer");
        // The picture is updated only when both it and the new layer exist, so clearing the layer
        // leaves the picture's layer index as it was. The index is looked up by position in the
        // viewport's layer list.
        if(Picture != null && geomLayer != null)
        {
          Picture.LayerIndex = AppViewModel.Viewport.Layers.IndexOf(geomLayer.Layer);
        }
      }
    }
    [Browsable(false)]
    public ICommand RemoveCommand { get { return new DelegateCommand(Remove); } }
    [Browsable(false)]
    internal Canvas ParentCanvas { get; set; }

    public CGImage(Picture pic, Canvas canvas, string name, LayerViewModel layer = null)
    {
      Name = name;
      Picture = pic;
      ParentCanvas = canvas;
      GeomLayer = layer != null ? layer : Project.Current.GeometryProject.CreateNewLayer(name);
      Visible = true;
    }

    internal void Remove(object obj)
    {
      if(Visible) { Visible = false; }
      Project.Current.GeometryProject.Geometry.Images.Remove(this);
      Project.Current.GeometryProject.NotifyChanged();
    }
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
