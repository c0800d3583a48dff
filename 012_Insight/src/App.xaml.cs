using System;
using System.Windows;
using System.Windows.Controls;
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
            UserControl mainScreen;
            switch (InsightAppSetup.ThisProduct)
            {
                case Products.Detect3D:
                    Detect3D.Detect3DAppSetup.StartApp(e);
                    mainScreen = new Detect3D.UserInterface.Detect3DUI();
                    break;
                case Products.ifxSolve:
                    ifxSolve.ifxSolveAppSetup.StartApp(e);
                    mainScreen = new ifxSolve.UserInterface.ifxSolveUI();
                    break;
                default:
                    InFlux.CFDAppSetup.StartApp(e);
                    mainScreen = new InFlux.UserInterface.InfluxUI();
                    break;
            }

            MainWindow = new Window
            {
                Title = InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct],
                Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct])),
                Content = mainScreen
            };
            MainWindow.Show();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
    }
}
