/*
 * Runs queued Work units, which are background workers, one at a time. RunAsync and ForceRun start
 * the unit at the head of the queue and attach work_RunWorkerCompleted to it. That handler fires
 * WorkCompleted, dequeues the unit and calls RunNext, so the queue moves forward only through
 * completion callbacks. The running unit stays at the head until it finishes, so the reorder and
 * remove methods leave CurrentWorkUnit alone and use index 1 as the top. Those methods take
 * lockingObject, rebuild Queue from a list, then raise property notifications and, optionally,
 * QueueChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Insight
{
    public class QueuedWorkManager<T> : INotifyPropertyChanged where T : Work
    {
        /// <summary>
        /// While a unit runs, it is the head of this queue. The reorder and remove methods replace
        /// the whole instance, so a held reference goes stale.
        /// </summary>
        private Queue<T> queue = new Queue<T>();
        /// <summary>
        /// Enqueue, Dequeue and Peek do not take this lock themselves; AddToQueue, AddItems,
        /// RunNext and AddItemToTop take it around their calls.
        /// </summary>
        private object lockingObject = new object();

        private double progress;
        private string progressMessage;
        private bool progressIndeterminate;

        private T currentWorkUnit;
        private T previousWorkUnit;
        private bool inProgress;
        //queue running
        private bool autoContinue = true;
        /// <summary>
        /// Read when a unit completes or RunNext runs, and reset to false whenever the queue stops.
        /// </summary>
        private bool forceStop;

        /// <summary>
        /// While set, a finishing unit is parked in PausedWorker instead of advancing the queue.
        /// </summary>
        internal bool PauseQueueFlag;
        internal T PausedWorker;

        internal QueuedWorkManager()
        {
        }

        public double Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Progress");
            }
        }

        public string ProgressMessage
        {
            get { return progressMessage; }
            set
            {
                progressMessage = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ProgressMessage");
            }
        }

        public bool ProgressIndeterminate
        {
            get { return progressIndeterminate; }
            set
            {
                progressIndeterminate = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ProgressIndeterminate");
            }
        }

        public Queue<T> Queue
        {
            get { return queue; }
            set { queue = value; }
        }

        public System.Collections.ObjectModel.ObservableCollection<T> ObservableQueue
        {
            // Returns a new snapshot on each read, so edits to it never reach Queue;
            // NotifyQueueChanged raises this name so bindings read it again.
            get { return new System.Collections.ObjectModel.ObservableCollection<T>(Queue); }
        }

        internal T CurrentWorkUnit
        {
            get { return currentWorkUnit; }
            set
            {
                // Only a real change moves the old unit into PreviousWorkUnit, so setting
                // default(T) after a run records that unit as previous. Setting the same value
                // still raises all three notifications.
                if (value != currentWorkUnit)
                {
                    PreviousWorkUnit = currentWorkUnit;
                    currentWorkUnit = value;
                }
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentWorkUnit");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ObservableQueue");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Queue");
            }
        }

        public T PreviousWorkUnit
        {
            get { return previousWorkUnit; }
            set { previousWorkUnit = value; }
        }

        public bool InProgress
        {
            get { return inProgress; }
            set
            {
                inProgress = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "InProgress");
                // Clearing InProgress also clears CurrentWorkUnit, which shifts the last unit into
                // PreviousWorkUnit.
                if (!inProgress) { CurrentWorkUnit = default(T); }
            }
        }

        public bool AutoContinue
        {
            get { return autoContinue; }
            set
            {
                autoContinue = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoContinue");
            }
        }

        public bool ForceStop
        {
            get { return forceStop; }
            set
            {
                forceStop = value;
            }
        }

        /// <summary>
        /// Example: with A running at the head and asTopPriority set, newWork lands at index 1, so
        /// it runs right after A and does not interrupt it; RunNext returns early while A is busy.
        /// </summary>
        internal void RunAsync(T newWork = null, bool asTopPriority = false)
        {
            InProgress = true;
            if (newWork != null)
            {
                AddToQueue(newWork, asTopPriority);
            }

            RunNext();
        }

        internal void AddToQueue(T work, bool asTopPriority = false)
        {
            lock (lockingObject)
            {
                // QueueChanged is held back here when asTopPriority is set, because MoveItemToTop
                // fires it after the move. A duplicate is not enqueued again, but it is still
                // moved to the top.
                Enqueue(work, fireEvent: !asTopPriority);
                if (asTopPriority)
                {
                    MoveItemToTop(work);
                }
            }
        }

        internal void AddItems(List<T> work, bool fireEvent = true)
        {
            lock (lockingObject)
            {
                // Items are enqueued without notifying, and duplicates are skipped, so listeners
                // get one notification after the lock is released.
                work.ForEach(w => Enqueue(w, fireEvent: false));
            }
            NotifyQueueChanged(fireEvent);
        }

        internal void ForceRun()
        {
            // Unlike RunNext, this ignores AutoContinue and ForceStop, and its Peek fires
            // QueueChanged.
            if (InProgress || Queue.Count == 0) return;
            InProgress = true;
            CurrentWorkUnit = Peek();
            CurrentWorkUnit.RunWorkerCompleted += work_RunWorkerCompleted;
            CurrentWorkUnit.RunWorkerAsync();
            FireEvent(WorkStarted, CurrentWorkUnit);
        }

        internal void work_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var work = sender as T;
            // Detaching first means each subscription handles exactly one completion; RunNext
            // subscribes again whenever it starts a unit.
            work.RunWorkerCompleted -= work_RunWorkerCompleted;
            // The handler is already detached, so RestartQueue replays this call itself with the
            // parked unit.
            if (PauseQueueFlag) { PausedWorker = work; return; }
            // A completion from a unit that is no longer current is ignored after detaching.
            if (work == CurrentWorkUnit)
            {
                if (!ForceStop)
                {
                    FireEvent(WorkCompleted, CurrentWorkUnit);
                    Dequeue();
                    RunNext();
                }
                else
                {
                    // On a forced stop the finished unit is still completed and dequeued before
                    // the queue stops.
                    FireEvent(WorkCompleted, CurrentWorkUnit);
                    Dequeue();
                    // InProgress is cleared before ForceStop is reset, so listeners to
                    // QueueStopped see a stopped, non-forced state.
                    InProgress = false;
                    ForceStop = false;
                    FireEvent(QueueStopped, this);
                }
            }
        }

        /// <summary>
        /// Returns true only on the call that sets the flag. PausedWorker is cleared so an older
        /// parked unit is not replayed. A running unit keeps running.
        /// </summary>
        internal bool PauseQueue()
        {
            if (!PauseQueueFlag)
            {
                PausedWorker = null;
                PauseQueueFlag = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The handler is replayed with null event args, which work_RunWorkerCompleted never reads.
        /// If nothing finished during the pause, the running unit's handler is still attached and
        /// advances the queue later.
        /// </summary>
        internal void RestartQueue()
        {
            PauseQueueFlag = false;
            if (PausedWorker != null)
            {
                work_RunWorkerCompleted(PausedWorker, null);
            }
            PausedWorker = null;
        }

        private void RunNext()
        {
            lock (lockingObject)
            {
                // A busy unit will call back on completion, which calls RunNext again, so
                // returning here loses nothing.
                if (CurrentWorkUnit != null && CurrentWorkUnit.IsBusy) return;
                // After this stop branch, the empty check below still runs and may fire QueueEmpty
                // too.
                if (!AutoContinue || ForceStop)
                {
                    InProgress = false;
                    ForceStop = false;
                    FireEvent(QueueStopped, this);
                }
                else if (Queue.Count > 0)
                {
                    // The head is only peeked; it is removed by Dequeue when it completes, which
                    // keeps it in slot 0 for the whole run.
                    CurrentWorkUnit = Peek(fireEvent: false);
                    CurrentWorkUnit.RunWorkerCompleted += work_RunWorkerCompleted;
                    if (!CurrentWorkUnit.IsBusy)
                    {
                        CurrentWorkUnit.RunWorkerAsync();
                    }
                    FireEvent(WorkStarted, CurrentWorkUnit);
                }
                // Example: with only A queued, A starts and the count stays 1. After A completes,
                // Dequeue leaves 0, the next RunNext skips the start branch and reaches here, and
                // QueueEmpty fires.
                if (Queue.Count == 0)
                {
                    InProgress = false;
                    if (QueueEmpty != null) FireEvent(QueueEmpty, this);
                }
            }
        }

        internal void Enqueue(T workItem, bool fireEvent = true)
        {
            // A duplicate, judged by Equals, is dropped without any notification.
            if (!Queue.Any(w => w.Equals(workItem)))
            {
                Queue.Enqueue(workItem);
                NotifyQueueChanged(fireEvent);
            }
        }

        /// <summary>
        /// This removes the head and clears CurrentWorkUnit even when the queue was already empty,
        /// because it assumes the head is the unit that just ran.
        /// </summary>
        internal void Dequeue(bool fireEvent = true)
        {
            if (Queue.Count > 0)
            {
                Queue.Dequeue();
            }
            CurrentWorkUnit = default(T);
            NotifyQueueChanged(fireEvent);
        }

        internal T Peek(bool fireEvent = true)
        {
            // Queue.Peek throws InvalidOperationException on an empty queue; ForceRun and RunNext
            // check Count before calling this.
            var t = Queue.Peek();
            NotifyQueueChanged(fireEvent);
            return t;
        }

        /// <summary>
        /// This only moves an item downward. Example: with [A,B,C,D], moving B below D removes B to
        /// give [A,C,D], finds D at 2 and inserts at 3, giving [A,C,D,B]. It returns true whether
        /// or not anything moved.
        /// </summary>
        internal bool MoveItemBelow(T item, T marker, bool fireEvent = true)
        {
            lock (lockingObject)
            {
                var list = Queue.ToList();

                int itemIndex = list.IndexOf(item);
                int markerIndex = list.IndexOf(marker);

                if (itemIndex < markerIndex && item != CurrentWorkUnit)
                {
                    list.Remove(item);
                    list.Insert((list.IndexOf(marker) + 1), item);
                    Queue = new Queue<T>(list);
                    NotifyQueueChanged(fireEvent);
                }

                return true;
            }
        }

        internal bool MoveItem(T item, bool up, bool fireEvent = true)
        {
            return MoveItems(new List<T>(1) { item }, up, fireEvent);
        }

        internal bool MoveItems(List<T> items, bool up, bool fireEvent = true)
        {
            lock (lockingObject)
            {
                // Nothing moves if the running unit is among the items, because the running unit
                // must stay at the head.
                if (items.Count > 0 && !items.Contains(CurrentWorkUnit))
                {
                    var list = Queue.ToList();
                    //the first item get the top(+1 is due to the first item is the progressing one)
                    if (!up) items.Reverse();

                    int i, dest;
                    // Slot 0 belongs to the running unit, so upward moves stop at index 1 when a
                    // unit is current.
                    int offset = CurrentWorkUnit == null ? 0 : 1;
                    int limit = up ? offset : list.Count - 1;
                    foreach (T t in items)
                    {
                        i = list.IndexOf(t);
                        // Each item swaps one step with its neighbour. Example: with [X,A,B,C], X
                        // running, moving [B,C] up swaps B to index 1, giving [X,B,A,C], then C to
                        // index 2, giving [X,B,C,A].
                        dest = up ? Math.Max(i - 1, limit) : Math.Min(i + 1, limit);
                        if (i != dest)
                        {
                            list[i] = list[dest];
                            list[dest] = t;
                        }
                        else
                            limit = up ? dest + 1 : dest - 1;
                    }
                    Queue = new Queue<T>(list);
                    NotifyQueueChanged(fireEvent);
                    return true;
                }

                return false;
            }
        }

        internal bool MoveItemToTop(T item, bool fireEvent = true)
        {
            return MoveItemsToTop(new List<T>(1) { item }, fireEvent);
        }

        internal bool MoveItemsToTop(List<T> items, bool fireEvent = true)
        {
            lock (lockingObject)
            {
                if (items.Count > 0 && !items.Contains(CurrentWorkUnit))
                {
                    var list = Queue.ToList();
                    int offset = CurrentWorkUnit == null ? 0 : 1;
                    //the first item get the top
                    items.Reverse();
                    foreach (T t in items)
                    {
                        list.Remove(t);
                        list.Insert(offset, t);
                    }

                    Queue = new Queue<T>(list);
                    NotifyQueueChanged(fireEvent);
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// The completion handler is subscribed here and the unit is moved to the top, but nothing
        /// is started; QueueChanged comes from MoveItemToTop only.
        /// </summary>
        internal void AddItemToTop(T newWork, bool fireEvent = true)
        {
            if (newWork != null)
            {
                lock (lockingObject)
                {
                    newWork.RunWorkerCompleted += work_RunWorkerCompleted;
                    Enqueue(newWork, fireEvent: false);
                    MoveItemToTop(newWork, fireEvent);
                }
            }
        }

        internal bool RemoveItem(T item, bool fireEvent = true)
        {
            lock (lockingObject)
            {
                // Returns true even when the item is not in the queue; only null or the running
                // unit is refused.
                if (item != null && item != CurrentWorkUnit)
                {
                    var list = Queue.ToList();
                    list.Remove(item);
                    Queue = new Queue<T>(list);
                    NotifyQueueChanged(fireEvent);
                    return true;
                }

                return false;
            }
        }

        internal bool RemoveItems(List<T> items, bool fireEvent = true)
        {
            lock (lockingObject)
            {
                // Removes the running unit from the caller's list itself, so the rest are still
                // removed and the running unit survives.
                if (items.Contains(CurrentWorkUnit))
                {
                    items.Remove(CurrentWorkUnit);
                }
                if (items.Count > 0)
                {
                    var list = Queue.ToList();
                    // Except also drops repeated entries, which Enqueue never lets in anyway.
                    list = list.Except(items).ToList();
                    Queue = new Queue<T>(list);
                    NotifyQueueChanged(fireEvent);
                    return true;
                }

                return false;
            }
        }

        private void NotifyQueueChanged(bool fireEvent = true)
        {
            // The three property notifications are always raised; fireEvent controls only
            // QueueChanged.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Queue");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ObservableQueue");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CurrentWorkUnit");
            if (fireEvent) FireEvent(QueueChanged, this);
        }

        internal void ReportProgress(double percentComplete)
        {
            if (ProgressIndeterminate)
            {
                ProgressIndeterminate = false;
            }
            // Example: going from 12.7 to 13.2 floors to 12 and 13, a difference of 1, so
            // listeners are notified; going from 12.1 to 12.9 only stores the value. The field is
            // written directly so the Progress setter does not notify on every call.
            var flag = Math.Abs(Math.Floor(percentComplete) - Math.Floor(progress)) >= 1;    // Only refresh each percent changed
            progress = percentComplete;
            if (flag)
            {
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Progress");
                ProgressMessage = progress.ToString();

                // A report of 0 clears the message instead of showing "0% Complete".
                if (percentComplete == 0)
                {
                    ProgressMessage = "";
                    return;
                }

                // At 99 and above the percentage is replaced by a completing caption.
                if (percentComplete >= 99)
                {
                    ProgressMessage = "Task : Completing...";
                    return;
                }

                // Math.Round uses banker's rounding: 42.6 gives "Task : 43% Complete", and 42.5
                // gives 42.
                ProgressMessage = "Task : " + Math.Round(percentComplete) + "% Complete";
            }
        }

        internal void ReportProgress(string message)
        {
            ProgressMessage = message;
        }

        internal virtual void ResetProgress()
        {
            // ReportProgress(0) notifies only when the old value floors to 1 or more, so the
            // message is cleared below either way. This also turns off indeterminate mode.
            ReportProgress(0);
            ProgressMessage = "";
        }

        internal virtual void MakeProgressIndeterminate(string caption)
        {
            // Indeterminate mode stays on until the next numeric ReportProgress turns it off.
            ProgressMessage = caption;
            ProgressIndeterminate = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes null event args. The sender is the work unit for WorkStarted and WorkCompleted,
        /// and the manager for the queue events.
        /// </summary>
        internal void FireEvent(EventHandler eventToFire, object sender = null)
        {
            if (eventToFire != null)
                eventToFire(sender, null);
        }

        internal event EventHandler WorkCompleted;
        internal event EventHandler WorkStarted;
        internal event EventHandler QueueChanged;
        internal event EventHandler QueueStopped;
        internal event EventHandler QueueEmpty;
    }

    /// <summary>
    /// A BackgroundWorker that runs DoWorkAction with Data on the worker thread, then
    /// WorkCompletedAction with Data when it finishes.
    /// </summary>
    public class Work : BackgroundWorker
    {
        internal object Data { get; set; }
        internal Action<object> DoWorkAction { get; set; }
        internal Action<object> WorkCompletedAction { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Chains to the four-argument constructor with no completion action and null Data.
        /// </summary>
        internal Work(Action doWork, string description)
            : this(
                d => doWork(),
                null,
                description,
                null
                )
        {
        }

        internal Work(Action doWork, Action workCompleted, string description)
        {
            // Parameterless actions are wrapped to ignore Data, which stays null here.
            if (doWork != null) DoWorkAction = d => doWork();
            if (workCompleted != null) WorkCompletedAction = d => workCompleted();
            Description = description;
            DoWork += Work_DoWork;
            // Subscribed in the constructor, before the manager's handler, so WorkCompletedAction
            // runs before the queue advances. It also runs when DoWorkAction threw, after the
            // error is shown under the work's description.
            RunWorkerCompleted += Work_RunWorkerCompleted;
        }

        internal Work(Action<object> doWork, Action<object> workCompleted, string description, object data)
        {
            Data = data;
            DoWorkAction = doWork;
            WorkCompletedAction = workCompleted;
            Description = description;
            DoWork += Work_DoWork;
            RunWorkerCompleted += Work_RunWorkerCompleted;
        }

        private void Work_DoWork(object sender, DoWorkEventArgs e)
        {
            // An exception thrown here is caught by BackgroundWorker and arrives as e.Error in the
            // completion handler.
            if (DoWorkAction != null) DoWorkAction(Data);
        }

        private void Work_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Shown through a delegate, so compiling this handler does not load InsightApp, whose
            // WPF fields Mono (which runs the queue without WPF) cannot load.
            if (e.Error != null) new Action(() => InsightApp.IssueError(e.Error, Description))();
            // Runs whether or not the work threw, after any error has been reported.
            if (WorkCompletedAction != null) WorkCompletedAction(Data);
        }

        public override string ToString()
        {
            // Lets list bindings and the ObservableQueue display show the description.
            return Description;
        }
    }
}
