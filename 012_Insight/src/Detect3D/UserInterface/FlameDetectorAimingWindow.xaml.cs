/*
 * Computes azimuth and declination for aiming a flame detector from two 3D points. Assigning
 * either point calls NotifyPointChanged, which recomputes both angles into the Az and Dec fields
 * and then notifies the bindings, so the angle strings are read after the update.
 */
using Insight;
using System.ComponentModel;
using System.Windows;
using Insight.Maths;
using Insight.Common;

namespace Detect3D.UserInterface
{
    public partial class FlameDetectorAimingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled by UpdateAngles through out parameters; the string properties convert them with
        /// rad2deg before display.
        /// </summary>
        double Az = 0.0;
        double Dec = 0.0;

        public LengthPoint3D Point1
        {
            get { return point1; }
            set
            {
                point1 = value;
                NotifyPointChanged();
            }
        }
        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                point2 = value;
                NotifyPointChanged();
            }
        }

        public string AzimuthString
        {
            get { return ResolveString(Utilities.rad2deg(Az)); }
        }

        public string DeclinationString
        {
            get { return ResolveString(Utilities.rad2deg(Dec)); }
        }

        /// <summary>
        /// The parameterless form starts with Point1 at the origin (0, 0, 0).
        /// </summary>
        public FlameDetectorAimingWindow() : this(new LengthPoint3D(0, 0, 0)) { }

        LengthPoint3D point1 = new LengthPoint3D();
        LengthPoint3D point2 = new LengthPoint3D();

        public FlameDetectorAimingWindow(LengthPoint3D origin)
        {
            InitializeComponent();
            this.DataContext = this;
            Owner = Application.Current.MainWindow;
            // Assigned after DataContext is set so that the first angle calculation and its
            // notifications reach the bindings.
            Point1 = origin;
        }

        public void NotifyPointChanged()
        {
            // Angles are recalculated before any notification, so bindings that read AzimuthString
            // or DeclinationString get fresh values.
            UpdateAngles();

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AzimuthString");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DeclinationString");
        }

        private void UpdateAngles()
        {
            Utilities.GetAnglesFromTwoPoints(Point1, Point2, out Az, out Dec);
        }

        private string ResolveString(double val)
        {
            // Rounds to three decimals, so 45.12349 becomes "45.123". ToString uses the current
            // culture's decimal separator.
            return System.Math.Round(val, 3).ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Activate();
        }
    }
}
