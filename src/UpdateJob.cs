    /*
     * Runs the shared-folder synchronisation in the background on a schedule. IsReady starts a
     * worker thread and a timer, and both the timer and Signal release a semaphore that the worker
     * waits on. Each release leads to one pass of communityRepoSync. A pass connects a SyncClient
     * to the configured server and account, runs a FolderSynchronizer on the shared folder, and
     * reports through the started, finished and failed handlers.
     */
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public sealed class UpdateJob : ISyncSession
    {
        public UpdateJob(string serverAddress, string accountName, TimeSpan interval)
        {
            this.status = default(JobStatus);
            this.serverAddress = serverAddress;
            this.accountName = accountName;
            // The constructor's interval replaces the one-minute default, while the 20-second
            // first delay stays fixed.
            this.interval = interval;
        }

        public JobStatus getUpdateResult()
        {
            return this.status;
        }

        public void Attach(ISyncObserver observer)
        {
            this.observer = observer;
        }

        public bool validateOptions()
        {
            return true;
        }

        /// <summary>
        /// Each call starts another worker and timer; the worker is a background thread, so it does
        /// not keep the process alive.
        /// </summary>
        public bool IsReady()
        {
            this.worker = new Thread(new ThreadStart(WorkerLoop));
            this.worker.IsBackground = true;
            this.worker.Start();
            // The first tick comes after initialDelay, then one every interval.
            this.timer = new Timer(new TimerCallback(OnTimer), null, this.initialDelay, this.interval);
            return true;
        }

        public bool IsLocked()
        {
            return true;
        }

        public bool IsCompleted()
        {
            return true;
        }

        public bool IsCancelled()
        {
            return true;
        }

        public bool IsReady2()
        {
            return true;
        }

        public string getName()
        {
            return StringTable.Lookup(1269178803);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddStarted(EventHandler handler)
        {
            this.startedHandler = (EventHandler)Delegate.Combine(this.startedHandler, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveStarted(EventHandler handler)
        {
            this.startedHandler = (EventHandler)Delegate.Remove(this.startedHandler, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddFinished(EventHandler handler)
        {
            this.finishedHandler = (EventHandler)Delegate.Combine(this.finishedHandler, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveFinished(EventHandler handler)
        {
            this.finishedHandler = (EventHandler)Delegate.Remove(this.finishedHandler, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddFailed(EventHandler handler)
        {
            this.failedHandler = (EventHandler)Delegate.Combine(this.failedHandler, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveFailed(EventHandler handler)
        {
            this.failedHandler = (EventHandler)Delegate.Remove(this.failedHandler, handler);
        }

        /// <summary>
        /// The semaphore holds at most one release, so a tick while a run is already pending throws
        /// SemaphoreFullException, which is swallowed. Several ticks therefore collapse into a
        /// single run.
        /// </summary>
        private void OnTimer(object state)
        {
            try
            {
                this.signal.Release();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loops forever, doing one synchronisation per release, so passes on one worker never
        /// overlap and the handlers are raised on this thread.
        /// </summary>
        private void WorkerLoop()
        {
            for (;;)
            {
                this.signal.WaitOne();
                this.communityRepoSync();
            }
        }

        public bool IsRunning()
        {
            return this.running;
        }

        public DateTime GetLastRunTime()
        {
            return this.lastRunTime;
        }

        /// <summary>
        /// Asks for an immediate run, with the same collapsing rule as the timer.
        /// </summary>
        public void Signal()
        {
            try
            {
                this.signal.Release();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The running flag makes a pass return at once while another is still in progress.
        /// </summary>
        private void communityRepoSync()
        {
            if (this.running)
            {
                return;
            }
            this.running = true;
            Console.Out.WriteLine(StringTable.Lookup(1269178706));
            if (this.startedHandler != null)
            {
                // Handlers receive null instead of an EventArgs instance.
                this.startedHandler(this, null);
            }
            ISyncRemote communityRepository;
            // If the client cannot be created the pass ends here: failed is raised, but finished
            // is not, and lastRunTime keeps its old value.
            try
            {
                communityRepository = new SyncClient(this.serverAddress, this.accountName);
            }
            catch (Exception exception)
            {
                Console.Out.WriteLine(StringTable.Lookup(1269178701) + exception.ToString());
                this.running = false;
                Console.Out.WriteLine(StringTable.Lookup(1269178641) + exception.ToString());
                if (this.failedHandler != null)
                {
                    this.failedHandler(this, null);
                }
                return;
            }
            FolderSynchronizer synchronizer = new FolderSynchronizer(AppPaths.GetInstance().GetFolder(FolderKind.SharedFolder), communityRepository);
            // A failing synchronisation raises failed and then falls through, so finished is
            // raised too and lastRunTime is updated.
            try
            {
                synchronizer.Run();
            }
            catch (Exception exception)
            {
                Console.Out.WriteLine(StringTable.Lookup(1269178577) + exception.ToString());
                if (this.failedHandler != null)
                {
                    this.failedHandler(this, null);
                }
            }
            this.lastRunTime = DateTime.Now;
            this.running = false;
            Console.Out.WriteLine(StringTable.Lookup(1269178606));
            if (this.finishedHandler != null)
            {
                this.finishedHandler(this, null);
            }
        }

        private JobStatus status;

        private ISyncObserver observer;

        private Thread worker;

        private Timer timer;

        private string serverAddress;

        private string accountName;

        private EventHandler startedHandler;

        private EventHandler finishedHandler;

        private EventHandler failedHandler;

        private TimeSpan initialDelay = new TimeSpan(0, 0, 0, 20);

        private TimeSpan interval = new TimeSpan(0, 0, 1, 0);

        /// <summary>
        /// Starts with no releases and a maximum count of one, so at most one run can be pending.
        /// </summary>
        private Semaphore signal = new Semaphore(0, 1);

        private bool running;

        private DateTime lastRunTime;
    }
