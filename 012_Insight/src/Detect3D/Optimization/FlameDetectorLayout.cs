/*
 * Runs a genetic-algorithm problem that places flame detectors in a fire zone. Each individual
 * holds one gene triple per detector: a location, an azimuth and a declination, each either an
 * index into the settings' value sets or a custom value. Fitness comes from turning genes into
 * detectors, computing each detector's per-point visibility and caching it across generations,
 * counting how many detectors see each zone point, and scoring that coverage against the target.
 * When the detector count is automated, the score also weighs how the layout does after losing its
 * least useful detector, and after each generation the code tries to drop one detector from every
 * individual or else add one. It also keeps per-generation best coverage and detector counts, a
 * ranked list of saved layouts and a newest-first log for the UI, and remaps genes to the nearest
 * new values when a value set changes.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using Detect3D.FireMapping;
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Optimization;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Media;
using System.ComponentModel;

namespace Detect3D.Optimization
{
    [Serializable]
    public class FlameDetectorLayout : OptimizationProblem, INotifyPropertyChanged, IDeserializationCallback
    {
        /// <summary>
        /// Parallel loops here use about three quarters of the logical processors, rounded by
        /// Math.Round's default to-even rule: 8 processors give 6, 6 give 4 because 4.5 rounds down
        /// to even, and a single processor gives 1.
        /// </summary>
        private static ParallelOptions pOptions = new ParallelOptions() { MaxDegreeOfParallelism = (int)Math.Round(Environment.ProcessorCount * 0.75) };
        /// <summary>
        /// Gene Description texts. ValidateMutation compares a gene's Description with the Location
        /// entry to decide whether placement limits apply, so these texts must match the ones given
        /// to each Gene when it is created.
        /// </summary>
        internal static Dictionary<GeneType, string> GeneTypeStrings = new Dictionary<GeneType, string>(3)
        {
            { GeneType.Location, "Location" },
            { GeneType.Azimuth, "Azimuth" },
            { GeneType.Declination, "Declination" }
        };

        /// <summary>
        /// Not serialized, so after loading FireZone must be assigned before
        /// PostDeserializationActions, which reads it through SetCoverageAssociations whenever a
        /// stored coverage set is present.
        /// </summary>
        [NonSerialized]
        private CommonZone fireZone;
        /// <summary>
        /// Passed unchanged to every statistics call in GetCoverageSetFromData.
        /// </summary>
        private int dp = 4;
        /// <summary>
        /// Upper bound on how many cached detectors GenerationComplete keeps after dropping stale
        /// ones.
        /// </summary>
        private int knownSizeLimit = 300;
        /// <summary>
        /// Serializes writes to a cached detector's LastUsed generation, which
        /// CalculateFlameDetector makes from parallel loops.
        /// </summary>
        [NonSerialized]
        private object writeToKnownLock = new object();
        /// <summary>
        /// Cache of detectors whose visibility data has already been computed.
        /// CalculateFlameDetector searches it by equality, and a hit reuses the stored data instead
        /// of recomputing visibility; GenerationComplete prunes it by last-used generation.
        /// </summary>
        [NonSerialized]
        private ConcurrentQueue<CompressedFlameDetector> knownDetectors = new ConcurrentQueue<CompressedFlameDetector>();
        /// <summary>
        /// CalcGroupFitness uses this to find, for each freshly decoded detector, the computed
        /// detector whose visibility data it takes; if no computed detector matches, First throws.
        /// </summary>
        [NonSerialized]
        private FlameDetectorBasicComparer basicComparer = new FlameDetectorBasicComparer();

        /// <summary>
        /// Individuals that TestForDetectorDecrease has already tried without finding a removable
        /// detector, compared by genes, so later generations skip them; created with a size of 50.
        /// </summary>
        [NonSerialized]
        private FixedSizedQueue<Individual> individualsCalculatedForDecrease = new FixedSizedQueue<Individual>(50);

        /// <summary>
        /// Treats individuals as equal when their genes match; used for saved-layout membership,
        /// the decrease memory and spotting copies of the individual being reduced.
        /// </summary>
        [NonSerialized]
        private IndividualGenesEqualityComparer individualsComparer = new IndividualGenesEqualityComparer();

        private int currentDetectorCount;
        private bool autoExpandLogEntries;


        internal CommonZone FireZone
        {
            get
            {
                return fireZone;
            }
            set
            {
                fireZone = value;
            }
        }

        /// <summary>
        /// Number of gene triples decoded into detectors. Setting it also overwrites
        /// BestDetectorCount and raises change notices for both, so every change to the count
        /// reaches the UI.
        /// </summary>
        internal int CurrentDetectorCount
        {
            get
            {
                return currentDetectorCount;
            }
            set
            {
                currentDetectorCount = value;
                BestDetectorCount = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "BestDetectorCount");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "CurrentDetectorCount");
            }
        }

        public FlameDetectorLayoutSettings Settings { get; set; }

        /// <summary>
        /// Coverage of BestCoverageIndividual, replaced in RecordCustomStatistics and cleared by
        /// Reset and ForgetBest.
        /// </summary>
        internal CoverageSet BestCoverage { get; set; }

        /// <summary>
        /// One entry per RecordCustomStatistics call, kept in step with BestDetectorCountRecord;
        /// TestForDetectorIncrease compares the last entry with the one at Count − 5.
        /// </summary>
        internal List<CoverageSet> BestCoverageRecord { get; set; }

        internal Individual BestCoverageIndividual { get; set; }

        public int BestDetectorCount { get; set; }

        public List<int> BestDetectorCountRecord { get; set; }

        public ObservableCollection<LogEntry> Log { get; set; }

        /// <summary>
        /// Setting this also expands or collapses every existing log entry; AddLogEntry applies the
        /// current value to new entries.
        /// </summary>
        public bool AutoExpandLogEntries
        {
            get
            {
                return autoExpandLogEntries;
            }
            set
            {
                autoExpandLogEntries = value;
                if (Log != null)
                {
                    foreach (LogEntry entry in Log)
                    {
                        entry.IsExpanded = value;
                    }
                }
            }
        }

        /// <summary>
        /// The event's backing field is not serialized, so subscribers are not written out with the
        /// layout and must be attached again after loading.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Builds default settings from the zone alone and passes no host, so no algorithm events
        /// are hooked up.
        /// </summary>
        internal FlameDetectorLayout(
            CommonZone firezone
            ) : this(null, new FlameDetectorLayoutSettings(firezone), firezone)
        {
        }


        internal FlameDetectorLayout(
            GeneticAlgorithm host,
            FlameDetectorLayoutSettings settings,
            CommonZone firezone
            )
        {
            // Setting the count through the property also sets BestDetectorCount to the same
            // initial value.
            CurrentDetectorCount = settings.InitialDetectorCount;
            FireZone = firezone;
            HostGA = host;
            Settings = settings;
            BestCoverageRecord = new List<CoverageSet>();
            BestDetectorCountRecord = new List<int>();
            Log = new ObservableCollection<LogEntry>();
            // Event hooks are attached only when a host algorithm is given;
            // PostDeserializationActions also calls HookUpEvents for loaded layouts.
            if (host != null)
            {
                HookUpEvents();
            }
        }

        /// <summary>
        /// Builds a new individual with max(CurrentDetectorCount, initial layout size) gene
        /// triples, so every initial detector gets a slot. For example, with 3 initial detectors
        /// under FreezeLocations and a current count of 5, slots 0–2 take their locations from the
        /// initial layout with fresh angle genes, and slots 3–4 are added by AddDetectorTo.
        /// </summary>
        internal override Individual CreateNewIndividual(Population host)
        {
            Individual individual = new Individual(host);
            int numDetectors = Math.Max(CurrentDetectorCount, Settings.InitialLayout.Count);
            for (int i = 0; i < numDetectors; i++)
            {
                // Under Ignore, or past the end of the initial layout, the detector is added like
                // any new one, so its location is chosen among positions that still respect the
                // placement limits given the detectors added so far.
                if (i >= Settings.InitialLayout.Count || Settings.InitialLayoutOption == InitialLayoutOptions.Ignore)
                {
                    AddDetectorTo(individual);
                }
                else if (Settings.InitialLayoutOption == InitialLayoutOptions.FreezeLocations)
                {
                    // The initial detector's origin goes into the location gene itself; its
                    // azimuth and declination genes get the last set index, as for a new detector.
                    individual.Genes.Add(new Gene(individual, Settings.InitialLayout[i].Origin, GeneTypeStrings[GeneType.Location]));
                    individual.Genes.Add(new Gene(individual, Settings.AzimuthValues.Count - 1, GeneTypeStrings[GeneType.Azimuth], true));
                    individual.Genes.Add(new Gene(individual, Settings.DeclinationValues.Count - 1, GeneTypeStrings[GeneType.Declination], true));
                }
                else if (Settings.InitialLayoutOption == InitialLayoutOptions.FreezeAnglesAndLocations)
                {
                    // All three genes carry the initial detector's own values; the angles are
                    // display degrees, which ApplyDetectorProperties converts to radians when it
                    // reads them as custom doubles.
                    individual.Genes.Add(new Gene(individual, Settings.InitialLayout[i].Origin, GeneTypeStrings[GeneType.Location]));
                    individual.Genes.Add(new Gene(individual, Settings.InitialLayout[i].DisplayAzimuthInDegrees, GeneTypeStrings[GeneType.Azimuth]));
                    individual.Genes.Add(new Gene(individual, Settings.InitialLayout[i].DisplayDeclinationInDegrees, GeneTypeStrings[GeneType.Declination]));
                }
            }
            return individual;
        }

        /// <summary>
        /// Rebuilds genes from a concrete detector list, as after a detector is removed, snapping
        /// each detector to the nearest allowed value so the result is a valid individual again.
        /// Detectors in slots covered by a non-ignored initial layout keep that layout's location,
        /// and under FreezeAnglesAndLocations its angles too.
        /// </summary>
        internal Individual CreateNewIndividual(
            Population host,
            List<FlameDetector> layout
            )
        {
            Individual individual = new Individual(host);

            for (int i = 0; i < layout.Count; i++)
            {
                if (Settings.InitialLayoutOption != InitialLayoutOptions.Ignore && i < Settings.InitialLayout.Count)
                {
                    individual.Genes.Add(new Gene(individual, Settings.InitialLayout[i].Origin, GeneTypeStrings[GeneType.Location]));
                }
                else
                {
                    // Decoded detectors were nudged by their location's AutoNudge, so the match is
                    // the location whose distance minus AutoNudge is closest to zero. A detector
                    // 0.5 from a point with AutoNudge 0.5 scores 0 and snaps back to it. On equal
                    // scores Aggregate keeps the later location.
                    Location closest = Settings.AllLocationValues.Aggregate((x, y) => Math.Abs(x.LocationPoint.DistanceTo(layout[i].Origin) - x.AutoNudge) < Math.Abs(y.LocationPoint.DistanceTo(layout[i].Origin) - y.AutoNudge) ? x : y);
                    individual.Genes.Add(new Gene(individual, Settings.AllLocationValues.IndexOf(closest), Settings.AllLocationValues.Count - 1, GeneTypeStrings[GeneType.Location], true));
                }

                if (Settings.InitialLayoutOption == InitialLayoutOptions.FreezeAnglesAndLocations && i < Settings.InitialLayout.Count)
                {
                    individual.Genes.Add(new Gene(individual, Settings.InitialLayout[i].DisplayAzimuthInDegrees, GeneTypeStrings[GeneType.Azimuth]));
                    individual.Genes.Add(new Gene(individual, Settings.InitialLayout[i].DisplayDeclinationInDegrees, GeneTypeStrings[GeneType.Declination]));
                }
                else
                {
                    // Set azimuths are converted to detector radians the same way
                    // ApplyDetectorProperties does before comparing, so the snap works in either
                    // azimuth system; declinations are plain degrees turned into radians.
                    double closestAzimuth = Settings.AzimuthValues.Aggregate((x, y) => Math.Abs(layout[i].Azimuth - AzimuthValueToDetectorRadians(x)) < Math.Abs(layout[i].Azimuth - AzimuthValueToDetectorRadians(y)) ? x : y);
                    double closestDeclination = Settings.DeclinationValues.Aggregate((x, y) => Math.Abs(layout[i].Declination - x.deg2rad()) < Math.Abs(layout[i].Declination - y.deg2rad()) ? x : y);
                    individual.Genes.Add(new Gene(individual, Settings.AzimuthValues.IndexOf(closestAzimuth), Settings.AzimuthValues.Count - 1, GeneTypeStrings[GeneType.Azimuth], true));
                    individual.Genes.Add(new Gene(individual, Settings.DeclinationValues.IndexOf(closestDeclination), Settings.DeclinationValues.Count - 1, GeneTypeStrings[GeneType.Declination], true));
                }
            }

            return individual;
        }

        /// <summary>
        /// Converts a set azimuth in degrees to detector radians. Under ClockwiseFromY the value is
        /// first mapped with 90 − azimuth and limited to one positive cycle: 0 becomes 90, and 120
        /// gives −30 before the limiting call.
        /// </summary>
        private double AzimuthValueToDetectorRadians(double azimuth)
        {
            if (Project.Current.ProjectSettings.AzimuthSystem == AzimuthSystem.ClockwiseFromY)
            {
                azimuth = (90 - azimuth).LimitAngleToPositiveSingleCycle();
            }
            return azimuth.deg2rad();
        }

        /// <summary>
        /// Detects gene bounds that no longer match the sizes of the location, azimuth and
        /// declination sets, judging only each individual's first triple. When update is true it
        /// then rewrites every mismatched bound across the first CurrentDetectorCount triples. It
        /// returns false whenever a mismatch was found, including when the genes have just been
        /// updated.
        /// </summary>
        internal override bool CheckGenes(bool update = true)
        {
            bool success = true;
            foreach (Population population in HostGA.Populations)
            {
                foreach (Individual individual in population.Individuals)
                {
                    if (individual.Genes[0].MaxValue != Settings.AllLocationValues.Count - 1
                        || individual.Genes[1].MaxValue != Settings.AzimuthValues.Count - 1
                        || individual.Genes[2].MaxValue != Settings.DeclinationValues.Count - 1)
                    {
                        success = false;
                        break;
                    }
                }

                if (!success)
                {
                    break;
                }
            }

            if (!success & update)
            {
                foreach (Population population in HostGA.Populations)
                {
                    foreach (Individual individual in population.Individuals)
                    {
                        for (int i = 0; i < CurrentDetectorCount; i++)
                        {
                            // Genes are stored as consecutive triples, so detector 2 uses genes 6,
                            // 7 and 8.
                            int locationGeneIndex = i * 3;
                            int azimuthGeneIndex = locationGeneIndex + 1;
                            int declinationGeneIndex = azimuthGeneIndex + 1;
                            if(individual.Genes[locationGeneIndex].MaxValue != Settings.AllLocationValues.Count - 1)
                            {
                                ReplaceGene(individual.Genes[locationGeneIndex], Settings.AllLocationValues.Count - 1);
                            }
                            if (individual.Genes[azimuthGeneIndex].MaxValue != Settings.AzimuthValues.Count - 1)
                            {
                                ReplaceGene(individual.Genes[azimuthGeneIndex], Settings.AzimuthValues.Count - 1);
                            }
                            if (individual.Genes[declinationGeneIndex].MaxValue != Settings.DeclinationValues.Count - 1)
                            {
                                ReplaceGene(individual.Genes[declinationGeneIndex], Settings.DeclinationValues.Count - 1);
                            }
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Scores one individual: decodes its detectors, fills their visibility in parallel, counts
        /// coverage and stores the coverage set on Tag for later statistics. The blended value from
        /// CalcOverallFitness is returned; Fitness itself is not set here.
        /// </summary>
        internal override double CalcFitness(Individual individual)
        {
            List<FlameDetector> layout = GetDetectorsFrom(individual);
            Parallel.For(0, layout.Count, pOptions, i =>
            {
                CalculateFlameDetector(layout[i]);
            });

            Dictionary<double, sbyte[]> numVisibleForEachPoint;
            CoverageSet coverageSet = GetAllCoverageData(layout, out numVisibleForEachPoint);

            individual.Tag = coverageSet;

            double fitnessComplete = GetFitnessFromCoverage(coverageSet);

            double fitnessOneRemoved = CalcMaxFitnessOneRemoved(numVisibleForEachPoint, coverageSet, layout);

            return CalcOverallFitness(fitnessComplete, fitnessOneRemoved);
        }

        /// <summary>
        /// Scores a whole population in two parallel passes. The first computes visibility once for
        /// each distinct detector across all individuals, reporting progress 0 to 80. The second
        /// decodes each individual again, borrows that visibility data and fills Fitness and Tag,
        /// reporting 80 to 100. Fitness is zeroed first, so a stop requested during the first pass
        /// leaves every individual at 0.
        /// </summary>
        internal override void CalcGroupFitness(Population population)
        {
            double currentProgress;
            HostGA.FireTaskUpdate("Calculating detector FOVs...", 0);
            List<Individual> individuals = population.Individuals;
            individuals.ForEach(i => i.Fitness = 0);
            // Distinct merges detectors that compare equal, so a position and orientation shared
            // by many individuals is computed only once.
            List<FlameDetector> detectors = GetDetectorsFrom(individuals).Distinct().ToList();
            object lockObject = new object();
            double numIndividualsInv = 1.0 / individuals.Count;
            double numDetectorsInv = 1.0 / detectors.Count;
            HostGA.FireTaskUpdate("Calculating detector FOVs...", 0);
            int count = 0;
            double progress = 0;
            Parallel.For(0, detectors.Count, pOptions, (int i, ParallelLoopState loopState) =>
            {
                CalculateFlameDetector(detectors[i]);

                lock (lockObject)
                {
                    count++;
                    currentProgress = 80 * count * numDetectorsInv;
                    // Progress is reported only after it has advanced by at least one point: with
                    // 200 detectors each adds 0.4, so an update fires about every third detector.
                    if (currentProgress - progress >= 1)
                    {
                        progress = currentProgress;
                        HostGA.FireTaskUpdate("Calculating detector FOVs...", progress);
                    }
                }

                // Break stops further iterations from starting; the check after the loop then
                // leaves before any scoring.
                if (HostGA.StopImmediately) { loopState.Break(); }
            });
            if (HostGA.StopImmediately) { return; }

            count = 0;
            Parallel.For(0, individuals.Count, pOptions, (int i, ParallelLoopState loopState) =>
            {
                // Decoding creates new detector objects, so each one takes the visibility data of
                // its matching computed detector instead of recomputing it.
                List<FlameDetector> layout = GetDetectorsFrom(individuals[i]);
                foreach (FlameDetector detector in layout)
                {
                    detector.CustomData = detectors.First(k => basicComparer.Equals(detector, k)).CustomData;
                }

                Dictionary<double, sbyte[]> numVisibleForEachPoint;
                CoverageSet coverageSet = GetAllCoverageData(layout, out numVisibleForEachPoint);

                individuals[i].Fitness = GetFitnessFromCoverage(coverageSet);
                individuals[i].Tag = coverageSet;

                // Fitness first holds the plain coverage score and is then replaced by its blend
                // with the one-removed score.
                double fitnessComplete = individuals[i].Fitness;

                double fitnessOneRemoved = CalcMaxFitnessOneRemoved(numVisibleForEachPoint, coverageSet, layout);

                individuals[i].Fitness = CalcOverallFitness(fitnessComplete, fitnessOneRemoved);

                lock (lockObject)
                {
                    count++;
                    currentProgress = 80 + 20 * count * numIndividualsInv;
                    if (currentProgress - progress >= 1)
                    {
                        progress = currentProgress;
                        HostGA.FireTaskUpdate("Calculating fitness...", progress);
                    }
                }

                if (HostGA.StopImmediately) { loopState.Break(); }
            });

            HostGA.FireTaskUpdate("Fitness complete", 0);
        }

        internal override void Decode(Individual individual)
        {
        }

        internal override void GenerationBegin()
        {
        }

        internal override void GenerationComplete()
        {
            bool decreased = false;

            // Only the first population is adjusted for detector count and used for saved layouts.
            Population population = HostGA.Populations[0];

            // Keeps only cached detectors used in this or the previous generation: at generation
            // 10, an entry last used at 9 stays and one last used at 8 is dropped. Past the
            // 300-entry limit, the entries nearest the end of the queue, the most recently added,
            // are removed.
            List<CompressedFlameDetector> queueList = knownDetectors.Where(d => HostGA.CurrentGeneration - d.LastUsed < 2).ToList();
            if (queueList.Count > knownSizeLimit)
            {
                queueList.RemoveRange(knownSizeLimit, queueList.Count - knownSizeLimit);
            }
            // The queue is rebuilt only when something was dropped, since a ConcurrentQueue cannot
            // remove entries from its middle.
            if (queueList.Count < knownDetectors.Count)
            {
                knownDetectors = new ConcurrentQueue<CompressedFlameDetector>(queueList);
            }

            if (Settings.AutomateDetectorCount)
            {
                // A decrease is tried only while more than one detector remains, and an increase
                // only when nothing was removed, so the count moves by at most one per generation.
                if (CurrentDetectorCount > 1)
                {
                    decreased = TestForDetectorDecrease(population);
                }
                if (!decreased)
                {
                    TestForDetectorIncrease(population);
                }
            }

            // Runs after any count change and needs BestCoverageIndividual to have been set by
            // RecordCustomStatistics.
            PopulateSavedLayouts(population);
        }

        internal override void AlgorithmComplete()
        {
        }

        /// <summary>
        /// After loading, re-affirms the model for new detectors, re-points every stored coverage
        /// set at the current FireZone and its subzones, reattaches algorithm events and resets log
        /// brushes.
        /// </summary>
        internal override void PostDeserializationActions()
        {
            Settings.ModelForNew = FlameDetectorModel.AffirmModel(Settings.ModelForNew);
            SetCoverageAssociations(Settings.CoverageTarget);
            SetCoverageAssociations(BestCoverage);
            BestCoverageRecord.ForEach(c => SetCoverageAssociations(c));
            if (BestCoverageIndividual != null)
            {
                SetCoverageAssociations(BestCoverageIndividual.Tag as CoverageSet);
            }
            HookUpEvents();

            foreach (LogEntry entry in Log)
            {
                entry.SetBrush();
            }

            if (SavedIndividuals != null)
            {
                foreach (Individual individual in SavedIndividuals)
                {
                    SetCoverageAssociations(individual.Tag as CoverageSet);
                }
            }
        }

        /// <summary>
        /// Clears all results of a run: best coverage, records, saved layouts and log. It resets
        /// the detector count to the settings' initial count, which also resets BestDetectorCount,
        /// but leaves the detector cache as it is, unlike ForgetBest.
        /// </summary>
        internal void Reset()
        {
            BestCoverageRecord = new List<CoverageSet>();
            BestDetectorCountRecord = new List<int>();
            BestCoverage = null;
            BestCoverageIndividual = null;
            NotifyPropertyChanged.Raise(PropertyChanged, this, "BestCoverage");
            SavedIndividuals = new ObservableCollection<Individual>();
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SavedIndividuals");
            Log = new ObservableCollection<LogEntry>();
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Log");
            CurrentDetectorCount = Settings.InitialDetectorCount;
        }


        /// <summary>
        /// Scores coverage against the target as the geometric mean of one factor per zone and
        /// level with a positive target. With diff as coverage minus target, a diff below 0.1 gives
        /// 1 / (1 + 0.1·(0.1 − diff)): −9.9 gives 0.5, and 0.1 gives exactly 1. Above that the
        /// factor grows slowly past 1, by 0.005·0.5^(i−1) per unit: diff 10.1 gives 1.05 at level 1
        /// and 1.025 at level 2.
        /// </summary>
        private double GetFitnessFromCoverage(CoverageSet coverageSet)
        {
            double fitness = 0;

            double subFitness = 0;

            double exponent = 0.5;

            int fitnessValuesCount = 0;

            double maxRewardExtra = 0.005;
            double splitPoint = 0.1;
            double rampingFactor = 0.1;

            foreach (CoverageResults coverage in coverageSet)
            {
                exponent = 0.5;
                // Each zone's results are matched to its target by AssociatedZone reference, which
                // is why those references must be restored after loading.
                CoverageResults target = Settings.CoverageTarget.Find(c => c.AssociatedZone == coverage.AssociatedZone);
                // Level 0 is never scored; only levels 1 and up with a positive target contribute
                // a factor.
                for (int i = 1; i < CoverageResults.Levels; i++)
                {
                    if (target[i] > 0)
                    {
                        double diff = coverage[i] - target[i];
                        subFitness = (diff < splitPoint)
                            ? -1d / (rampingFactor * (diff - splitPoint) - 1)
                            : 1 + Math.Pow(exponent, i - 1) * maxRewardExtra * (diff - splitPoint);
                        if (fitnessValuesCount == 0)
                        {
                            fitness = subFitness;
                        }
                        else
                        {
                            fitness *= subFitness;
                        }
                        fitnessValuesCount++;
                    }
                }
            }

            // A single factor is used as it stands; with no factors the score stays 0.
            if (fitnessValuesCount > 1)
            {
                fitness = Math.Pow(fitness, 1d / fitnessValuesCount);
            }

            return fitness;
        }


        /// <summary>
        /// Finds the detector whose loss hurts coverage least by taking each removable detector out
        /// of the per-point counts in turn and scoring what remains. It returns the best such score
        /// and gives that detector as weakest. Detectors of a non-ignored initial layout are never
        /// candidates. If none is removable, or no score rises above 0, it returns 0 and weakest is
        /// null.
        /// </summary>
        private double CalcMaxFitnessOneRemoved(Dictionary<double, sbyte[]> baseCoverage, CoverageSet baseCoverageSet, List<FlameDetector> layout, out FlameDetector weakest)
        {
            double bestFitness = 0;
            int initialDetectorCount = Settings.InitialLayoutOption == InitialLayoutOptions.Ignore ? 0 : Settings.InitialLayout.Count;
            FlameDetector weakestDetector = null;
            // One scratch array per field-of-view key is reused for every candidate; each pass
            // overwrites every point, so nothing carries over between candidates.
            Dictionary<double, sbyte[]> newData = new Dictionary<double, sbyte[]>();
            foreach (double key in baseCoverage.Keys)
            {
                newData.Add(key, new sbyte[FireZone.BaseZone.numPoints]);
            }
            for (int i = initialDetectorCount; i < layout.Count; i++)
            {
                CoverageSet iCoverageSet;
                foreach (double key in baseCoverage.Keys)
                {
                    BitArray visible = (layout[i].CustomData as Dictionary<double, BitArray>)[key];

                    for (int j = 0; j < FireZone.BaseZone.numPoints; j++)
                    {
                        if (visible[j])
                        {
                            // A point the candidate sees loses one from its count, so a point seen
                            // by 2 detectors drops to 1, while points it does not see keep their
                            // base count.
                            newData[key][j] = (sbyte)(baseCoverage[key][j] - 1);
                        }
                        else
                        {
                            newData[key][j] = baseCoverage[key][j];
                        }
                    }
                }

                iCoverageSet = GetCoverageSetFromData(newData);
                double baseFitness = GetFitnessFromCoverage(iCoverageSet);
                if (baseFitness > bestFitness)
                {
                    bestFitness = baseFitness;
                    weakestDetector = layout[i];
                }
            }

            weakest = weakestDetector;

            return bestFitness;
        }


        /// <summary>
        /// Without an automated detector count the plain score is used. Otherwise it is blended
        /// with the one-removed score, whose weight grows as the full score rises, so layouts that
        /// still score well after losing a detector rank higher. For example, 0.85 puts a weight of
        /// 0.3 on the full score: with a one-removed score of 0.8 the result is 0.3·0.85 + 0.7·0.8
        /// = 0.815.
        /// </summary>
        private double CalcOverallFitness(double fitnessComplete, double fitnessOneRemoved)
        {
            if (!Settings.AutomateDetectorCount)
            {
                return fitnessComplete;
            }

            double weightOne;

            if (fitnessComplete < 0.5)
            {
                weightOne = 1.0;
            }
            else if (fitnessComplete < 0.8 & fitnessComplete >= 0.5)
            {
                weightOne = 0.5;
            }
            else if (fitnessComplete < 0.9 & fitnessComplete >= 0.8)
            {
                weightOne = 0.3;
            }
            else if (fitnessComplete < 0.95 & fitnessComplete >= 0.9)
            {
                weightOne = 0.15;
            }
            else if (fitnessComplete < 1 & fitnessComplete >= 0.95)
            {
                weightOne = 0.05;
            }
            else
            {
                // A full score of 1 or more puts 99% of the weight on the one-removed score.
                weightOne = 0.01;
            }

            return weightOne * fitnessComplete + (1 - weightOne) * fitnessOneRemoved;
        }


        /// <summary>
        /// Concatenates every individual's detectors in order, duplicates included.
        /// </summary>
        private List<FlameDetector> GetDetectorsFrom(List<Individual> individuals)
        {
            List<FlameDetector> results = new List<FlameDetector>();
            foreach (Individual individual in individuals)
            {
                results.AddRange(GetDetectorsFrom(individual));
            }
            return results;
        }

        /// <summary>
        /// Decodes up to CurrentDetectorCount detectors, three genes each, and stops adding
        /// detectors once the genes run out, so an individual with fewer triples yields fewer
        /// detectors. Each detector gets a new GUID string, so decoding twice yields distinct
        /// objects. With autoNudge false, origins stay exactly on their set points, which the
        /// placement checks rely on.
        /// </summary>
        internal List<FlameDetector> GetDetectorsFrom(Individual individual, bool autoNudge = true)
        {
            List<FlameDetector> detectors = new List<FlameDetector>();
            int currentGene = 0;

            for (int i = 0; i < CurrentDetectorCount; i++)
            {
                if (currentGene < individual.Genes.Count - 1)
                {
                    FlameDetector flameDetector;
                    if (Settings.InitialLayout != null && i < Settings.InitialLayout.Count && Settings.InitialLayoutOption != InitialLayoutOptions.Ignore)
                    {
                        // Detectors in slots covered by a non-ignored initial layout keep that
                        // layout's model, resolution and refinement count; the others use the
                        // settings, with the resolution converted from degrees.
                        flameDetector = new FlameDetector(Settings.InitialLayout[i].Model, new Point3D(0, 0, 0), 0, 0, Settings.InitialLayout[i].Resolution, Settings.InitialLayout[i].NumRefinements, Guid.NewGuid().ToString(), true, false);
                    }
                    else
                    {
                        flameDetector = new FlameDetector(Settings.ModelForNew, new Point3D(0, 0, 0), 0, 0, Settings.Resolution.deg2rad(), Settings.NumRefinements, Guid.NewGuid().ToString(), true, false);
                    }

                    ApplyDetectorProperties(individual, ref flameDetector, ref currentGene, autoNudge);

                    detectors.Add(flameDetector);
                }
            }
            return detectors;
        }

        /// <summary>
        /// Reads one gene triple starting at currentGene and advances it by three. Each gene
        /// carries either a custom value, a LengthPoint3D location or an angle in degrees, or an
        /// index into the matching settings set. Indexed azimuths go through the same
        /// azimuth-system mapping as AzimuthValueToDetectorRadians.
        /// </summary>
        private void ApplyDetectorProperties(Individual individual, ref FlameDetector detector, ref int currentGene, bool autoNudge = true)
        {
            int firstGene = currentGene;
            bool hasCustomLocation = false;
            if (individual.Genes[currentGene].HasCustomValue && individual.Genes[currentGene].CustomValue is LengthPoint3D)
            {
                LengthPoint3D point = individual.Genes[currentGene].CustomValue as LengthPoint3D;
                detector.Origin.X = point.X;
                detector.Origin.Y = point.Y;
                detector.Origin.Z = point.Z;
                hasCustomLocation = true;
            }
            else
            {
                detector.Origin.X = Settings.AllLocationValues[individual.Genes[currentGene].Value].LocationPoint.X;
                detector.Origin.Y = Settings.AllLocationValues[individual.Genes[currentGene].Value].LocationPoint.Y;
                detector.Origin.Z = Settings.AllLocationValues[individual.Genes[currentGene].Value].LocationPoint.Z;
            }
            currentGene++;
            if (individual.Genes[currentGene].HasCustomValue && individual.Genes[currentGene].CustomValue is double)
            {
                detector.Azimuth = ((double)individual.Genes[currentGene].CustomValue).deg2rad();
            }
            else
            {
                double azimuth = Settings.AzimuthValues[individual.Genes[currentGene].Value];
                if (Project.Current.ProjectSettings.AzimuthSystem == AzimuthSystem.ClockwiseFromY)
                {
                    azimuth = (90 - azimuth).LimitAngleToPositiveSingleCycle();
                }
                detector.Azimuth = azimuth.deg2rad();
            }
            currentGene++;
            if (individual.Genes[currentGene].HasCustomValue && individual.Genes[currentGene].CustomValue is double)
            {
                detector.Declination = ((double)individual.Genes[currentGene].CustomValue).deg2rad();
            }
            else
            {
                detector.Declination = Settings.DeclinationValues[individual.Genes[currentGene].Value].deg2rad();
            }
            currentGene++;

            // Only locations taken from the set are nudged, by that location's own AutoNudge;
            // custom points are used exactly as given.
            if (!hasCustomLocation & autoNudge)
            {
                detector.Nudge(Settings.AllLocationValues[individual.Genes[firstGene].Value].AutoNudge);
            }
        }

        /// <summary>
        /// Wraps the detector in a CompressedFlameDetector tagged with the current generation,
        /// unless an equal detector is already cached.
        /// </summary>
        private void AddToKnownDetectors(FlameDetector detector)
        {
            if (!knownDetectors.Any(d => d.Equals(detector)))
            {
                knownDetectors.Enqueue(new CompressedFlameDetector(detector, HostGA.CurrentGeneration));
            }
        }

        /// <summary>
        /// Fills a detector's CustomData with per-point visibility keyed by field-of-view
        /// multiplier. A cached equal detector supplies its data and gets its LastUsed generation
        /// updated. Otherwise the detector geometry is regenerated, visibility is computed against
        /// the fire zone, and the result is cached.
        /// </summary>
        private void CalculateFlameDetector(FlameDetector detector)
        {
            if (knownDetectors.Any(d => d.Equals(detector)))
            {
                CompressedFlameDetector knownDetector = knownDetectors.First(d => d.Equals(detector));
                detector.CustomData = knownDetector.CustomData;
                lock (writeToKnownLock)
                {
                    knownDetector.LastUsed = HostGA.CurrentGeneration;
                }
            }
            else
            {
                detector.IsUpToDate = false;
                detector.RegenWithoutProjectNotifySilent();
                Dictionary<CoverageReference, BitArray> regularFormat = FireZone.CalcVisibiltyTo(detector);
                // Keys become each reference's Value because GetAllCoverageData and
                // CalcMaxFitnessOneRemoved look visibility up by risk-grade FOV multiplier; a
                // multiplier with no matching key makes those lookups throw.
                Dictionary<double, BitArray> convertedFormat = new Dictionary<double, BitArray>(regularFormat.Count);
                foreach (KeyValuePair<CoverageReference, BitArray> entry in regularFormat)
                {
                    convertedFormat.Add(entry.Key.Value, entry.Value);
                }
                detector.CustomData = convertedFormat;
                AddToKnownDetectors(detector);
            }
        }

        /// <summary>
        /// Fills visibility for every detector of a layout, in parallel unless inParallel is false.
        /// </summary>
        private void CalculateFlameDetectors(List<FlameDetector> detectors, bool inParallel = true)
        {
            if (inParallel)
            {
                Parallel.ForEach(detectors, pOptions, (detector) =>
                {
                    CalculateFlameDetector(detector);
                });
            }
            else
            {
                foreach (FlameDetector detector in detectors)
                {
                    CalculateFlameDetector(detector);
                }
            }
        }

        /// <summary>
        /// Form for callers that need only the coverage set and not the per-point counts.
        /// </summary>
        private CoverageSet GetAllCoverageData(List<FlameDetector> layout)
        {
            return GetAllCoverageData(layout, out Dictionary<double, sbyte[]> coverage);
        }

        /// <summary>
        /// Counts, for each zone point and each distinct field-of-view multiplier, how many
        /// detectors in the layout see it, then turns the counts into a coverage set. Every
        /// detector must already hold visibility for each multiplier. With a base multiplier of 1.0
        /// and subzones at 1.0 and 0.8, two count arrays are kept.
        /// </summary>
        private CoverageSet GetAllCoverageData(List<FlameDetector> layout, out Dictionary<double, sbyte[]> coverage)
        {
            coverage = new Dictionary<double, sbyte[]>();
            List<double> uniqueFOVValues = new List<double>(1) { FireZone.BaseZone.RiskGrade.FOVMultiplier };

            foreach (SubZone subzone in FireZone.BaseZone.Subzones)
            {
                if (!uniqueFOVValues.Contains(subzone.RiskGrade.FOVMultiplier))
                {
                    uniqueFOVValues.Add(subzone.RiskGrade.FOVMultiplier);
                }
            }

            foreach (double fieldOfView in uniqueFOVValues)
            {
                // Counts are sbyte, so a point can record up to 127 detectors seeing it.
                coverage.Add(fieldOfView, new sbyte[FireZone.BaseZone.numPoints]);
            }

            foreach (FlameDetector detector in layout)
            {
                foreach (double fieldOfView in uniqueFOVValues)
                {
                    BitArray visible = (detector.CustomData as Dictionary<double, BitArray>)[fieldOfView];
                    for (int ind = 0; ind < FireZone.BaseZone.numPoints; ind++)
                    {
                        if (visible[ind])
                        {
                            coverage[fieldOfView][ind]++;
                        }
                    }
                }
            }

            return GetCoverageSetFromData(coverage);
        }

        /// <summary>
        /// Rebuilds the saved layouts. Once the best individual meets the target, the list holds
        /// individuals that meet it: earlier saved ones with the current best detector count plus
        /// new ones from the population, ordered by their smallest margin over target, largest
        /// first, and cut to NumSavedLayouts. Until then it holds only the best individual.
        /// BestCoverageIndividual is read without a null check and must already be set.
        /// </summary>
        internal void PopulateSavedLayouts(Population population)
        {
            List<Individual> newSavedIndividuals = new List<Individual>();

            if (IsCoverageAboveTarget(BestCoverageIndividual.Tag as CoverageSet))
            {
                // Gene count divided by three gives the detector count, so saved layouts from any
                // other detector count drop out.
                newSavedIndividuals = SavedIndividuals.Where(i => i.Genes.Count / 3 == BestDetectorCount && IsCoverageAboveTarget(i.Tag as CoverageSet)).ToList();
                for (int i = 0; i < population.Individuals.Count; i++)
                {
                    if(!SavedIndividuals.Contains(population.Individuals[i], individualsComparer)
                        && IsCoverageAboveTarget(population.Individuals[i].Tag as CoverageSet))
                    {
                        newSavedIndividuals.Add(population.Individuals[i]);
                    }
                }

                newSavedIndividuals.ForEach(i => i.Distance = distanceFromTarget(i.Tag as CoverageSet));
                newSavedIndividuals = newSavedIndividuals.OrderByDescending(a => a.Distance).Take(Settings.NumSavedLayouts).ToList();

                for (int i = 0; i < newSavedIndividuals.Count; i++)
                {
                    // Individuals already saved are kept as they are; newly admitted ones are
                    // replaced with the result of Individual.DeepClone before they are stored.
                    if(!SavedIndividuals.Contains(newSavedIndividuals[i], individualsComparer))
                    {
                        newSavedIndividuals[i] = Individual.DeepClone(newSavedIndividuals[i]);
                    }
                }

            }
            else
            {
                newSavedIndividuals.Add(BestCoverageIndividual);
            }
            SavedIndividuals = new ObservableCollection<Individual>(newSavedIndividuals);
            // Rankings are 1-based in list order, so the layout with the largest margin is ranked
            // 1.
            for (int i = 0; i < SavedIndividuals.Count; i++)
            {
                SavedIndividuals[i].Ranking = i + 1;
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SavedIndividuals");
        }

        /// <summary>
        /// Looks for an individual that meets the target and still does with one removable detector
        /// taken out. On the first find the whole population loses one detector: that individual
        /// loses the one found, every other individual loses its weakest, and the detector count
        /// drops. Individuals where no detector can go are remembered so later generations skip
        /// them.
        /// </summary>
        private bool TestForDetectorDecrease(Population population)
        {
            bool change = false;
            population.HostGA.FireTaskUpdate("Testing for detector decreases...", 100);
            // ToList takes a snapshot, since population.Individuals is replaced inside the loop.
            foreach (Individual indIteration in population.Individuals.Where(i => !individualsCalculatedForDecrease.Contains(i, individualsComparer) && IsCoverageAboveTarget(i.Tag as CoverageSet)).ToList())
            {
                Individual ind = indIteration;

                bool success = false;
                List<FlameDetector> layout = GetDetectorsFrom(ind);
                CalculateFlameDetectors(layout);

                for (int i = 0; i < layout.Count; i++)
                {
                    FlameDetector detector = layout[i];
                    if (Settings.InitialLayout == null || Settings.InitialLayoutOption == InitialLayoutOptions.Ignore || i >= Settings.InitialLayout.Count)
                    {
                        // Visibility was filled above, so the reduced layout can be counted
                        // directly.
                        success = IsCoverageAboveTarget(GetAllCoverageData(layout.Except(new List<FlameDetector>(1) { detector }).ToList()));
                        if (success)
                        {
                            population.HostGA.FireTaskUpdate("Removing a detector...", 100);
                            // Placeholders let the parallel loop below store each result by index
                            // instead of adding to a shared list.
                            List<Individual> newIndividuals = new List<Individual>(population.Individuals.Count);
                            for (int j = 0; j < population.Individuals.Count; j++)
                            {
                                newIndividuals.Add(new Individual());
                            }

                            layout.Remove(detector);
                            Parallel.For(0, population.Individuals.Count, pOptions, (p) =>
                            {
                                Individual pInd = population.Individuals[p];
                                // Any individual with the same genes as the one tested is rebuilt
                                // from the already reduced layout rather than by its own
                                // weakest-detector search.
                                if (individualsComparer.Equals(ind, pInd))
                                {
                                    newIndividuals[p] = CreateNewIndividual(ind.HostPopulation, layout);
                                }
                                else
                                {
                                    newIndividuals[p] = RemoveWeakestDetector(pInd);
                                }
                            });

                            population.Individuals = newIndividuals;

                            // The count drops only after every individual has been rebuilt,
                            // because RemoveWeakestDetector decodes CurrentDetectorCount triples;
                            // lowering it first would drop each individual's last detector before
                            // the weakest one is chosen.
                            CurrentDetectorCount--;
                            break;
                        }
                    }
                }

                if (success)
                {
                    NotifyDetectorRemoved();
                    change = true;
                    HandleChangeToPopulation(population);
                    break;
                }
                else
                {
                    individualsCalculatedForDecrease.Enqueue(ind);
                }
            }

            return change;
        }

        /// <summary>
        /// Adds one detector to every individual when the best coverage is below target and either
        /// the target needs more detectors than exist or progress has stalled. A positive target at
        /// level i is treated as needing at least i detectors, so a target at level 3 with only 2
        /// detectors forces an increase.
        /// </summary>
        private bool TestForDetectorIncrease(Population population)
        {
            if (IsCoverageAboveTarget(BestCoverage))
            {
                return false;
            }

            bool change = false;
            population.HostGA.FireTaskUpdate("Testing for detector increases...", 100);
            bool didResize = false;
            int minDetectorCount = 0;
            foreach (CoverageResults target in Settings.CoverageTarget)
            {
                for (int i = 0; i < CoverageResults.Levels; i++)
                {
                    if (target[i] > 0)
                    {
                        minDetectorCount = Math.Max(minDetectorCount, i);
                    }
                }
            }

            if (minDetectorCount > CurrentDetectorCount)
            {
                didResize = true;
            }

            // BestCoverageRecord must hold at least one entry here, which RecordCustomStatistics
            // provides.
            CoverageSet lastBestCoverageSet = BestCoverageRecord.Last();

            if (!(didResize || IsCoverageAboveTarget(lastBestCoverageSet)))
            {
                int capTymeRange = 5;

                // Stall checks run only when the record count is above 5 and a multiple of 5: with
                // 10 records, entry 9 is compared with entry 5.
                if (BestCoverageRecord.Count > capTymeRange && BestCoverageRecord.Count % capTymeRange == 0)
                {
                    foreach (CoverageResults target in Settings.CoverageTarget)
                    {
                        CoverageResults prev = BestCoverageRecord[BestCoverageRecord.Count - capTymeRange].First(c => c.AssociatedZone == target.AssociatedZone);
                        CoverageResults curr = lastBestCoverageSet.First(c => c.AssociatedZone == target.AssociatedZone);
                        double diff;
                        double devRatio = 0;
                        for (int i = 1; i < CoverageResults.Levels; i++)
                        {
                            diff = curr[i] - prev[i];
                            if (target[i] > 0)
                            {
                                // devRatio estimates how many such windows the slowest level needs
                                // to reach its target, and a level with no gain counts as endless.
                                // With target 90, current 80 and previous 79.5, the ratio is 10 /
                                // 0.5 = 20, above 10, so a detector is added; with previous 79 it
                                // is exactly 10 and nothing changes.
                                devRatio = Math.Max(diff > 0 ? (target[i] - curr[i]) / diff : double.MaxValue, devRatio);
                            }
                        }
                        if (devRatio > 10)
                        {
                            didResize = true;
                            break;
                        }
                    }
                }
            }

            if (didResize)
            {
                // Detectors are added before the count rises, so GetValidLocation decodes only the
                // existing detectors when it checks placement limits.
                population.Individuals.ForEach(i => AddDetectorTo(i));
                CurrentDetectorCount++;
                NotifyDetectorAdded();
                HandleChangeToPopulation(population);
                change = true;
            }

            return change;
        }

        /// <summary>
        /// After the detector count changes, rescores the population and rewrites this generation's
        /// statistics so they describe the new layouts. The last BestIndividuals entry becomes a
        /// deep clone of the first individual, the last record entries are replaced, and best
        /// coverage is chosen afresh. CheckGenes then realigns gene bounds with the current value
        /// sets.
        /// </summary>
        private void HandleChangeToPopulation(Population population)
        {
            population.LastLocalGeneration = population.HostGA.CurrentGeneration;
            population.CalcFitness();
            population.BestIndividuals[population.BestIndividuals.Count - 1] = Individual.DeepClone(population.Individuals[0]);
            // The entries removed here are the ones RecordCustomStatistics added for the layouts
            // before the change.
            BestCoverageRecord.RemoveAt(BestCoverageRecord.Count - 1);
            BestDetectorCountRecord.RemoveAt(BestDetectorCountRecord.Count - 1);
            RecordCustomStatistics(population, true);
            CheckGenes();
        }


        /// <summary>
        /// Keeps as best the individual whose coverage margin over target is largest, replacing the
        /// stored best only when some individual beats it, then appends best coverage and detector
        /// count to the records. With forceReplacement the stored best is ignored, so the
        /// population's own best wins. A log entry is written when the best moves from below target
        /// to meeting it.
        /// </summary>
        internal override void RecordCustomStatistics(Population population, bool forceReplacement = false)
        {
            Individual bestCoverageInd = null;
            bool aboveTarget = IsCoverageAboveTarget(BestCoverage);

            if (forceReplacement) BestCoverage = null;
            // With no stored best, double.MinValue lets any individual win.
            double distance = BestCoverage == null ? double.MinValue : distanceFromTarget(BestCoverage);

            double newDistance;
            foreach (Individual individual in population.Individuals)
            {
                newDistance = distanceFromTarget(individual.Tag as CoverageSet);
                if (newDistance > distance)
                {
                    bestCoverageInd = individual;
                    distance = newDistance;
                }
            }

            if (bestCoverageInd != null)
            {
                BestCoverageIndividual = Individual.DeepClone(bestCoverageInd);
            }
            // BestCoverageIndividual must be non-null here, set either by this call or by an
            // earlier one.
            BestCoverage = BestCoverageIndividual.Tag as CoverageSet;
            NotifyPropertyChanged.Raise(PropertyChanged, this, "BestCoverage");
            if (!aboveTarget && IsCoverageAboveTarget(BestCoverage))
            {
                NotifyTargetAchieved();
            }
            BestCoverageRecord.Add(BestCoverage);
            BestDetectorCountRecord.Add(BestDetectorCount);
        }

        /// <summary>
        /// Returns the smallest coverage-minus-target margin over every zone and level with a
        /// positive target, so a layout is only as good as its worst level: margins of 3 and −2
        /// give −2. A null set, or one with no positive targets, gives double.MaxValue.
        /// </summary>
        private double distanceFromTarget(CoverageSet coverageSet)
        {
            double bestCoverageDistance = double.MaxValue;
            if (coverageSet != null)
            {
                CoverageResults resultsForZone;
                double newDistance;
                foreach (CoverageResults target in Settings.CoverageTarget)
                {
                    resultsForZone = coverageSet.First(c => c.AssociatedZone == target.AssociatedZone);
                    for (int i = 1; i < CoverageResults.Levels; i++)
                    {
                        if (target[i] > 0)
                        {
                            newDistance = resultsForZone[i] - target[i];
                            bestCoverageDistance = Math.Min(bestCoverageDistance, newDistance);
                        }
                    }
                }
            }

            return bestCoverageDistance;
        }

        /// <summary>
        /// Sets IsEnabled on every gene from the initial-layout option: location genes only under
        /// Ignore, and angle genes under anything but FreezeAnglesAndLocations. Under
        /// FreezeLocations each triple becomes disabled, enabled, enabled.
        /// </summary>
        internal void UpdateGeneState()
        {
            foreach (Population population in HostGA.Populations)
            {
                foreach (Individual individual in population.Individuals)
                {
                    int geneNumber = 0;
                    for (int i = 0; i < individual.Genes.Count; i += 3)
                    {
                        individual.Genes[geneNumber].IsEnabled = Settings.InitialLayoutOption == InitialLayoutOptions.Ignore;
                        geneNumber++;
                        individual.Genes[geneNumber].IsEnabled = Settings.InitialLayoutOption != InitialLayoutOptions.FreezeAnglesAndLocations;
                        geneNumber++;
                        individual.Genes[geneNumber].IsEnabled = Settings.InitialLayoutOption != InitialLayoutOptions.FreezeAnglesAndLocations;
                        geneNumber++;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds an individual without the detector whose removal costs least. If every detector
        /// belongs to a non-ignored initial layout, weakest is null, List.Remove finds nothing and
        /// the individual is only rebuilt.
        /// </summary>
        private Individual RemoveWeakestDetector(Individual ind)
        {
            List<FlameDetector> layout = GetDetectorsFrom(ind);
            FlameDetector weakest;
            CalcMaxFitnessOneRemoved(layout, out weakest);
            layout.Remove(weakest);
            return CreateNewIndividual(ind.HostPopulation, layout);
        }

        /// <summary>
        /// Appends one triple: a location chosen among positions that keep the placement limits,
        /// and angle genes bounded by the last set index.
        /// </summary>
        private void AddDetectorTo(Individual ind)
        {
            ind.Genes.Add(new Gene(ind, GetValidLocation(ind), Settings.AllLocationValues.Count - 1, GeneTypeStrings[GeneType.Location], true));
            ind.Genes.Add(new Gene(ind, Settings.AzimuthValues.Count - 1, GeneTypeStrings[GeneType.Azimuth], true));
            ind.Genes.Add(new Gene(ind, Settings.DeclinationValues.Count - 1, GeneTypeStrings[GeneType.Declination], true));
        }

        /// <summary>
        /// Picks a random location index where one more detector keeps both the per-location and
        /// per-XY limits. Detectors are decoded without nudge so their origins coincide with set
        /// points. If no location qualifies, ThreadSafeRandom picks among all indices, with Count −
        /// 1 as the argument.
        /// </summary>
        private int GetValidLocation(Individual ind)
        {
            List<int> allowedLocations = new List<int>();
            List<FlameDetector> layout = GetDetectorsFrom(ind, false);
            for (int i = 0; i < Settings.AllLocationValues.Count; i++)
            {
                if (NewDetectorCanBePlacedAt(layout, Settings.AllLocationValues[i]))
                {
                    allowedLocations.Add(i);
                }
            }

            return allowedLocations.Count > 0 ? Utilities.GetRandomElement(allowedLocations) : ThreadSafeRandom.Next(Settings.AllLocationValues.Count - 1);
        }

        internal bool NewDetectorCanBePlacedAt(Individual ind, Location loc)
        {
            return NewDetectorCanBePlacedAt(GetDetectorsFrom(ind, false), loc);
        }

        /// <summary>
        /// A location is allowed while fewer than MaxDetectorsPerLocation detectors sit exactly on
        /// it and fewer than MaxDetectorsPerXY lie within XYTolerance in plan: with
        /// MaxDetectorsPerXY of 2, two detectors within tolerance already block it.
        /// </summary>
        internal bool NewDetectorCanBePlacedAt(List<FlameDetector> layout, Location loc)
        {
            bool test1 = layout.Count(d => d.Origin.HasSameCoordinates(loc.LocationPoint)) < Settings.MaxDetectorsPerLocation;
            bool test2 = layout.Count(d => d.Origin.XYDistanceTo(loc.LocationPoint) <= Settings.XYTolerance.Value) < Settings.MaxDetectorsPerXY;
            return test1 & test2;
        }

        /// <summary>
        /// Same test applied to set locations, used by ValidateMutation.
        /// </summary>
        internal bool NewDetectorCanBePlacedAt(List<Location> layout, Location loc)
        {
            bool test1 = layout.Count(d => d.LocationPoint.HasSameCoordinates(loc.LocationPoint)) < Settings.MaxDetectorsPerLocation;
            bool test2 = layout.Count(d => d.LocationPoint.XYDistanceTo(loc.LocationPoint) <= Settings.XYTolerance.Value) < Settings.MaxDetectorsPerXY;
            return test1 & test2;
        }

        /// <summary>
        /// Rejects values outside 0..MaxValue. For location genes it also checks placement limits
        /// against the individual's other set-indexed location genes, leaving out custom locations
        /// and the mutated gene itself.
        /// </summary>
        internal override bool ValidateMutation(Individual ind, Gene g, int newValue)
        {
            if (newValue < 0 || newValue > g.MaxValue)
            {
                return false;
            }

            if (g.Description == GeneTypeStrings[GeneType.Location])
            {
                List<int> canBePlaced = ind.Genes.Where(gene => gene.Description == GeneTypeStrings[GeneType.Location] && !gene.HasCustomValue && gene != g).Select(gene => gene.Value).ToList();
                Location newLocation = Settings.AllLocationValues[newValue];
                return NewDetectorCanBePlacedAt(canBePlaced.Select(i => Settings.AllLocationValues[i]).ToList(), newLocation);
            }

            return true;
        }

        /// <summary>
        /// Accepts any child when the detector count is so high that the limits cannot all be met:
        /// with 1 detector per location, 3 locations and 3 detectors, limit1 holds. Otherwise
        /// rejects children in which some point has more detectors on it, or around it in plan,
        /// than allowed.
        /// </summary>
        internal override bool ValidateCrossover(Individual ind)
        {
            bool limit1 = CurrentDetectorCount >= Settings.MaxDetectorsPerLocation * Settings.AllLocationValues.Count;
            XYLocationComparer comparer = new XYLocationComparer(Settings.XYTolerance);
            bool limit2 = CurrentDetectorCount >= Settings.MaxDetectorsPerXY * Settings.AllLocationValues.Distinct(comparer).Count();
            if (limit1 | limit2)
            {
                return true;
            }

            List<FlameDetector> detectors = GetDetectorsFrom(ind, false);

            // Each detector counts itself, and with no more detectors than the limit no point can
            // exceed it, so that case skips the pairwise count.
            if (detectors.Count > Settings.MaxDetectorsPerLocation && detectors.Any(d => detectors.Count(dd => dd.Origin.HasSameCoordinates(d.Origin)) > Settings.MaxDetectorsPerLocation))
            {
                return false;
            }
            
            if (detectors.Count > Settings.MaxDetectorsPerXY && detectors.Any(d => detectors.Count(dd => dd.Origin.XYDistanceTo(d.Origin) <= Settings.XYTolerance.Value) > Settings.MaxDetectorsPerXY))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when every positive target level from 1 up, in every targeted zone, is met or
        /// exceeded, with equal counting as met. A null set is never above target, and a set
        /// lacking a targeted zone makes First throw.
        /// </summary>
        internal bool IsCoverageAboveTarget(CoverageSet coverageSet)
        {
            if (coverageSet == null)
            {
                return false;
            }

            CoverageResults resultsForZone;
            foreach (CoverageResults target in Settings.CoverageTarget)
            {
                resultsForZone = coverageSet.First(c => c.AssociatedZone == target.AssociatedZone);
                for (int i = 1; i < CoverageResults.Levels; i++)
                {
                    if (target[i] > 0 && resultsForZone[i] < target[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Moves a gene to a new upper bound, keeping its value when it still fits and otherwise
        /// drawing one from the generator with the new bound as argument; SetLength and
        /// SetBinaryStringFromValue then run on the new bound and value.
        /// </summary>
        private void ReplaceGene(Gene g, int newMaxValue)
        {
            int newValue = g.Value <= newMaxValue ? g.Value : GeneticAlgorithm.RandomGenerator.Next(newMaxValue);
            g.MaxValue = newMaxValue;
            g.Value = newValue;
            g.SetLength();
            g.SetBinaryStringFromValue();
        }

        #region Coverage Calculation

        /// <summary>
        /// Fills visibility and base counts for a layout before the one-removed search.
        /// </summary>
        private double CalcMaxFitnessOneRemoved(List<FlameDetector> layout, out FlameDetector weakest)
        {
            CalculateFlameDetectors(layout);
            Dictionary<double, sbyte[]> baseCoverage;

            CoverageSet baseCoverageSet = GetAllCoverageData(layout, out baseCoverage);
            return CalcMaxFitnessOneRemoved(baseCoverage, baseCoverageSet, layout, out weakest);
        }

        private double CalcMaxFitnessOneRemoved(Dictionary<double, sbyte[]> baseCoverage, CoverageSet baseCoverageSet, List<FlameDetector> layout)
        {
            FlameDetector weakest;
            return CalcMaxFitnessOneRemoved(baseCoverage, baseCoverageSet, layout, out weakest);
        }

        /// <summary>
        /// Entry 0 is the whole zone and entry i + 1 is subzone i, each scored from the count array
        /// of its own risk grade's multiplier; SetCoverageAssociations relies on this order.
        /// </summary>
        private CoverageSet GetCoverageSetFromData(Dictionary<double, sbyte[]> coverage)
        {
            CoverageSet coverageSet = new CoverageSet { AssociatedZone = FireZone };
            coverageSet.Add(
                FireZone.GenerateGeneralStatistics(
                    coverage[FireZone.BaseZone.RiskGrade.FOVMultiplier],
                    null,
                    dp));

            foreach (SubZone subzone in FireZone.BaseZone.Subzones)
            {
                coverageSet.Add(
                    subzone.CalculateCoverage(
                        coverage[subzone.RiskGrade.FOVMultiplier],
                        dp));
            }

            return coverageSet;
        }

        #endregion


        #region Log

        /// <summary>
        /// The log text is built on the UI thread and depends on whether the detector count is
        /// automated.
        /// </summary>
        private void NotifyTargetAchieved()
        {
            InsightApp.InUIThread(() => {
                if (Settings.AutomateDetectorCount)
                {
                    AddLogEntry(HostGA.CurrentGeneration, 
                        "Target Achieved", 
                        new List<string>(2)
                        { 
                            "The target coverage has been achieved with "+BestDetectorCount.ToString()+" detectors.",
                            "The algorithm will now attempt to reduce the number of detectors required to achieve the target."
                        },
                        Colors.Red);
                }
                else
                {
                    AddLogEntry(HostGA.CurrentGeneration,
                        "Target Achieved",
                        new List<string>(1) { 
                            "The target coverage has been achieved with "+BestDetectorCount.ToString()+" detectors.",
                            "The algorithm will continue to try to increase coverage"
                        },
                        Colors.Red);
                }
            });
            
        }

        /// <summary>
        /// Called after the increment, so CurrentDetectorCount − 1 is the previous count.
        /// </summary>
        private void NotifyDetectorAdded()
        {
            InsightApp.InUIThread(() => {
                AddLogEntry(HostGA.CurrentGeneration,
                    "Detector Added, "+CurrentDetectorCount.ToString()+" detectors in best layout",
                    new List<string>(2)
                    { 
                        "The total number of detectors in the best layout has increased from "+(CurrentDetectorCount-1).ToString()+" to "+CurrentDetectorCount.ToString()+" detectors.",
                        "Note that detector increases are a normal part of the optimization, and do not require any special action to be taken."
                    },
                    Colors.Green);
            });
            
        }

        /// <summary>
        /// Called after the decrement, so CurrentDetectorCount + 1 is the previous count.
        /// </summary>
        private void NotifyDetectorRemoved()
        {
            InsightApp.InUIThread(() => {
                AddLogEntry(HostGA.CurrentGeneration,
                    "Detector Removed, "+CurrentDetectorCount.ToString()+" detectors in best layout",
                    new List<string>(1)
                    { 
                        "The total number of detectors in the best layout has decreased from "+(CurrentDetectorCount+1)+" to "+CurrentDetectorCount.ToString()+" detectors."
                    },
                    Colors.Green);
            });
        }

        /// <summary>
        /// Minutes are floored and seconds are the remainder: 125 seconds reads as 2 minutes 5
        /// seconds. The statistics of population 0 need at least one entry for Last.
        /// </summary>
        protected override void HostGA_GenerationComplete(object sender, EventArgs e)
        {
            InsightApp.InUIThread(() => {
                TimeSpan genRunTime = DateTime.UtcNow.Subtract(HostGA.CurrentGenerationStarted);
                TimeSpan totalRunTime = HostGA.RunTime;

                AddLogEntry(HostGA.CurrentGeneration,
                    "Generation Complete",
                    new List<string>(4)
                    { 
                        "Generation Runtime "+Math.Floor(genRunTime.TotalMinutes).ToString()+" minutes "+genRunTime.Seconds.ToString()+" seconds",
                        "Total Runtime "+Math.Floor(totalRunTime.TotalMinutes).ToString()+" minutes "+totalRunTime.Seconds.ToString()+" seconds",
                        "Max Fitness "+Utilities.StringFormat(HostGA.Populations[0].Statistics.Last().MaxFitness, 4, false),
                        BestDetectorCount.ToString() + " detectors"
                    },
                    Colors.Black);
            });
        }

        protected override void HostGA_AlgorithmComplete(object sender, EventArgs e)
        {
            InsightApp.InUIThread(() => {
                TimeSpan totalRunTime = HostGA.RunTime;
                AddLogEntry(HostGA.CurrentGeneration,
                    "Optimization Complete",
                    new List<string>(2)
                    { 
                        "Total Runtime "+Math.Floor(totalRunTime.TotalMinutes).ToString()+" minutes "+totalRunTime.Seconds.ToString()+" seconds",
                        BestDetectorCount.ToString() + " detectors"
                    },
                    Colors.Blue);
            });
        }

        protected override void HostGA_AlgorithmResumed(object sender, EventArgs e)
        {
            InsightApp.InUIThread(() => {
                AddLogEntry(HostGA.CurrentGeneration,
                    "Optimization Resumed",
                    new List<string>(),
                    Colors.Red);
            });
        }

        protected override void HostGA_AlgorithmStarted(object sender, EventArgs e)
        {
            InsightApp.InUIThread(() => {
                AddLogEntry(HostGA.CurrentGeneration,
                    "Optimization Started",
                    new List<string>(),
                    Colors.Blue);
            });
        }

        /// <summary>
        /// Clears the preview layer and draws the individual's detectors on the UI thread; any
        /// exception thrown while drawing is discarded.
        /// </summary>
        internal void Preview(Individual individual)
        {
            InsightApp.InUIThread(() => {
                Insight.ViewModels.AppViewModel.Viewport.Layers.Empty(Insight.ViewModels.AppViewModel.Viewport.PreviewLayer.Name);
                try
                {
                    Detector.PreviewMany(GetDetectorsFrom(individual).Cast<Detector>().ToList());
                }
                catch (Exception)
                { }
            });
        }

        /// <summary>
        /// Inserts the entry at the front by shifting from the end: for [A, B], i = 2 appends B to
        /// give [A, B, B], i = 1 gives [A, A, B], and i = 0 writes the entry, giving [E, A, B]. An
        /// empty log just receives the entry.
        /// </summary>
        internal void AddLogEntry(int generation, string message, List<string> submessages, Color textColor)
        {
            InsightApp.InUIThread(() => {
                LogEntry entry = new LogEntry(generation, message, textColor, submessages) { IsExpanded = AutoExpandLogEntries };
                for (int i = Log.Count; i >= 0; i--)
                {
                    if (i == 0)
                    {
                        if (Log.Count == 0)
                        {
                            Log.Add(entry);
                        }
                        else
                        {
                            Log[i] = entry;
                        }
                    }
                    else if (i == Log.Count)
                    {
                        Log.Add(Log[i - 1]);
                    }
                    else
                    {
                        Log[i] = Log[i - 1];
                    }
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Log");
            });
        }

        #endregion


        #region Deserialization

        /// <summary>
        /// Recreates the non-serialized lock, cache, comparers and decrease memory, and supplies
        /// empty records and an empty log when the data lacks them. FireZone is not restored here.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            writeToKnownLock = new object();
            knownDetectors = new ConcurrentQueue<CompressedFlameDetector>();
            basicComparer = new FlameDetectorBasicComparer();
            individualsCalculatedForDecrease = new FixedSizedQueue<Individual>(50);
            individualsComparer = new IndividualGenesEqualityComparer();

            if (BestCoverageRecord == null)
            {
                BestCoverageRecord = new List<CoverageSet>();
            }

            if (BestDetectorCountRecord == null)
            {
                BestDetectorCountRecord = new List<int>();
            }

            if (Log == null)
            {
                Log = new ObservableCollection<LogEntry>();
            }
        }

        /// <summary>
        /// Re-points a coverage set at the current zone: entry 0 to FireZone and entry i + 1 to
        /// subzone i. Subzones without an entry get a new one set to the performance standard.
        /// Entries past the last subzone keep their zone and are dropped if it is null, so with 4
        /// entries and 2 subzones, entry 3 is removed only when its zone is null.
        /// </summary>
        private void SetCoverageAssociations(CoverageSet coverageSet)
        {
            if (coverageSet != null)
            {
                coverageSet[0].AssociatedZone = FireZone;

                for (int i = 0; i < FireZone.BaseZone.Subzones.Count; i++)
                {
                    if (i + 1 < coverageSet.Count)
                    {
                        coverageSet[i + 1].AssociatedZone = FireZone.BaseZone.Subzones[i];
                    }
                    else
                    {
                        coverageSet.Add(new CoverageResults(FireZone.BaseZone.Subzones[i], CoverageResultsType.Subzone, FireZone.BaseZone.Subzones[i].RiskGrade));
                        coverageSet.Last().SetCoverageToPerformanceStandard();
                    }
                }

                coverageSet.RemoveAll(s => s.AssociatedZone == null);
            }
        }

        #endregion


        #region Undo functionality

        /// <summary>
        /// Remaps every set-indexed location gene to the nearest point in the new set, keeping
        /// IsEnabled, then forgets best results found with the old set. On equal distances the
        /// later point wins.
        /// </summary>
        internal void HandleChangeToLocationSet(LocationSet oldAllLocationsSet, LocationSet newAllLocationsSet)
        {
            foreach (Population population in HostGA.Populations)
            {
                foreach (Individual individual in population.Individuals)
                {
                    for (int i = 0; i < individual.Genes.Count; i += 3)
                    {
                        if (!individual.Genes[i].HasCustomValue)
                        {
                            Location old = oldAllLocationsSet[individual.Genes[i].Value];
                            Location closest = newAllLocationsSet.Aggregate((x, y) => Math.Abs(x.LocationPoint.DistanceTo(old.LocationPoint)) < Math.Abs(y.LocationPoint.DistanceTo(old.LocationPoint)) ? x : y);
                            individual.Genes[i] = new Gene(individual, newAllLocationsSet.IndexOf(closest), newAllLocationsSet.Count - 1, GeneTypeStrings[GeneType.Location], individual.Genes[i].IsEnabled);
                        }
                    }
                }
            }

            ForgetBest();
        }

        /// <summary>
        /// Same remap for azimuth genes, the second of each triple, matched by nearest degree
        /// value.
        /// </summary>
        internal void HandleChangeToAzimuthSet(DoubleSet oldSet, DoubleSet newSet)
        {
            foreach (Population population in HostGA.Populations)
            {
                foreach (Individual individual in population.Individuals)
                {
                    for (int i = 1; i < individual.Genes.Count; i += 3)
                    {
                        if (!individual.Genes[i].HasCustomValue)
                        {
                            double oldValue = oldSet[individual.Genes[i].Value];
                            double closest = newSet.Aggregate((x, y) => Math.Abs(x - oldValue) < Math.Abs(y - oldValue) ? x : y);
                            individual.Genes[i] = new Gene(individual, newSet.IndexOf(closest), newSet.Count - 1, GeneTypeStrings[GeneType.Azimuth], individual.Genes[i].IsEnabled);
                        }
                    }
                }
            }

            ForgetBest();
        }

        /// <summary>
        /// Same remap for declination genes, the third of each triple.
        /// </summary>
        internal void HandleChangeToDeclinationSet(DoubleSet oldSet, DoubleSet newSet)
        {
            foreach (Population population in HostGA.Populations)
            {
                foreach (Individual individual in population.Individuals)
                {
                    for (int i = 2; i < individual.Genes.Count; i += 3)
                    {
                        if (!individual.Genes[i].HasCustomValue)
                        {
                            double oldValue = oldSet[individual.Genes[i].Value];
                            double closest = newSet.Aggregate((x, y) => Math.Abs(x - oldValue) < Math.Abs(y - oldValue) ? x : y);
                            individual.Genes[i] = new Gene(individual, newSet.IndexOf(closest), newSet.Count - 1, GeneTypeStrings[GeneType.Declination], individual.Genes[i].IsEnabled);
                        }
                    }
                }
            }

            ForgetBest();
        }

        /// <summary>
        /// Drops targets that no longer have a zone.
        /// </summary>
        internal override void OnReset()
        {
            Settings.CoverageTarget.RemoveAll(t => t.AssociatedZone == null);
        }

        /// <summary>
        /// Carries zone references over to the clone's coverage set by index, so the clone's set
        /// needs at least as many entries as the original.
        /// </summary>
        internal override void OnDeepCloneIndividual(Individual individual, Individual clonedIndividual)
        {
            CoverageSet oldCoverageSet = individual.Tag as CoverageSet;
            CoverageSet newCoverageSet = clonedIndividual.Tag as CoverageSet;
            if (oldCoverageSet != null && newCoverageSet != null)
            {
                for (int i = 0; i < oldCoverageSet.Count; i++)
                {
                    newCoverageSet[i].AssociatedZone = oldCoverageSet[i].AssociatedZone;
                }
            }
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #endregion

        /// <summary>
        /// Clears best coverage, saved layouts, the detector cache and the decrease memory, but
        /// keeps the records, the log and the detector count.
        /// </summary>
        private void ForgetBest()
        {
            BestCoverage = null;
            BestCoverageIndividual = null;
            NotifyPropertyChanged.Raise(PropertyChanged, this, "BestCoverage");
            SavedIndividuals = new ObservableCollection<Individual>();
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SavedIndividuals");
            knownDetectors = new ConcurrentQueue<CompressedFlameDetector>();
            individualsCalculatedForDecrease = new FixedSizedQueue<Individual>(50);
        }
    }
}
