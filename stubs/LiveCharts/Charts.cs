// Stand-in for LiveCharts 0.9 (LiveCharts core and LiveCharts.Wpf): series collections, chart
// values, points, the X/Y mapper, line series, axes and the Cartesian chart. Plain: the chart
// holds its series and axes and draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts
{
    public enum LegendLocation { None, Top, Bottom, Left, Right }

    public interface IChartValues : System.Collections.IList { }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues() { }
        public ChartValues(IEnumerable<T> values) : base(values) { }
        public void AddRange(IEnumerable<T> values) { foreach (var v in values) Add(v); }
    }

    public class SeriesCollection : ObservableCollection<Wpf.Series>
    {
        public SeriesCollection() { }
        /// <summary>The mapper says how points are read; nothing is drawn here, so it is not kept.</summary>
        public SeriesCollection(object configuration) { }
    }
}

namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public ObservablePoint(double x, double y) { X = x; Y = y; }
    }
}

namespace LiveCharts.Configurations
{
    /// <summary>Says how a chart point's X and Y are read from a value.</summary>
    public class CartesianMapper<T>
    {
        public Func<T, double> XFunc { get; private set; }
        public Func<T, double> YFunc { get; private set; }
        public CartesianMapper<T> X(Func<T, double> f) { XFunc = f; return this; }
        public CartesianMapper<T> Y(Func<T, double> f) { YFunc = f; return this; }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }
}

namespace LiveCharts.Wpf
{
    public abstract class Series : FrameworkElement
    {
        /// <summary>
        /// Values, Title, Fill, Stroke and PointGeometry are plain properties here, so a WPF
        /// binding cannot target them, whereas LiveCharts.Wpf registers them as dependency
        /// properties.
        /// </summary>
        public IChartValues Values { get; set; }
        public string Title { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public Geometry PointGeometry { get; set; }
    }

    public class LineSeries : Series
    {
        public double LineSmoothness { get; set; } = 0.7;
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(Axis));
        public double MinValue { get => (double)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public double MaxValue { get => (double)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    }

    public class AxesCollection : ObservableCollection<Axis> { }

    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart));
        public SeriesCollection Series { get => (SeriesCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        /// <summary>
        /// AxisX, AxisY, LegendLocation, DisableAnimations and Hoverable are plain properties in
        /// this stub, while LiveCharts.Wpf makes them dependency properties, so bindings on them do
        /// not work here.
        /// </summary>
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
        public LegendLocation LegendLocation { get; set; }
        public bool DisableAnimations { get; set; }
        public bool Hoverable { get; set; } = true;
    }
}
