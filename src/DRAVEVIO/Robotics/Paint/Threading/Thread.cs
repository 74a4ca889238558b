using System;
using DRAVEVIO.Robotics.Paint.Logging;
using System.Threading;
using System.Runtime.CompilerServices;

namespace DRAVEVIO.Robotics.Paint.Threading
{
    /// <summary>
    /// Subclasses implement Main, which runs once per Start on a background thread. Finished
    /// reports true when Main returns normally and false when Stop ends the thread.
    /// </summary>
    public abstract class Thread : IDisposable
    {
        protected bool m_bThreadIsRunning = false;
        protected System.Threading.Thread m_Thread = null;

        protected abstract void Main();

        private Handler<Thread, bool> m_Finished;
        public event Handler<Thread, bool> Finished
        {
            // Synchronized add and remove lock on this instance, so subscriptions made from
            // several threads at once do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_Finished += value;
            }
        
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_Finished -= value;
            }
        }

        public Thread()
        {
            CreateThread();
        }

        private void CreateThread()
        {
            // A stopped thread object cannot be started again. Stop sets m_Thread to null so that
            // the next Start creates a fresh one here, as it does once Main has returned.
            if (m_Thread == null || (m_Thread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
            {
                m_Thread = new System.Threading.Thread(ThreadProc);
                // Background, so a thread that is still running does not keep the process alive.
                m_Thread.IsBackground = true;
            }
        }

        ~Thread()
        {
            Dispose();
        }

        public string Name
        {
            get
            {
                if (m_Thread != null)
                    return m_Thread.Name;

                return "";
            }
            set
            {
                if (m_Thread != null)
                    m_Thread.Name = value;
            }
        }

        public virtual void Dispose()
        {
            // Does nothing once Stop or an earlier Dispose has cleared m_Thread.
            if (m_Thread == null) return;

            lock (m_Thread)
            {
                if (m_bThreadIsRunning)
                    m_Thread.Abort();
                m_Thread = null;
            }
            GC.SuppressFinalize(this);
        }

        protected System.Threading.ThreadPriority Priority
        {
            get { return m_Thread.Priority; }
            set { m_Thread.Priority = value; }
        }

        internal void ThreadProc()
        {
            m_bThreadIsRunning = true;
            try
            {
                Main();
                // Raised on the worker thread only when Main did not throw. An exception is logged
                // and no Finished event follows.
                if (m_Finished != null) m_Finished(this, true);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            m_bThreadIsRunning = false;
        }

        /// <summary>
        /// start thread in background with pirority ThreadPriority.Normal 
        /// </summary>
        /// <returns>false if thread already running</returns>
        public bool Start()
        {
            return Start(System.Threading.ThreadPriority.Normal);
        }

        /// <summary>
        /// start thread in background at background
        /// </summary>
        /// <param name="priority">set the thread 's priority</param>
        /// <returns>false if thread already running</returns>
        public bool Start(System.Threading.ThreadPriority priority)
        {
            // Returns false without touching the running thread. A thread that has finished is
            // reported as not running.
            if (m_Thread != null && m_bThreadIsRunning)
            {
                Log.Msg(Log.Severity.DEBUG, "Thread::Start: Thread already running");
                return false;
            }
            CreateThread();
            lock (m_Thread)
            {
                // Set before Start: a Main that returns at once leaves a dead thread, whose
                // priority can no longer be set.
                m_Thread.Priority = priority;
                m_Thread.Start();
            }

            return true;
        }

        public bool Stop()
        {
            if (m_Thread == null)
                return true;

            lock (m_Thread)
            {
                // A thread cannot stop itself through this method. Calling Stop from inside Main
                // throws to the caller instead.
                if (m_Thread == System.Threading.Thread.CurrentThread)
                {
                    Exception e = new Exception("Aborting this thread");
                    Log.Exception(e);
                    throw e;
                }

                m_Thread.Abort();
                m_Thread = null;
                m_bThreadIsRunning = false;
                // Raised on the caller's thread while the lock is held, with false meaning the
                // thread was stopped.
                if (m_Finished != null) m_Finished(this, false);
            }

            return true;
        }
    }
}
