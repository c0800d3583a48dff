using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Insight
{
    /// <summary>
    /// The program's start: the running product's setup starts with the command-line arguments,
    /// then a window shows that product's main screen. Dialogs that start-up opens do not end the
    /// program; closing the main window does.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            switch (InsightAppSetup.ThisProduct)
            {
                case Products.Detect3D:
                    Detect3D.Detect3DAppSetup.StartApp(e);
                    break;
                case Products.ifxSolve:
                    ifxSolve.ifxSolveAppSetup.StartApp(e);
                    break;
                case Products.Base:
                    Base.BaseAppSetup.StartApp(e);
                    break;
                default:
                    InFlux.CFDAppSetup.StartApp(e);
                    break;
            }

            // The main window exists before the screen: the inFlux and ifxSolve screens follow its
            // moves from their constructors.
            MainWindow = new Window
            {
                Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct],
                Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]))
            };

            switch (InsightAppSetup.ThisProduct)
            {
                case Products.Detect3D:
                    MainWindow.Content = new Detect3D.UserInterface.Detect3DUI();
                    break;
                case Products.ifxSolve:
                    MainWindow.Content = new ifxSolve.UserInterface.ifxSolveUI();
                    break;
                case Products.Base:
                    MainWindow.Content = new Base.UserInterface.BaseViewportHost();
                    break;
                default:
                    MainWindow.Content = new InFlux.UserInterface.InfluxUI();
                    break;
            }

            MainWindow.Show();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
    }
}
