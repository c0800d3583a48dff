/*
 * Applies the inverse square law to find how a detection distance scales between two power levels.
 * Power1, Power2 and Distance1 are user inputs. Each setter raises its own notification and then
 * calls NotifyChanged, which refreshes the derived Multiplier and Distance2. The apply button
 * writes Multiplier into the selected risk grade's FOVMultiplier and closes the window.
 */
using System;

using System.Windows;
using System.ComponentModel;
using Insight;
using Insight.Maths;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for InverseSquareCalculator.xaml
    /// </summary>
    public partial class InverseSquareCalculator : Window, INotifyPropertyChanged
    {
        double power1;
        public double Power1
        {
            get { return power1; }
            set
            {
                power1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Power1");
                NotifyChanged();
            }
        }

        double power2;
        public double Power2
        {
            get { return power2; }
            set
            {
                power2 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Power2");
                NotifyChanged();
            }
        }

        LengthPoint distance1;
        public LengthPoint Distance1
        {
            get { return distance1; }
            set
            {
                distance1 = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Distance1");
                NotifyChanged();
            }
        }

        /// <summary>
        /// Computed on each read as Distance1 scaled by Multiplier, in Distance1's unit; for
        /// example, 10 m with a multiplier of 2 gives 20 m. A null Distance1 gives a default
        /// LengthPoint.
        /// </summary>
        public LengthPoint Distance2
        {
            get
            {
                if (Distance1 != null)
                    return new LengthPoint(Multiplier * Distance1.Value, Distance1.Unit);
                else
                    return new LengthPoint();
            }
        }

        public double Multiplier
        {
            get
            {
                double result;
                // A Power1 of zero gives 0 instead of dividing by zero.
                if (Power1 == 0)
                    result = 0;
                else
                    result = Math.Sqrt(Power2 / Power1);
                    

                // Rounds to four decimals, so sqrt(2/3) = 0.81649... becomes 0.8165.
                return Math.Round(result, 4);
            }
        }

        public RiskGrade SelectedRiskGrade { get; set; }

        public  InverseSquareCalculator()
        {
            
            // Set before the DataContext assignment because this property raises no notification.
            SelectedRiskGrade = RiskGrade.Default;
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            this.DataContext = this;

            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new System.Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }
        
        #region Window Closing

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Activate();
        }

        #endregion Window Closing


        private void NotifyChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Distance2");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Multiplier");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void applyToRiskGrade_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // NaN and zero both fail the greater-than-zero test, so they reach the info message
            // instead of changing the risk grade.
            if (Multiplier > 0 && SelectedRiskGrade != null)
            {
                SelectedRiskGrade.FOVMultiplier = Multiplier;
                Close();

                InsightApp.NewPunchyNotificationWindow("FOV Applied", "The FOV has been applied to the risk grade.");
            }
            else
                InsightApp.IssueInfo("The FOV Multiplier must be greater than 0.", "FOV Mulitplier");
        }
    }
}
