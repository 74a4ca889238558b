/*
 * Runs queued jobs one at a time, oldest first, on the single background thread of the Thread base
 * class, which runs Main once Start is called. AddJob enqueues under the queue lock and signals
 * m_EventNewJob; Main waits up to a second for that signal, then drains the whole queue and logs
 * any exception a job throws. After each job the OnJobFinished subscribers are called, by default
 * on a new thread per job. Cancel and CancelAll abort the running thread through Stop and start a
 * fresh one. Dispose asks the loop to end before the base class aborts it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Logging;
using System.Runtime.CompilerServices;

namespace DRAVEVIO.Robotics.Paint.Threading
{
    /// <summary>
    /// the user can add jobs (JobBase Inherited) to be executed in this thread
    /// </summary>
    public class WorkerThread : Thread, IDisposable
    {
        public abstract class JobBase
        {
            public object Tag;
            public abstract void Main();
        }

        /// <summary>
        /// a job based on system.action
        /// </summary>
        public class JobBaseAction : JobBase
        {
            /// <summary>
            /// a job based on system.action
            /// </summary>
            public System.Action Job { get; set; }

            public override void Main()
            {
                Job();
            }
        }

        public delegate void WorkerThread_JobFinished(JobBase job);
        private WorkerThread_JobFinished m_JobFinished;
        public event WorkerThread_JobFinished OnJobFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_JobFinished += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_JobFinished -= value; }
        }

        private bool m_bEventOnDifferentThread;
        public bool EventOnDifferentThread
        {
            get { return m_bEventOnDifferentThread; }
            set { m_bEventOnDifferentThread = value; }
        }

        public bool DoJob;
        private Queue<JobBase> m_Jobs;
        protected AutoResetEvent m_EventNewJob;
        private volatile bool m_bIdle;
        private int m_MaxQueuedJobs;

        public WorkerThread() : this(-1) { }

        /// <summary>
        /// A maxQueuedJobs of zero or less leaves the queue unbounded; the default constructor
        /// passes -1.
        /// </summary>
        public WorkerThread(int maxQueuedJobs)
        {
            m_MaxQueuedJobs = maxQueuedJobs;
            DoJob = true;
            m_Jobs = new Queue<JobBase>();
            m_EventNewJob = new AutoResetEvent(false);
            m_bEventOnDifferentThread = true;
            m_bIdle = true;
        }

        /// <summary>
        /// Clearing DoJob ends Main's loop within about a second of waiting; this polls up to 10
        /// times at 100 ms, then base.Dispose aborts a thread that is still running, for example
        /// one inside a long job.
        /// </summary>
        public override void Dispose()
        {
            DoJob = false;
            int timeout = 10;
            while (m_bThreadIsRunning && timeout-- > 0)
            {
                System.Threading.Thread.Sleep(100);
            }
            base.Dispose();
            GC.SuppressFinalize(this);
        }

        ~WorkerThread()
        {
            Dispose();
        }

        protected override void Main()
        {
            while (DoJob)
            {
                // m_bIdle is true while waiting and false while draining; Cancel and CancelAll do
                // nothing while it is true.
                m_bIdle = true;
                if (m_EventNewJob.WaitOne(1000, false))
                {
                    m_bIdle = false;
                    JobBase job;
                    bool anyJob;
                    lock (m_Jobs)
                    {
                        anyJob = m_Jobs.Count > 0;
                    }

                    // If DoJob was cleared during the wait, the loop ends without running the
                    // queued jobs.
                    if (!DoJob) continue;
                    if (anyJob)
                    {

                        while (m_Jobs.Count > 0)
                        {
                            // Each job is dequeued before it runs, so aborting the thread in
                            // Cancel loses only that job.
                            lock (m_Jobs) job = m_Jobs.Dequeue();
                            if (job != null)
                            {
                                try
                                {
                                    job.Main();
                                }
                                catch (Exception e)
                                {
                                    Log.Exception(e);
                                }

                                if (m_JobFinished != null)
                                {
                                    JobFinished f = new JobFinished(this, job);
                                    // When set, each finished job gets a new thread for its event,
                                    // so a slow handler does not hold up the queue; otherwise
                                    // handlers run on the worker thread and their exceptions are
                                    // logged.
                                    if (m_bEventOnDifferentThread)
                                    {
                                        new System.Threading.Thread(f.ThreadProc).Start();
                                    }
                                    else try
                                        {
                                            if (m_JobFinished != null) m_JobFinished(job);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Exception(e);
                                        }
                                    f = null;
                                }
                                job = null;
                            }
                        }
                    }
                }
            }
        }

        internal class JobFinished
        {
            public JobBase Job;
            public WorkerThread Worker;

            public JobFinished(WorkerThread workerThread, JobBase jobBase)
            {
                Worker = workerThread;
                Job = jobBase;
            }

            public void ThreadProc()
            {
                if (Worker == null || Job == null) return;

                try
                {
                    if (Worker.m_JobFinished != null) Worker.m_JobFinished(Job);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }
        }

        public void AddJob(JobBase newJob)
        {
            lock (m_Jobs)
            {
                m_Jobs.Enqueue(newJob);
                // Drops the oldest queued jobs until the count is back at the limit; for example,
                // with a limit of 2 and two jobs waiting, adding a third drops the first.
                while (m_MaxQueuedJobs > 0 && m_Jobs.Count > m_MaxQueuedJobs)
                {
                    Log.Msg(Log.Severity.Warning, GetType().ToString() + "::AddJob(..): Max jobs queued reached, dropping queued job " + newJob.ToString());
                    m_Jobs.Dequeue();
                }
            }

            m_EventNewJob.Set();
        }

        public int JobsInQueue
        {
            get
            {
                int num;
                lock (m_Jobs)
                {
                    num = m_Jobs.Count;
                }

                return num;
            }
        }

        /// <summary>
        /// Aborts the job in progress by stopping the thread, then starts a new thread and signals
        /// it so the rest of the queue runs at once. Stop throws when called from the worker thread
        /// itself, so a job cannot cancel itself this way.
        /// </summary>
        public void Cancel()
        {
            if (m_bIdle) return;

            Stop();
            Start();
            m_EventNewJob.Set();
        }

        /// <summary>
        /// Like Cancel, but empties the queue between stopping and restarting, so no queued job
        /// runs.
        /// </summary>
        public void CancelAll()
        {
            if (m_bIdle) return;

            Stop();

            lock (m_Jobs)
            {
                m_Jobs.Clear();
            }
            Start();
            m_EventNewJob.Set();
        }
    }
}
