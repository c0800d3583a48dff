/*
 * Dialog for copying the main viewport to the clipboard as a raster image of a chosen size. Width
 * and height start at the viewport's size; while Linked is set, editing either one rescales the
 * other to keep the previous aspect ratio, and ImageWidth and ImageHeight round them for the copy.
 * The copy button may swap white legend text to black for a white background, copies, restores the
 * text, reports the outcome and closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Insight.ViewModels;
using Insight.CFD;
using Insight.Common;
using System.Drawing;
using System.Windows.Controls.Primitives;

namespace Insight.UserInterface
{
    public partial class CopyToClipboardWindow:Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Ratio captured just before an edit, so the linked side follows the shape from before the
        /// change.
        /// </summary>
        private double currentAR;
        private double width = AppViewModel.Viewport.Width, height = AppViewModel.Viewport.Height;

        public double AspectRatio
        {
            get { return width / height; }
        }

        public double ImageWidthD
        {
            get
            {
                return width;
            }
            set
            {
                // Sizes below 1 are replaced by 1 through the setter itself, so linking and
                // notification still run. With 800 x 600 linked, setting 400 keeps 4:3 and makes
                // the height 300.
                if (value < 1)
                {
                    ImageWidthD = 1;
                    return;
                }

                currentAR = AspectRatio;
                width = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ImageWidthD");
                if (Linked)
                {
                    height = width / currentAR;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ImageHeightD");
                }
            }
        }

        public double ImageHeightD
        {
            get
            {
                return height;
            }
            set
            {
                if (value < 1)
                { 
                    ImageHeightD = 1;
                    return; 
                }

                currentAR = AspectRatio;
                height = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ImageHeightD");
                if (Linked)
                {
                    width = height * currentAR;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ImageWidthD");
                }
            }
        }

        private bool linked = true;
        public bool Linked
        {
            get { return linked; }
            set
            {
                linked = value;
                if (linked)
                {
                    width = height * AspectRatio;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ImageWidthD");
                }

            }
        }

        /// <summary>
        /// Rounded for the bitmap size, e.g. 799.6 gives 800.
        /// </summary>
        public int ImageWidth { get { return (int)Math.Round(width); } }
        public int ImageHeight { get { return (int)Math.Round(height); } }
        public bool WhiteBackground { get; set; }
        public bool ReturnValue { get; set; }

        internal CopyToClipboardWindow()
        {
            this.Owner = Application.Current.MainWindow;
            WhiteBackground = true;
            ReturnValue = false;
            InitializeComponent();
            // The product's icon path is appended to the application pack URI.
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new System.Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // For inFlux with a white background, white legend text would vanish, so a visible
                // white legend is drawn black for this copy and set back to white afterwards.
                bool swapLegendTextColorWB = false;
                if (InsightAppSetup.ThisProduct == Products.inFlux &&
                    WhiteBackground &&
                    CFDProject.CurrentCFDProject.Legend != null &&
                    CFDProject.CurrentCFDProject.Legend.Visible &&
                    CFDProject.CurrentCFDProject.Legend.TextColor == Color.White)
                { 
                    swapLegendTextColorWB = true;
                    CFDProject.CurrentCFDProject.Legend.TextColor = Color.Black;
                }

                AppViewModel.Viewport.CopyToClipboardRaster(new System.Drawing.Size(ImageWidth,ImageHeight), !WhiteBackground);

                if (swapLegendTextColorWB) CFDProject.CurrentCFDProject.Legend.TextColor = Color.White;

                InsightApp.NewPunchyNotificationWindow("Copy to Clipboard", "Image successfully copied to clipboard");
            }
            catch (Exception ex)
            {
                InsightApp.IssueError(ex.Message, "Copy to Clipboard Error");
            }
            // Close runs whether the copy succeeded or an error was reported.
            Close();
        }
    }
}
