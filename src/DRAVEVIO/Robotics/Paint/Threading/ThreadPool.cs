/*
 * Runs queued callbacks on a fixed set of background threads that the constructor starts.
 * QueueWorkItem appends a job under the list lock and signals an AutoResetEvent. Each worker wakes
 * on that signal or after one second, then drains the list oldest-first through GetJob, so one
 * signal is enough for a whole batch. A callback's exception is logged and the worker goes on to
 * the next job. Dispose aborts every worker, and any jobs still queued are not run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Threading
{
    public class ThreadPool<T> : IDisposable
    {
        public ThreadPool(int threads)
        {
            m_EventJob = new AutoResetEvent(false);
            m_Jobs = new List<ThreadPoolJob>();
            
            m_Threads = new System.Threading.Thread[threads];
            for (int i = 0; i < m_Threads.Length; i++)
            {
                m_Threads[i] = new System.Threading.Thread(this._Execute);
                m_Threads[i].Name = "ThreadPool " + (i + 1);
                m_Threads[i].IsBackground = true;
                m_Threads[i].Start();
            }
        }

        public void QueueWorkItem(WaitCallback callBack, T state)
        {
            ThreadPoolJob job = new ThreadPoolJob(callBack, state);
            lock (m_Jobs)
            {
                m_Jobs.Add(job);
            }

            m_EventJob.Set();
        }

        /// <summary>
        /// Finds the first queued job whose argument the comparer matches against userData and
        /// replaces that argument with userData; the job stays queued. Returns false for a null
        /// comparer or when nothing matches.
        /// </summary>
        public bool RemoveJobWith(JobEqualsHandler comparer, T userData)
        {
            if (comparer == null) 
                return false;

            lock (m_Jobs)
            {
                foreach (ThreadPoolJob t in m_Jobs)
                    if (comparer(t.JobArgument, userData))
                    {
                        t.JobArgument = userData;
                        return true;
                    }
            }

            return false;
        }

        private void _Execute()
        {
            while (true)
            {
                // The one-second timeout lets a worker pick up jobs whose signal went to another
                // worker, since an AutoResetEvent releases only one waiter per Set.
                m_EventJob.WaitOne(1000, false);
                ThreadPoolJob job = null;
                while ((job = GetJob()) != null)
                {
                    try
                    {
                        job.WaitCallback(job.JobArgument);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(e);
                    }
                }//while job all processed
            }//while not at the end
        }

        /// <summary>
        /// Removes and returns the oldest job, or null when the list is empty; taking it under the
        /// lock keeps two workers from getting the same job.
        /// </summary>
        private ThreadPoolJob GetJob()
        {                
            ThreadPoolJob job = null;

            lock (m_Jobs)
            {
                if (m_Jobs.Count > 0)
                {
                    job = m_Jobs[0];
                    m_Jobs.RemoveAt(0);
                }
            }
            return job;
        }

        public void Dispose()
        {
            for (int i = 0; i < m_Threads.Length; i++)
                m_Threads[i].Abort();

            GC.SuppressFinalize(this);
        }

        private class ThreadPoolJob
        {
            private WaitCallback m_WaitCallback;

            public WaitCallback WaitCallback
            {
                get { return m_WaitCallback; }
            }

            public T JobArgument { get; set; }
            
            public ThreadPoolJob(WaitCallback callback, T state)
            {
                m_WaitCallback = callback;
                JobArgument = state;
            }

        }

        private AutoResetEvent m_EventJob;
        private List<ThreadPoolJob> m_Jobs;
        private System.Threading.Thread[] m_Threads;

    }

}
