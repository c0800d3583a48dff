namespace Insight.CFD.UserInterface
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Insight.CFD.PostProcessing;
using Ookii.Dialogs.Wpf;

    /// <summary>
    /// Interaction logic for BatchImageOutput.xaml
    /// </summary>
    public partial class BatchImageOutput : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        ManualResetEvent visualUpdatedSignal = new ManualResetEvent(true);
        BackgroundWorker worker;

        string folderPath = "";
        public string FolderPath
        {
            get { return folderPath; }
            set
            {
                folderPath = value;
                PropertyChanged.RaiseFromUI(this, "FolderPath");
            }
        }
        
        string prefix = "";
        public string Prefix
        {
            get { return prefix; }
            set
            {
                prefix = value;
                PropertyChanged.RaiseFromUI(this, "Prefix");
            }
        }

        string suffix = "";
        public string Suffix
        {
            get { return suffix; }
            set
            {
                suffix = value;
                PropertyChanged.RaiseFromUI(this, "Suffix");
            }
        }

        /// <summary>
        /// With select-all checked, this returns every completed simulation regardless of the list
        /// selection. Otherwise it returns the selected list items, and items that are not wrappers
        /// become null.
        /// </summary>
        public List<CFDSimulationWrapper> SelectedSimulations
        {
            get
            {
                if (checkBox_SelectAll.IsChecked == true)
                    return CFDProject.CurrentCFDProject.AllCompletedSimulations.ToList();

                List<CFDSimulationWrapper> list = new List<CFDSimulationWrapper>();
                foreach (object o in listBoxSimulations.SelectedItems)
                    list.Add(o as CFDSimulationWrapper);

                return list;
            }
        }

        public List<CFDVisual> SelectedVisuals
        {
            get
            {
                List<CFDVisual> list = new List<CFDVisual>();
                foreach (object o in listBoxVisuals.SelectedItems)
                    list.Add(o as CFDVisual);

                return list;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchImageOutput" /> class.
        /// </summary>
        public BatchImageOutput()
        {
            // necessary for the Visible flag in the simulatons
            DataContext = this;
            // set owner and icon
            Owner = Application.Current.MainWindow;
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            InitializeComponent();
            worker = new BackgroundWorker();
            worker.DoWork += OutputImages;
            worker.RunWorkerCompleted += OutputWorkComplete;
        }

        /// <summary>
        /// Runs on the worker thread. Arguments are [simulations, visuals, include mesh]. A
        /// simulation is skipped with no image when the mesh is off and no selected visual accepts
        /// it.
        /// </summary>
        private void OutputImages(object sender, DoWorkEventArgs e)
        {
            object[] args = e.Argument as object[];
            List<CFDSimulationWrapper> simulations = args[0] as List<CFDSimulationWrapper>;
            List<CFDVisual> visuals = args[1] as List<CFDVisual>;
            bool showMesh = (bool)args[2];

            CFDSimulationWrapper wrapper;
            SimulationState state;
            bool lockState = false;
            bool visualsGenerated;

            List<bool> autoRegenValues = visuals.Select(v => v.AutoRegen).ToList();

            // Example: 4 simulations give 0.25, so the progress shows 25, 50, 75 and 100 with
            // labels "1/4" to "4/4".
            double increment = 1 / (double)simulations.Count;
            for (int i = 0; i < simulations.Count; i++)
            {
                wrapper = simulations[i];
                visualsGenerated = false;

                // if we ain't gotta show 'em, we ain't gotta load 'em.
                if ((!showMesh) && (!visuals.Any(v => v.WrapperIsValid(wrapper))))
                    continue;

                InsightApp.Current.NotificationWindow.UpdateText("Loading data for " + wrapper.SimulationName);
                InsightApp.Current.NotificationWindow.SetProgressBar((i + 1) * increment * 100, (i + 1).ToString() + "/" + simulations.Count.ToString());

                // store the current state so we can set back after
                state = wrapper.State;
                // awaken the sim for post processing
                if (!wrapper.IsAwake)
                    wrapper.SetState(SimulationState.AwakeForPost);
                // if the sim was already awake, we don't have to wait for a state change handler
                if (wrapper.IsAwake)
                {
                    // remember what lock state we were in
                    lockState = wrapper.LockState;
                    // Held true while visuals point at this wrapper; the previous value, read just
                    // above, is put back afterwards.
                    wrapper.LockState = true;

                    InsightApp.Current.NotificationWindow.UpdateText("Setting visuals for " + wrapper.SimulationName);
                    // show the mesh if need be
                    if (showMesh)
                        wrapper.OctreeVisible = true;

                    // activate compatible visuals and wait for them to notify that they're complete
                    foreach (CFDVisual v in visuals)
                    {
                        // Incompatible visuals are hidden so each image shows only visuals that
                        // apply to that simulation.
                        if (v.WrapperIsValid(wrapper))
                        {
                            // show the visual if it's off
                            if (!v.Visible)
                                v.Visible = true;

                            // if the visual shares this simulation...
                            visualUpdatedSignal.Reset();
                            // in case the visual involves longer subroutines that run after the Visible flag is set for the complete, we add this
                            // handler
                            v.RegenComplete += Visual_RegenComplete;
                            // AutoRegen is forced on so that assigning SimulationWrapper starts a
                            // regen, which then raises RegenComplete. The original values are
                            // restored by index after the loop.
                            v.AutoRegen = true;
                            // if the wrappers are the same, the visual won't regen. This is fairly unlikely, since we just activted it, but possible 
                            // if the state changed after forcefully awaking it
                            if (!Object.ReferenceEquals(v.SimulationWrapper, wrapper))
                            {
                                v.SimulationWrapper = wrapper;
                                // Blocks the worker until Visual_RegenComplete or the cancel
                                // handler sets the signal, so visuals are regenerated one at a
                                // time.
                                visualUpdatedSignal.WaitOne();
                            }
                        }
                        else
                        {
                            if (v.Visible)
                                v.Visible = false;
                        }
                    }
                    // Stays false when the simulation could not be awakened, so no image is
                    // written for it. Its state is still restored.
                    visualsGenerated = true;
                    // return the lock state
                    wrapper.LockState = lockState;
                }

                // return the sim to it's original state
                if (state == SimulationState.Sleep)
                    wrapper.SetState(state);
                else if (state == SimulationState.Archive)
                    wrapper.ArchiveWithoutSaving();

                // if cancel was selected, don't do any more work
                if (cancel)
                    break;

                InsightApp.PauseThreadAndPerformUIAction(() =>
                {
                    if (visualsGenerated)
                    {
                        // Example: prefix "A_", name "Run 1/2", suffix "_v" gives "A_Run
                        // 1/2_v.png", written as "A_Run 1_2_v.png". Simulations whose names clean
                        // to the same text write to the same path.
                        string filename = Prefix + wrapper.SimulationName + Suffix + ".png";
                        foreach (char invalid in Path.GetInvalidFileNameChars())
                            filename = filename.Replace(invalid, '_');

                        string fullpath = Path.Combine(FolderPath, filename);
                        // The viewport is invalidated before the raster write so the file reflects
                        // the visuals just set.
                        Insight.ViewModels.AppViewModel.InvalidateViewport();
                        InFlux.ViewModels.AppViewModel.Viewport.WriteToFileRaster(1, fullpath, ImageFormat.Png, true, true);

                        // The mesh is hidden again after the capture so the next image shows only
                        // its own mesh.
                        if (showMesh)
                            wrapper.OctreeVisible = false;
                    }
                });
            }

            // reset the autoregen setting just in case something missed it
            for (int i = 0; i < visuals.Count; i++)
                visuals[i].AutoRegen = autoRegenValues[i];
        }

        private void Visual_RegenComplete(object sender, EventArgs e)
        {
            visualUpdatedSignal.Set();
        }

        /// <summary>
        /// Written by UI handlers and read by the worker only after a simulation's state is
        /// restored. A cancelled simulation is returned to its state, but its image is not written.
        /// </summary>
        bool cancel;

        private void OutputWorkComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            cancel = false;
            // remove event handler in case cancel was called
            SelectedVisuals.ForEach(v => v.RegenComplete -= Visual_RegenComplete);
            InsightApp.Current.NotificationWindow.HideWindow("Batch Image Output Complete", true, 1);
            InsightApp.Current.NotificationWindow.CancelButtonClick -= BactchOutputCancel_Click;
        }

        /// <summary>
        /// Every project visual is switched to match the selection before the worker starts, so
        /// only selected visuals appear in the images.
        /// </summary>
        private void OutputWorkPreamble()
        {
            cancel = false;
            // activate the selected visuals only
            List<CFDVisual> sv = SelectedVisuals;
            foreach (CFDVisual v in CFDProject.CurrentCFDProject.AllCFDVisuals)
            {
                if (sv.Contains(v))
                {
                    if (!v.Visible)
                        v.Visible = true;
                }
                else
                {
                    if (v.Visible)
                        v.Visible = false;
                }
            }
            sv.ForEach(v => v.RegenComplete += Visual_RegenComplete);
            // turn off all visible meshes if the mesh is included, so each image only shows its own
            if (checkBox_IncludeMesh.IsChecked == true)
            {
                foreach (CFDSimulationWrapper w in SelectedSimulations)
                {
                    if (w.OctreeVisible)
                        w.OctreeVisible = false;
                }
            }
            // show the notification window
            InsightApp.Current.NewNotificationWindow("Batch Image Output", "Starting Output...", this, indeterminateProgressBar: false);
            // Removed again in OutputWorkComplete.
            InsightApp.Current.NotificationWindow.CancelButtonClick += BactchOutputCancel_Click;
        }

        private void selectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog()
            {
                Description = "Select Output Folder",
                UseDescriptionForTitle = true,
                ShowNewFolderButton = true,
                RootFolder = Environment.SpecialFolder.Recent,
            };

            if (dialog.ShowDialog() == true)
                FolderPath = dialog.SelectedPath;
        }

        private void batchOutput_Click(object sender, RoutedEventArgs e)
        {
            // check to see that folder is selected
            if (String.IsNullOrEmpty(FolderPath))
            {
                InsightApp.IssueInfo("Please select an output folder.", "Batch Output");
                return;
            }

            if (!Directory.Exists(FolderPath))
            {
                InsightApp.IssueError("The selected folder does not exist.", "Batch Output");
                return;
            }

            // check to see if simulations are selected
            List<CFDSimulationWrapper> list = SelectedSimulations;
            if (list == null || list.Count == 0)
            {
                InsightApp.IssueInfo("Please select some simulations.", "Batch Output");
                return;
            }

            // check to see if visuals are selected
            List<CFDVisual> visuals = SelectedVisuals;
            // The mesh alone is enough to produce images, so an empty visual list is accepted when
            // it is included.
            if ((visuals == null || visuals.Count == 0) && checkBox_IncludeMesh.IsChecked == false)
            {
                InsightApp.IssueInfo("Please select some visuals to include in the output.", "Batch Output");
                return;
            }

            // ask if they wish to proceed if prefix and suffix are empty
            if (String.IsNullOrEmpty(Prefix) && String.IsNullOrEmpty(Suffix) && InsightApp.IssueYesNoQuestion("There is no prefix or suffix - is this intended?", "Batch Output") != MessageBoxResult.Yes)
                return;
            
            OutputWorkPreamble();

            // start the process on a background thread
            worker.RunWorkerAsync(new object[] { SelectedSimulations, SelectedVisuals, checkBox_IncludeMesh.IsChecked == true });
        }

        private void BactchOutputCancel_Click(object sender, EventArgs e)
        {
            InsightApp.Current.NotificationWindow.UpdateText("Cancelling...");
            cancel = true;
            // Releases a worker blocked in WaitOne, so the cancel takes effect at the end of the
            // current simulation.
            visualUpdatedSignal.Set();
        }

        private void Batchoutput_Closing(object sender, CancelEventArgs e)
        {
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }
    }
}
