/*
 * Holds the selected kind of line to create and turns it into one Visibility per kind, so only the
 * matching input panel is shown. Setting SelectedLineType raises change notifications for every
 * visibility property. Those properties are computed on read and have no setters of their own to
 * raise them. LineTypes supplies the display text for each kind.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.ViewModels;
using Insight.Geometry;
using Insight;
using System.ComponentModel;

namespace Insight.CreateGeometry
{
    public class AddLineViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each value pairs with one entry in LineTypes and one visibility property, so adding a
        /// kind means adding both.
        /// </summary>
        public enum LineType
        {
            PolyLine,
            Curve,
            Circle,
            Arc,
            Composite,
            Copy
        }

        public static Dictionary<LineType, string> LineTypes { get; private set; }

        static AddLineViewModel()
        {
            LineTypes = new Dictionary<LineType, string>() {
                { LineType.PolyLine, "PolyLine" },
                { LineType.Curve, "Curve" },
                { LineType.Circle, "Circle" },
                { LineType.Arc, "Arc" },
                { LineType.Composite, "Composite Curve" },
                { LineType.Copy, "Copied Line" }
            };
        }

        /// <summary>
        /// Starts at PolyLine, the enum's zero value, so the polyline panel is the one shown before
        /// any selection is made.
        /// </summary>
        private LineType selectedLineType;
        public LineType SelectedLineType
        {
            get { return selectedLineType; }
            // Notifies even when the new value equals the old one.
            set { selectedLineType = value; NotifySelectionChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The names passed here must match the property names exactly, including their spelling,
        /// or bound panels will not refresh.
        /// </summary>
        internal void NotifySelectionChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PolyLineUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurveUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CircleUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ArcUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CompositeUCVisisbility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CopyUCVisisbility");
        }

        public Visibility PolyLineUCVisisbility { get { return SelectedLineType == LineType.PolyLine ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility CurveUCVisisbility { get { return SelectedLineType == LineType.Curve ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility CircleUCVisisbility { get { return SelectedLineType == LineType.Circle ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility ArcUCVisisbility { get { return SelectedLineType == LineType.Arc ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility CompositeUCVisisbility { get { return SelectedLineType == LineType.Composite ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility CopyUCVisisbility { get { return SelectedLineType == LineType.Copy ? Visibility.Visible : Visibility.Collapsed; } }
    }
}
