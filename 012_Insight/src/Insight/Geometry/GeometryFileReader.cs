/*
 * Imports geometry files into the current project through a chain of background steps, and can
 * read several files one after another. ReadFile shows progress and picks a worker. Project files
 * are deserialized and their geometry is added directly. CAD and mesh formats go through reading,
 * a unit check, scaling, and then cropping and welding or simplifying, with each step started from
 * the previous step's completion handler. For a multi-file import, readers are linked through
 * Next: finalizing a reader that is not the last starts the next one, and the last reader
 * refreshes the viewport, resizes the canvases and raises GeometryFinalized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.ComponentModel;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using MoreLinq;

using Insight.Maths;
using Insight.CFD;
using Insight.Common.Units;

using Insight.UserInterface;
using Insight.Common;
using System.Threading.Tasks;
using Insight.ViewModels;
using System.Diagnostics;
using Insight.Geometry.Readers;

namespace Insight.Geometry
{
    /// <summary>
    /// This class handles reading geometric models
    /// </summary>
    internal class GeometryFileReader
    {
        #region FIELDS
        /// <summary>
        /// Raised once the imported geometry is complete. For project files this happens at once;
        /// for other formats it happens only after the last geometry's octree has finished
        /// building.
        /// </summary>
        internal event EventHandler GeometryFinalized;

        /// <summary>
        /// Unit system reported by the format reader; it is mapped to Units unless UnitOverride is
        /// set.
        /// </summary>
        private unitSystemType units;
        /// <summary>
        /// Set by a worker's DoWork and read by the completion handler to decide whether to show an
        /// error dialog.
        /// </summary>
        private Exception exception;
        /// <summary>
        /// Geometry taken from a deserialized project, held between the project worker's DoWork and
        /// its completion handler.
        /// </summary>
        private ObservableCollection<Geometry> loadedInsightGeometry;

        /// <summary>
        /// Reader message shown to the user after a single-file read; among the format paths, only
        /// the DGN path sets it.
        /// </summary>
        private string message = "";
        private string extension = "";
        private object lockObj = new object();

        /// <summary>
        /// Each completion handler starts the next worker, so the stages of one reader run one
        /// after another and never overlap.
        /// </summary>
        private readonly BackgroundWorker readWorker = new BackgroundWorker(),
                                          scalingWorker = new BackgroundWorker(),
                                          processWorker = new BackgroundWorker(),
                                          insightWorker = new BackgroundWorker();

        internal bool Result { get; private set; }
        internal string FilePath { get; private set; }
        internal List<LiteEntity> Entities { get; private set; }
        /// <summary>
        /// Drawing entities filled by the 2D AutoCAD path; they are added to the viewport and to
        /// the geometry alongside the meshes.
        /// </summary>
        internal List<Entity> OtherEntities { get; set; }
        /// <summary>
        /// Flattens the entities of all porous regions, or gives a new empty list when there are
        /// none, so callers can count or filter without null checks.
        /// </summary>
        internal List<Entity> PorousRegionEntities => (PorousRegions == null || PorousRegions.Count <= 0) ? new List<Entity>() : PorousRegions.SelectMany(p => p.Entities).ToList();
        internal bool UserConfirmedUnits { get; private set; }
        /// <summary>
        /// Taken from the units dialog in a multi-file import; when true, this reader passes its
        /// scale, chord error and crop settings to Next.
        /// </summary>
        internal bool UserConfirmedMultipleUnits { get; set; }
        /// <summary>
        /// When true, the units dialog is skipped and units, scale, chord error and crop settings
        /// are used as already set.
        /// </summary>
        internal bool UnitOverride { get; set; }
        internal bool IsMulti { get; set; }
        internal bool IsFirst { get; set; }
        internal bool IsLast { get; set; }
        internal bool Is2D { get; set; }
        internal bool ByParts { get; set; }
        internal int NumParts { get; set; }
        internal int ThisPart { get; set; }
        /// <summary>
        /// Position and TotalFiles only feed the "(n/m)" title of the notification window.
        /// </summary>
        internal int Position { get; set; }
        internal int TotalFiles { get; set; }
        /// <summary>
        /// Multiplier from file units to the standard unit, applied by Scale; set by CheckUnits or
        /// copied from the previous reader.
        /// </summary>
        internal double ScaleFactor { get; set; }
        /// <summary>
        /// Zero means the meshes are only welded; any other value is passed to the per-entity
        /// simplification.
        /// </summary>
        internal double ChordError { get; set; }
        internal double ChordErrorCalcTime { get; set; }
        internal List<Layer> Layers { get; set; }
        internal List<PorousRegion> PorousRegions { get; set; }
        internal LengthUnit Units { get; set; }
        internal bool ZoomFitWhenFinished { get; set; }

        internal bool Unitless => units == unitSystemType.unitless;

        /// <summary>
        /// Bounding box of the imported data. Among the format paths only DGN sets it while
        /// reading; otherwise CheckUnits computes it from the entities.
        /// </summary>
        internal Point3D BoxMin { get; set; }
        internal Point3D BoxMax { get; set; }
        internal bool CropGeometry { get; set; }
        internal LengthPoint3D CropPoint1 { get; set; }
        internal LengthPoint3D CropPoint2 { get; set; }
        /// <summary>
        /// Applied to all entities right after reading, before units are resolved or scaling
        /// happens.
        /// </summary>
        internal Transformation Transformation { get; set; }
        /// <summary>
        /// Next reader in a multi-file import. FinalizeReader starts it, and a null Next makes this
        /// reader act as the last.
        /// </summary>
        internal GeometryFileReader Next { get; set; }
        #endregion FIELDS

        #region CONSTRUCTORS

        /// <summary>
        /// Registers the stage handlers once; nothing is read until ReadFile is called. The
        /// extension is lowercased so the format switch and the project-extension test ignore case.
        /// </summary>
        internal GeometryFileReader(string path, bool isMulti = false, bool isFirst = false, bool isLast = false, int pos = 0, int totalFileCount = 0)
        {
            Result = false;
            FilePath = path;
            Entities = new List<LiteEntity>();
            OtherEntities = new List<Entity>();
            Layers = new List<Layer>();
            IsMulti = isMulti;
            IsFirst = isFirst;
            IsLast = isLast;
            TotalFiles = totalFileCount;
            Position = pos;
            extension = Path.GetExtension(FilePath).ToLower();
            readWorker.DoWork += ReadFile_DoWork;
            readWorker.RunWorkerCompleted += ReadFile_RunWorkerCompleted;
            scalingWorker.DoWork += Scaling_DoWork;
            scalingWorker.RunWorkerCompleted += Scaling_RunWorkerCompleted;
            processWorker.DoWork += UnitsKnown_DoWork;
            processWorker.RunWorkerCompleted += UnitsKnown_WorkCompleted;
            insightWorker.DoWork += insightWorker_DoWork;
            insightWorker.RunWorkerCompleted += insightWorker_RunWorkerCompleted;
        }
        #endregion CONSTRUCTORS

        #region PUBLIC METHODS

        #region FILE READ AND PREP

        /// <summary>
        /// Read the file.
        /// </summary>
        internal void ReadFile()
        {
            // A single file opens a fresh notification window and the first file of a batch opens
            // one with a counter. Later files reuse the window that is already open.
            if (!IsMulti)
                InsightApp.Current.NewNotificationWindow("Loading Geometry", "Reading " + Path.GetFileName(FilePath), null, false, true);
            else if (IsFirst)
                InsightApp.Current.NewNotificationWindow("Loading Geometry (" + Position + "/" + TotalFiles + ")", "Reading " + Path.GetFileName(FilePath), null, false, true);
            else
            {
                InsightApp.Current.NotificationWindow.UpdateTitle("Loading Geometry (" + Position + "/" + TotalFiles + ")");
                InsightApp.Current.NotificationWindow.UpdateText("Reading " + Path.GetFileName(FilePath));
            }


            // Project files skip unit checking, scaling and simplification, because their geometry
            // is loaded as saved.
            if (InsightProductSettings.ProductFileExtension.ContainsValue(extension))
            {
                this.insightWorker.RunWorkerAsync();
            }
            else
            {
                this.readWorker.RunWorkerAsync();
            }
        }

        private void insightWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Project newProject = null;
            if (InsightProductSettings.ProductFileExtension.ContainsValue(extension))
            {
                // Deserialization reports failure through the out exception rather than by
                // throwing.
                newProject = Project.DeserializeFromFile(FilePath, out exception);
            }
            else
            {
                exception = new Exception(String.Format("{0} not recognized as a Contoso Analytics product.", extension));
            }            

            // Success requires both that no exception was reported and that a project was
            // returned.
            Result = exception == null && newProject != null;

            if (Result)
            {
                loadedInsightGeometry = newProject.Geometry;

                foreach (Geometry ins in loadedInsightGeometry)
                {
                    // Regen runs here on the worker thread, so the completion handler only has to
                    // attach the results.
                    ins.Regen();
                }
            }
        }

        private void insightWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The reader counts as last when it is a single file, is flagged last, or has no
            // successor.
            bool last = !IsMulti || IsLast || Next == null;

            if (Result)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Adding Geometry to the project.");

                Project.Current.Geometry.AddRange(loadedInsightGeometry);

                AppViewModel.CurrentBase.FireGeometryChanged(null, null);

                InsightApp.Current.NotificationWindow.UpdateText("Finalizing...");

                // Entities are attached only after the geometry is in the project and the change
                // has been raised.
                foreach (Geometry ins in loadedInsightGeometry)
                {
                    ins.AddEntitiesAfterDeserialization();
                }

                if (last)
                    GeometryFinalized?.Invoke(this, new EventArgs());
            }

            // Also runs on failure, so a failed project file still hands over to the next reader
            // or closes the import.
            FinalizeReader();
            // The reader's field gets a new empty collection; the added geometries stay in the
            // project.
            loadedInsightGeometry = new ObservableCollection<Geometry>();
        }

        /// <summary>
        /// Reads one CAD or mesh file on the background thread. Each case builds a format reader,
        /// copies its result, entities, layers and unit system, and then remaps layers. Most cases
        /// break out early when the read fails. Any exception is captured in the exception field
        /// instead of propagating, so the completion handler can report it.
        /// </summary>
        private void ReadFile_DoWork(object sender, DoWorkEventArgs args)
        {
            try
            {
                extension = Path.GetExtension(FilePath).ToLower();

                switch (extension)
                {
                    case ".dgn":
                        // TeighaServices is initialised before the DGN and AutoCAD readers are
                        // created.
                        TeighaServices.EnsureInitialized();
                        DGNReader dgnReader = new DGNReader(FilePath);
                        dgnReader.Read(false);

                        Result = dgnReader.Result;
                        if (!Result)
                            break;

                        Entities = dgnReader.Entities.ToList();
                        Layers = dgnReader.Layers;
                        BoxMin = dgnReader.MinBoundingPoint;
                        BoxMax = dgnReader.MaxBoundingPoint;

                        if (!string.IsNullOrWhiteSpace(dgnReader.Message))
                            message = dgnReader.Message;

                        // DGN data is treated as unitless, so the units dialog decides the scale.
                        units = unitSystemType.unitless;
                        CreateAndSetLayers();
                        break;

                    case ".dwg":
                    case ".dxf":
                    case ".dwf":

                        TeighaServices.EnsureInitialized();
                        TeighaReader tr2;
                        // A 2D read keeps entities as drawing entities in OtherEntities; a 3D read
                        // produces meshes in Entities.
                        if (Is2D)
                            tr2 = new AutoCADReader2D(FilePath);
                        else
                            tr2 = new AutoCADReader(FilePath);
                        tr2.Read(false);

                        Result = tr2.Result;
                        if (!Result)
                            break;

                        if (Is2D)
                            OtherEntities = (tr2 as AutoCADReader2D).OtherEntities;
                        else
                            Entities = tr2.Entities.ToList();
                        Layers = tr2.Layers;
                        units = tr2.Units;
                        CreateAndSetLayers();
                        break;

                    case ".igs":
                    case ".iges":
                        var reader1 = new ReadIGES(FilePath);
                        reader1.DoWork();

                        Result = reader1.Result;
                        if (!Result)
                            break;

                        var importEntities1 = reader1.Entities.ToList();

                        // Blocks are expanded before conversion, so every entity reached through a
                        // block becomes its own mesh.
                        ExplodeBlocks(reader1.Blocks, ref importEntities1);

                        InsightMesh.ConvertToInsightMesh(importEntities1);

                        // Entries that are null after conversion are dropped before being wrapped
                        // as LiteEntity.
                        Entities = importEntities1.Where(e => e != null).Select(e => new LiteEntity(e as InsightMesh)).ToList();
                        Layers = reader1.Layers;
                        units = reader1.Units;
                        CreateAndSetLayers();

                        break;

                    case ".stp":
                    case ".step":
                        var asyncReader = new ReadSTEP(FilePath);
                        asyncReader.DoWork();

                        Result = asyncReader.Result;
                        if (!Result)
                            break;

                        var importEntities2 = asyncReader.Entities.ToList();

                        ExplodeBlocks(asyncReader.Blocks, ref importEntities2);

                        InsightMesh.ConvertToInsightMesh(importEntities2);

                        Entities = importEntities2.Where(e => e != null).Select(e => new LiteEntity(e as InsightMesh)).ToList();
                        Layers = asyncReader.Layers;
                        units = asyncReader.Units;
                        CreateAndSetLayers();

                        break;

                    case ".stl":
                        var stlReader = new STLReader(FilePath);
                        stlReader.Read(false);

                        Result = stlReader.Result;

                        // Material names are cleared on every read entity. STL and OBJ data is
                        // always treated as unitless, leaving the scale to the units dialog.
                        foreach (var e in stlReader.Entities)
                            e.MaterialName = null;

                        Entities = stlReader.Entities.ToList();
                        Layers = stlReader.Layers;
                        units = unitSystemType.unitless;
                        CreateAndSetLayers();

                        break;

                    case ".obj":
                        OBJReader objReader = new OBJReader(FilePath);
                        objReader.Read(false);

                        Result = objReader.Result;

                        foreach (var e in objReader.Entities)
                            e.MaterialName = null;

                        Entities = objReader.Entities.ToList();
                        Layers = objReader.Layers;
                        units = unitSystemType.unitless;
                        CreateAndSetLayers();
                        break;

                    case ".mcr":
                        MCRReader mReader = new MCRReader(FilePath, this);
                        mReader.Read(false);

                        Result = mReader.Result;
                        if (!Result)
                            break;

                        // Shared by reference with every nested MCR reader.
                        List<Layer> materialLayers = new List<Layer>();

                        // A non-empty file order means further MCR files are loaded instead of
                        // this file's own entities.
                        if (mReader.FileOrder != null && mReader.FileOrder.Count > 0)
                        {
                            RunMCRImporter(mReader.FileOrder, ref materialLayers);
                        }
                        else
                        {
                            Entities = mReader.Entities.ToList();
                            Layers = mReader.Layers;
                            PorousRegions = mReader.PorousRegions;
                        }

                        units = mReader.Units;

                        // Gives entity i the layer index i, so CreateAndSetLayers pairs each
                        // entity with the layer at the same position.
                        if (Entities.Count > 0)
                            for (int i = 0; i < Entities.Count; i++)
                                Entities[i].LayerIndex = i;
                            
                        CreateAndSetLayers();

                        break;

                    case ".kfx":
                        KFXReader kReader = new KFXReader(FilePath, this);
                        kReader.Read(false);
                        Result = kReader.Result;
                        if (!Result)
                            break;

                        Entities = kReader.Entities.ToList();
                        Layers = kReader.Layers;
                        PorousRegions = kReader.PorousRegions;
                        // KFX data is always taken to be in inches.
                        units = unitSystemType.unitInches;
                        CreateAndSetLayers();
                        break;

                    // An unknown extension fails with no exception, so the completion handler only
                    // closes the window and no error dialog appears.
                    default:
                        Result = false;
                        return;
                }

                // Meshes with no vertices are dropped. Drawing entities other than text are
                // regenerated with a 0.01 tolerance, and then null entries are removed.
                Entities.RemoveAll(e => e == null || e.Vertices == null || e.Vertices.Count == 0);
                OtherEntities.Where(e => e != null && !(e is devDept.Eyeshot.Entities.Text)).ToList().ForEach(e => e.Regen(0.01)); // Need to understand regen cost of text
                OtherEntities.RemoveAll(e => e == null);

                // An empty single file throws, so the catch below reports it. In a multi-file
                // import the reader just fails, so the remaining files still load.
                if (Entities.Count + OtherEntities.Count + PorousRegionEntities.Count == 0)
                {
                    if (!IsMulti)
                        throw new Exception("No valid entities were found in the file.");
                    else
                    {
                        Result = false;
                        return;
                    }
                }

                // Transform
                if (Transformation != null)
                {
                    foreach (LiteEntity e in Entities)
                        e.TransformBy(Transformation);
                    foreach (Entity e in OtherEntities)
                        e.TransformBy(Transformation);
                }

                // Maps the reader's unit system to a length unit that the units dialog starts
                // from; this is skipped when the settings come from a previous file.
                if (!UnitOverride) { Common.Units.Units.ConvertBetweenSystems(units, out LengthUnit declared); Units = declared; }
            }
            catch (Exception e)
            {
                // Stored for the completion handler, which shows it in an exception dialog.
                exception = e;
                Result = false;
            }
        }

        /// <summary>
        /// Loads the MCR files named in a file order, recursing into any file that lists its own
        /// order, and appends their entities, layers and porous regions to this reader. Paths are
        /// resolved against the directory of this reader's own file. Entries containing "instances"
        /// are skipped, and missing files or failed reads are ignored. For example, an order of
        /// "a.mcr", "instances.mcr", "b.mcr" loads only a and b.
        /// </summary>
        internal void RunMCRImporter(List<String> fileOrder, ref List<Layer> materialLayers)
        {
            if (fileOrder != null && fileOrder.Count > 0)
            {
                List<MCRReader> mReaders = new List<MCRReader>();
                for (int i = 0; i < fileOrder.Count; i++)
                {
                    if (fileOrder[i].Contains("instances"))
                        continue;
                    string filePath = System.IO.Directory.GetParent(FilePath).FullName + "\\" + fileOrder[i];
                    if (System.IO.File.Exists(filePath))
                    {
                        MCRReader mReader2 = new MCRReader(filePath, this);
                        // The same material layer list is given to every reader at every depth.
                        mReader2.materialLayers = materialLayers;
                        mReader2.Read(false);

                        if (mReader2.Result && mReader2.FileOrder != null && mReader2.FileOrder.Count > 0)
                        {
                            RunMCRImporter(mReader2.FileOrder, ref materialLayers);
                        }
                        else if (mReader2.Result)
                        {
                            if (mReader2.Entities.Count > 0)
                                Entities.AddRange(mReader2.Entities);
                            if (mReader2.Layers.Count > 0)
                                Layers.AddRange(mReader2.Layers);
                            if (mReader2.PorousRegions.Count > 0)
                            {
                                if (PorousRegions == null)
                                    PorousRegions = new List<PorousRegion>();
                                PorousRegions.AddRange(mReader2.PorousRegions);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces blocks with the entities they represent.
        /// </summary>
        internal void ExplodeBlocks(Dictionary<string, Block> blockDict, ref List<Entity> importEntities)
        {
            // Exploding can yield further block references from nested blocks, so passes repeat
            // until none remain; a block nested two levels deep takes two passes.
            while (importEntities.Any(e => e is BlockReference))
                ExplodeBlocksIteration(blockDict, ref importEntities);

            // compute in parallel
            Parallel.ForEach(importEntities, new ParallelOptions { MaxDegreeOfParallelism = 4 }, (Entity e) =>
            {
                // Regeneration runs on at most four threads with a 0.01 tolerance, and null
                // entries are skipped.
                if(e != null)
                    e.Regen(0.01);
            });
        }

        /// <summary>
        /// One expansion pass: it collects the exploded content of every block reference, then
        /// replaces all references with that content. A reference whose Explode throws contributes
        /// nothing but is still removed.
        /// </summary>
        private void ExplodeBlocksIteration(Dictionary<string, Block> blockDict, ref List<Entity> importEntities)
        {
            var newEntities = new List<Entity>();
            foreach (var b in importEntities)
            {
                if (b is BlockReference)
                {
                    try
                    {
                        newEntities.AddRange((b as BlockReference).Explode(blockDict));
                    }
                    catch (Exception) { }
                }
            }

            importEntities.RemoveAll(e => e is BlockReference);
            importEntities.AddRange(newEntities);
        }
        /// <summary>
        /// Runs on the UI thread after a read. An error brings up a dialog, or only closes the
        /// window for a single or last file. On success, units are resolved through the dialog
        /// unless overridden, and then scaling starts. A failed read still moves on to scaling,
        /// because each later stage checks Result and FinalizeReader still has to start the next
        /// file.
        /// </summary>
        private void ReadFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // After each read, the DWF importer is refreshed whenever TeighaServices is
            // initialised.
            if (Insight.Geometry.TeighaServices.IsInitialized)
                Insight.Geometry.TeighaServices.RefreshDWFImporter();
            if (!Result)
            {
                //Notify the user of the error, close the notification window
                if (exception != null)
                {
                    InsightApp.Current.NotificationWindow.HideWindowNow();
                    new ExceptionWindow(exception, false, "File reading failed with the following error.").ShowDialog();
                }
                else if (!IsMulti || IsLast)
                    InsightApp.Current.NotificationWindow.HideWindowNow();
            }
            else
            {
                // Reader messages are shown only for single files. The notification window is
                // closed before the information box and a new one is opened after it.
                if (!string.IsNullOrEmpty(message) && !IsMulti)
                {
                    if (InsightApp.Current.NotificationWindow != null)
                        InsightApp.Current.NotificationWindow.Close();
                    InsightApp.IssueInfo(message, "CAD Reader Message");
                    message = "";
                    InsightApp.Current.NewNotificationWindow("Loading Geometry", "Scaling...");
                }

                if (!UnitOverride)
                {
                    Common.Units.Units.ConvertBetweenSystems(units, out LengthUnit declared); Units = declared;
                    // A cancelled units dialog returns here, so scaling, adding and FinalizeReader
                    // do not run for this reader.
                    if (!CheckUnits()) // Also sets ChordError and scale factor
                        return;
                }
            }
            // The window may have been hidden by CheckUnits or by the error path, so it is
            // recreated when it is not loaded.
            if (InsightApp.Current.NotificationWindow == null || !InsightApp.Current.NotificationWindow.IsLoaded)
                InsightApp.Current.NewNotificationWindow("Loading Geometry", "Scaling...");
            else
                InsightApp.Current.NotificationWindow.UpdateText("Scaling...");

            InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
            scalingWorker.RunWorkerAsync();
        }

        private void Scaling_DoWork(object sender, DoWorkEventArgs args)
        {
            // Scaling is skipped for a failed read, but the completion handler still moves the
            // chain on.
            if (Result)
                Scale();
        }

        private void Scaling_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Always starts the processing stage, even after a failed read, so the chain reaches
            // FinalizeReader.
            processWorker.RunWorkerAsync();
        }

        /// <summary>
        /// For a successful 3D read, crops the meshes and then welds or simplifies them. In a
        /// multi-file import it also passes the confirmed settings to the next reader.
        /// </summary>
        private void UnitsKnown_DoWork(object sender, DoWorkEventArgs args)
        {
            if (!Is2D && Result)
            {
                if (CropGeometry)
                {
                    var msg = !IsMulti ? "Cropping..." : "Cropping " + Path.GetFileName(FilePath);

                    InsightApp.Current.NotificationWindow.UpdateText(msg);

                    Crop();
                    // Meshes left with no triangles after cropping are removed.
                    Entities.RemoveAll(e => e.Triangles.Count == 0);
                }

                string msg1 = ChordError == 0 ? "Welding" : "Simplifying";
                if(!IsMulti)
                    InsightApp.Current.NotificationWindow.UpdateText(msg1 + "...");
                else
                    InsightApp.Current.NotificationWindow.UpdateText(msg1 + " " + Path.GetFileName(FilePath));
                Simplify();
            }
            // Setting Next.UnitOverride makes the next reader skip the units dialog and reuse the
            // same scale, chord error and crop box.
            if (!Is2D && IsMulti)
            {
                if (UnitOverride || UserConfirmedMultipleUnits)
                {
                    if (Next != null)
                    {
                        Next.UnitOverride = true;
                        Next.ScaleFactor = this.ScaleFactor;
                        Next.ChordError = this.ChordError;
                        Next.CropGeometry = this.CropGeometry;
                        Next.CropPoint1 = this.CropPoint1;
                        Next.CropPoint2 = this.CropPoint2;
                    }
                }
            }
        }

        /// <summary>
        /// Converts the processed meshes, adds them and any drawing entities to the viewport,
        /// records them as one Geometry in the project, and then finalizes.
        /// </summary>
        private void UnitsKnown_WorkCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            bool last = !IsMulti || IsLast || Next == null;

            if (Result)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Adding Entities to the 3D window.");

                // Add meshes to the viewport
                var meshEntities = Entities.Select(e => e.ToInsightMesh()).ToList();
                // The LiteEntity list is released once the meshes have been built from it.
                Entities = null;
                AppViewModel.Viewport.AddRemoveEntities(meshEntities, true);
                AppViewModel.Viewport.AddRemoveEntities(OtherEntities, null, true);

                InsightApp.Current.NotificationWindow.UpdateText("Adding Geometry to the project.");

                // Do the bare minimum here before letting the garbage collector handle the loose ends. (the other entities list needs to be disposed for some reason)
                var geometry = new Geometry(meshEntities.Select(e => e as Entity).Concat(OtherEntities).ToList(), FilePath, Layers);
                geometry.ChordError = ChordError;
                geometry.ChordErrorCalcTime = ChordErrorCalcTime;

                // Each part of a split import gets "(Part i of n)" appended to its geometry name.
                if (ByParts)
                    geometry.Name += " (Part " + ThisPart + " of " + NumParts + ")";

                // Only the last reader subscribes, so GeometryFinalized fires once, after the last
                // geometry's octree is built.
                if (last)
                    geometry.OctreeComplete += geometry_OctreeComplete;

                Project.Current.Geometry.Add(geometry);

                AppViewModel.CurrentBase.FireGeometryChanged(null, null);

                InsightApp.Current.NotificationWindow.UpdateText("Finalizing...");
            }

            FinalizeReader();
        }

        /// <summary>
        /// Closes the import after the last reader, or otherwise starts the next reader; readers in
        /// a batch therefore run one at a time.
        /// </summary>
        private void FinalizeReader()
        {
            if (!IsMulti || IsLast || Next == null)
            {
                // The camera, the clipping planes and the optional zoom-to-fit are updated between
                // the two invalidation calls.
                AppViewModel.InvalidateViewport(true);

                AppViewModel.Viewport.Camera.UpdateLocation();
                AppViewModel.Viewport.Camera.UpdateMatrices();
                AppViewModel.Viewport.AdjustNearAndFarPlanes();
                if (ZoomFitWhenFinished)
                    AppViewModel.Viewport.ZoomFit();

                AppViewModel.InvalidateViewport(false);

                Project.Current.NotifyDisplayObjectsChanged(true);
                if (!Is2D)
                    Project.Current.NotifyGeometryChanged(null, forceUpdate: true);
                // Canvases are sized from the viewport's bounding box only after all the geometry
                // has been added.
                ResizeCanvases();

                InsightApp.Current.NotificationWindow.HideWindow("Geometry Import Complete.", true);
                AppViewModel.CurrentBase.FireGeometryLoaded(null, null);
            }
            else
            {
                Next.ReadFile();
            }
        }

        private void geometry_OctreeComplete(object sender, EventArgs e)
        {
            // The event is raised and the handler then unsubscribed, so a later octree rebuild of
            // the same geometry does not raise it again.
            GeometryFinalized?.Invoke(this, new EventArgs());
            (sender as Geometry).OctreeComplete -= new EventHandler(geometry_OctreeComplete);
        }

        /// <summary>
        /// Fits each canvas to the viewport bounding box, rounding down and up with a step of 5 and
        /// keeping each extent at least one step wide. Canvas 0 uses axes X and Y, canvas 1 uses Z
        /// and X, canvas 2 uses Y and Z, and any further canvas uses X and Y.
        /// </summary>
        private void ResizeCanvases()
        {
            Point3D bbMin = AppViewModel.Viewport.Entities.BoxMin, bbMax = AppViewModel.Viewport.Entities.BoxMax;
            double round = 5; // divisor for roundup and rounddown
            // Assumes in meters

            if (Project.Current.GeometryProject.Canvases.Count == 0)
                Project.Current.GeometryProject.AddDefaultCanvasses();

            for (int i = 0; i < Project.Current.GeometryProject.Canvases.Count; i++)
            {
                int ix = 0; int iy = 1;
                if (i == 1)
                {
                    ix = 2; iy = 0;
                }
                else if (i == 2)
                {
                    ix = 1; iy = 2;
                }

                Project.Current.GeometryProject.Canvases[i].XMin = Utilities.RoundDown(bbMin[ix], round);
                // Example: a box spanning X from -3 to 12 rounds to -5 and 15, giving XMin -5 and
                // XExtent 20. A flat box still gets an extent of 5.
                Project.Current.GeometryProject.Canvases[i].XExtent = Math.Max(Utilities.RoundUp(bbMax[ix], round) - Utilities.RoundDown(bbMin[ix], round), round);
                Project.Current.GeometryProject.Canvases[i].YMin = Utilities.RoundDown(bbMin[iy], round);
                Project.Current.GeometryProject.Canvases[i].YExtent = Math.Max(Utilities.RoundUp(bbMax[iy], round) - Utilities.RoundDown(bbMin[iy], round), round);

                // Maximum aspect ratio 3:1
                double maxAspectRatio = 3;
                // Caps the aspect ratio at 3:1 by growing the shorter side. An X extent of 30 and
                // a Y extent of 5 give a ratio of 6, so the Y extent becomes 10.
                if (Project.Current.GeometryProject.Canvases[i].XExtent / Project.Current.GeometryProject.Canvases[i].YExtent > maxAspectRatio)
                    Project.Current.GeometryProject.Canvases[i].YExtent = Utilities.RoundUp((Project.Current.GeometryProject.Canvases[i].XExtent / maxAspectRatio), 1);
                else if (Project.Current.GeometryProject.Canvases[i].YExtent / Project.Current.GeometryProject.Canvases[i].XExtent > maxAspectRatio)
                    Project.Current.GeometryProject.Canvases[i].XExtent = Utilities.RoundUp((Project.Current.GeometryProject.Canvases[i].YExtent / maxAspectRatio), 1);
            }
        }
        #endregion FILE READ AND PREP

        /// <summary>
        /// Total triangle count over all meshes; it feeds the units dialog and is the base of the
        /// simplification percentage.
        /// </summary>
        private int CountTriangles()
        {
            return Entities.Sum(e => e.Triangles.Count);
        }

        /// <summary>
        /// Shows the units dialog and copies the user's choices. Cancelling removes this file's
        /// layers from the viewport and sets Result to false. Confirming stores the units, chord
        /// error and crop settings and derives the scale factor. The method returns Result.
        /// </summary>
        private bool CheckUnits()
        {
            // Hide the window so it doesn't obscure SelectUnitsWindow
            InsightApp.Current.NotificationWindow.HideWindowNow();

            // Combines the vertex boxes of the meshes with the stored boxes of drawing and
            // porous-region entities; entities without a box are left out.
            if (BoxMin == null || BoxMax == null)
            {
                var entityBoundingBoxes = Entities.Select(e => new BoundingBox(e.Vertices)).ToList();

                entityBoundingBoxes.AddRange(OtherEntities.Where(e => e.BoxMin != null).Select(e => new BoundingBox(e.BoxMin, e.BoxMax)));
                entityBoundingBoxes.AddRange(PorousRegionEntities.Where(e => e.BoxMin != null).Select(e => new BoundingBox(e.BoxMin, e.BoxMax)));

                var overallBoundingBox = new BoundingBox(entityBoundingBoxes);

                BoxMin = overallBoundingBox.MinPoint;
                BoxMax = overallBoundingBox.MaxPoint;
            }

            // Get unit. Eyeshot reports units in meters, but the file unit might be different.

            int numTriangles = CountTriangles();

            var unitsWindow = new SelectUnitsWindow(BoxMin, BoxMax, numTriangles, IsMulti, Units, Is2D);

            unitsWindow.ShowDialog();

            System.Windows.Application.Current.MainWindow.Focus();
            System.Windows.Application.Current.MainWindow.Activate();

            if (unitsWindow.DialogResult == null || unitsWindow.DialogResult == false)
            {
                foreach (Layer l in Layers)
                {
                    AppViewModel.Viewport.Layers.Empty(l.Name);
                    AppViewModel.Viewport.Layers.Remove(l);
                }
                
                Result = false;
            }
            else
            {
                // Copy the user defined settings locally
                Units = unitsWindow.SelectedUnit;

                ChordError = unitsWindow.ChordError;

                CropGeometry = unitsWindow.PerformCropping;

                if (CropGeometry && unitsWindow.CropPoint1 != null && unitsWindow.CropPoint2 != null)
                {
                    CropPoint1 = new LengthPoint3D(unitsWindow.CropPoint1);
                    CropPoint2 = new LengthPoint3D(unitsWindow.CropPoint2);
                }

                if (IsMulti)
                    UserConfirmedMultipleUnits = unitsWindow.UnitOverrideConfirmed;

                // Unit known
                Result = true;
            }

            // ScaleFactor is one selected unit expressed in the standard unit, fixed at 1.0 for
            // meters.
            if (Result)
                ScaleFactor = Units == LengthUnit.meters ? 1.0 : Insight.Common.Units.Units.ConvertToStandard(1, Units);
            return Result;
        }

        /// <summary>
        /// When the factor is not 1, scales the meshes and scales the drawing entities about the
        /// origin, then regenerates drawing entities other than text.
        /// </summary>
        private void Scale()
        {
            if (ScaleFactor != 1.0)
            {
                Entities.ForEach(e => e.Scale(ScaleFactor));
                OtherEntities.ForEach(e => e.Scale(Point3D.Origin, ScaleFactor));
            }

            OtherEntities.Where(e => e != null && !(e is devDept.Eyeshot.Entities.Text)).ToList().ForEach(e => e.Regen(0.01)); // Need to understand regen cost of text
        }

        /// <summary>
        /// Progress state for Simplify, updated from TrianglesRemoved events on the UI thread.
        /// </summary>
        private double initialNumTriangles;
        private int removedTriangles;
        private double compression;
        private double currentCompression;
        /// <summary>
        /// Welds or simplifies every mesh on up to four threads, splitting very large meshes first
        /// so the work spreads across threads. The elapsed milliseconds are recorded in
        /// ChordErrorCalcTime.
        /// </summary>
        internal void Simplify()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            initialNumTriangles = CountTriangles();
            currentCompression = 0;
            InsightApp.Current.NotificationWindow.SetProgressBar(0, false);
            UpdateProgressBarForSimplification();

            // parts stays index-aligned with Entities, holding either the pieces of a split entity
            // or null, so the reconstruction loop can match the pieces back.
            var parts = new List<List<LiteEntity>>(Entities.Count);
            var allParts = new List<LiteEntity>(Entities.Count);
            int maxTriangles = 1000000;
            foreach (var ent in Entities)
            {
                if (ent.Triangles.Count > maxTriangles)
                {
                    // Each piece holds at most about a million triangles, so 2,500,000 triangles
                    // gives Ceiling(2.5) = 3 pieces. The original arrays are cleared because the
                    // pieces now hold the data.
                    var partArray = ent.Split((int)Math.Ceiling(ent.Triangles.Count / (double)maxTriangles));
                    ent.Vertices = null;
                    ent.Triangles = null;
                    parts.Add(partArray);
                    allParts.AddRange(partArray);
                }
                else
                {
                    parts.Add(null);
                    allParts.Add(ent);
                }
            }

            // A load-balancing partitioner, so threads take parts as they finish instead of
            // working through fixed ranges.
            var partitioner = Partitioner.Create(allParts, true);

            // Proxy thread to simplify entities from
            InsightApp.InUIThread(() =>
            {
                // Handlers are attached and removed on the UI thread, and the events they receive
                // marshal progress back to that thread.
                allParts.ForEach(e => e.TrianglesRemoved += entity_TrianglesRemoved);
            });

            // compute in parallel limiting the degree of concurrency
            Parallel.ForEach(partitioner, new ParallelOptions { MaxDegreeOfParallelism = 4 }, (e) =>
            {
                // If ChordError = 0 (No simplification) then run through the weld algorithm to remove duplicated points
                if (ChordError == 0)
                    e.Weld();
                else
                    try
                    {
                        // A piece whose simplification throws is left as it was.
                        e.Simplify(ChordError);
                    }
                    catch (Exception)
                    {
                    }
            });

            // Unlink event
            InsightApp.InUIThread(() =>
            {
                allParts.ForEach(e => { if (e != null) e.TrianglesRemoved -= entity_TrianglesRemoved; });
            });

            // Reconstruct entities
            for (int i = 0; i < Entities.Count; i++)
                if (parts[i] != null)
                {
                    // Split entities are rebuilt from their processed pieces; entities that were
                    // not split were processed in place.
                    Entities[i].Reconstruct(parts[i]);
                    parts[i] = null;
                }
            stopWatch.Stop();
            ChordErrorCalcTime = stopWatch.ElapsedMilliseconds;
            InsightApp.Current.NotificationWindow.ClearProgressBarText();
            InsightApp.Current.NotificationWindow.SetProgressBar(0, false);
        }

        /// <summary>
        /// Marshals progress to the UI thread, which is the only place removedTriangles changes, so
        /// updates do not race.
        /// </summary>
        private void entity_TrianglesRemoved(object sender, SimplificationEventArgs e)
        {
            InsightApp.InUIThread(() =>
            {
                UpdateProgressBarForSimplification(e.NumTrianglesRemoved);
            });
        }

        /// <summary>
        /// Updates the percentage of removed triangles, refreshing the display only after more than
        /// one point of progress or when called with zero. Example: with 200,000 triangles and
        /// 2,500 removed, compression is 1.25. That is more than 1 above the shown 0, so 1% and
        /// 197,500 remaining triangles are shown.
        /// </summary>
        private void UpdateProgressBarForSimplification(int decrement = 0)
        {
            removedTriangles += decrement;
            compression = 100.0 * removedTriangles / initialNumTriangles;
            if (compression - currentCompression > 1 || decrement == 0)
            {
                currentCompression = Math.Floor(compression);
                InsightApp.Current.NotificationWindow.UpdateProgressForSimplification((int)currentCompression, (int)(initialNumTriangles - removedTriangles));
            }
        }

        internal void Crop()
        {
            Parallel.ForEach(Entities, new ParallelOptions { MaxDegreeOfParallelism = 4 }, (e) =>
            {
                var dVect = 1e-6 * new Vector3D(1, 1, 1);
                if (CropPoint1 != null && CropPoint2 != null)
                {
                    var bBoxMin = Utilities.GetMinPoint(CropPoint1, CropPoint2);
                    var bBoxDif = Vector3D.Subtract(Utilities.GetMaxPoint(CropPoint1, CropPoint2), bBoxMin);
                    bBoxMin.X -= dVect.X; bBoxMin.Y -= dVect.Y; bBoxMin.Z -= dVect.Z;
                    bBoxDif.X += 2 * dVect.X; bBoxDif.Y += 2 * dVect.Y; bBoxDif.Z += 2 * dVect.Z;
                }
            });
        }

        #region HELPER METHODS

        /// <summary>
        /// Keeps only the layers used by some entity and renumbers entity layer indices to match.
        /// Then, on the UI thread, it makes the layer names unique in the viewport, appends the
        /// layers and points entity indices at the appended positions. Example: layers A, B and C
        /// with entities on 0 and 2 drops B and maps 2 to 1. If four viewport layers already exist,
        /// indices 0 and 1 then become 4 and 5.
        /// </summary>
        internal void CreateAndSetLayers()
        {
            if (Entities.Count + OtherEntities.Count == 0)
                return;

            if (Layers.Count > 0)
            {
                // layerRevIndices maps an old layer index to its new one, or to -1 for an unused
                // layer.
                int[] layerRevIndices = new int[Layers.Count];
                bool[] layersWithMesh = new bool[Layers.Count];
                int k = 0;
                foreach (var ent in Entities)
                    layersWithMesh[ent.LayerIndex] = true;
                foreach (var ent in OtherEntities)
                    layersWithMesh[ent.LayerIndex] = true;
                for (int i = 0; i < Layers.Count; i++)
                    if (layersWithMesh[i])
                    {
                        layerRevIndices[i] = k;
                        k++;
                    }
                    else
                        layerRevIndices[i] = -1;
                // Layers are removed from the end so earlier positions stay valid while deleting.
                for (int i = Layers.Count - 1; i >= 0; i--)
                    if (layerRevIndices[i] == -1)
                        Layers.RemoveAt(i);

                for (int i = 0; i < Entities.Count; i++)
                    Entities[i].LayerIndex = layerRevIndices[Entities[i].LayerIndex];
                for (int i = 0; i < OtherEntities.Count; i++)
                    OtherEntities[i].LayerIndex = layerRevIndices[OtherEntities[i].LayerIndex];
            }

            InsightApp.InUIThread(() =>
            {
                // A file with no layers gets one default layer, named uniquely against the
                // viewport's layers.
                if (Layers.Count == 0)
                {
                    var layer = new Layer("Default Layer", System.Drawing.Color.FromArgb(255, System.Drawing.Color.WhiteSmoke));
                    layer.Name = Utilities.MakeNameUnique(layer.Name, AppViewModel.Viewport.Layers.Select(l => l.Name).ToList(), true);
                    Layers.Add(layer);
                }

                foreach (var l in Layers)
                    l.Name = Utilities.MakeNameUnique(l.Name, AppViewModel.Viewport.Layers.Select(la => la.Name).ToList(), true);
                // The indices the new layers will take once appended after the existing viewport
                // layers.
                var oldLayerIndices = Utilities.IntegerList(AppViewModel.Viewport.Layers.Count, AppViewModel.Viewport.Layers.Count + Layers.Count - 1);
                AppViewModel.Viewport.Layers.AddRange(Layers);

                foreach (var e in Entities)
                    if (e.LayerIndex < oldLayerIndices.Count)
                        e.LayerIndex = oldLayerIndices[e.LayerIndex];
                foreach (var e in OtherEntities)
                    if (e.LayerIndex < oldLayerIndices.Count)
                        e.LayerIndex = oldLayerIndices[e.LayerIndex];
            });
        }

        #endregion HELPER METHODS

        #endregion PUBLIC METHODS
    }
}
