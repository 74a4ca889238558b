/*
 * Runs a subclass's Initialize on a thread-pool thread and reports the outcome to waiters and
 * subscribers. A subclass calls StartInitialize, which queues _Initialize. The worker records the
 * result and marks the instance done under a lock on the instance. It then signals the
 * manual-reset event and calls each handler subscribed so far with the success flag. A handler
 * added after completion still gets a call, because the add accessor queues
 * FireInitializationFinished for it. Exceptions from Initialize and from handlers are logged and
 * do not leave the worker.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Threading
{
    /// <summary>
    /// This class is used to do a background initialisation
    /// </summary>
    public abstract class BackgroundInitialization : IBackgroundInitialization
    {
        /// <summary>
        /// the initialisation was already done
        /// </summary>
        private bool m_bInitialized;
        /// <summary>
        /// the initialisation was succeeded
        /// </summary>
        private bool m_bInitializationSucceeded;
        /// <summary>
        /// Created unset and set once by the worker; it then stays signalled, so later waits return
        /// at once.
        /// </summary>
        private readonly ManualResetEvent m_eventInitializationFinished;

        /// <summary>
        /// Runs on a thread-pool thread; returning false and throwing both end as a failed
        /// initialisation.
        /// </summary>
        protected abstract bool Initialize();
        private event InitializationFinishedEventHandler m_InitializationFinished;

        public bool Initialized
        {
            get
            {
                // Reports the success flag, so it reads false both before the worker finishes and
                // after a failed run.
                return m_bInitializationSucceeded;
            }
        }

        /// <summary>
        /// call the InitializationFinished event
        /// </summary>
        public event InitializationFinishedEventHandler InitializationFinished
        {
            // Synchronized with the worker's setting of m_bInitialized, so a handler is either in
            // the list it calls or queued here, never both.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_InitializationFinished += value;
                try
                {
                    // Only a late subscriber gets its own queued call; an earlier one is already
                    // in the list the worker copies.
                    if (m_bInitialized)
                    {
                        // The array order of sender, the one new handler and the result is what
                        // FireInitializationFinished unpacks.
                        ThreadPool.QueueUserWorkItem(FireInitializationFinished, new object[] { this, value, m_bInitializationSucceeded });
                    }
                }
                catch (Exception aEx)
                {
                    Log.Exception(aEx);
                }
            }
            remove
            {
                m_InitializationFinished -= value;
            }
        }

        private static void FireInitializationFinished(object data)
        {
            object[] arr = data as object[];
            object sender = arr[0];
            bool success = (bool)arr[2];
            InitializationFinishedEventHandler d = arr[1] as InitializationFinishedEventHandler;
            try
            {
                if (d != null)
                {
                    d(sender, success);
                }
            }
            catch (Exception aEx)
            {
                Log.Exception(aEx);
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public BackgroundInitialization()
        {
            m_bInitialized = false;
            m_eventInitializationFinished = new ManualResetEvent(false);
        }

        /// <summary>
        /// wait until the inilization is finished
        /// </summary>
        public void WaitInitializationFinished()
        {
            if (m_bInitialized)
            {
                return;
            }

            // Blocks with no timeout, so if StartInitialize is never called this never returns.
            m_eventInitializationFinished.WaitOne();
        }

        /// <summary>
        /// start the initialisation
        /// </summary>
        protected void StartInitialize()
        {
            // Returns at once; the result arrives later through the event, Initialized or
            // WaitInitializationFinished.
            ThreadPool.QueueUserWorkItem(_Initialize, this);
        }

        /// <summary>
        /// the worker method
        /// </summary>
        /// <param name="instance"></param>
        private static void _Initialize(object instance)
        {
            if (instance == null)
            {
                return;
            }

            if (!(instance is BackgroundInitialization))
            {
                return;
            }

            try
            {
                ((BackgroundInitialization)instance).m_bInitializationSucceeded = ((BackgroundInitialization)instance).Initialize();
            }
            catch (Exception aEx)
            {
                ((BackgroundInitialization)instance).m_bInitializationSucceeded = false;
                Log.Exception(aEx);
            }

            try
            {
                if (!((BackgroundInitialization)instance).m_bInitializationSucceeded)
                {
                    Log.Msg(Log.Severity.Error, "Threading.BackgroundInitialization::_Initialize(instance = " + instance.GetType().FullName + ") failed");
                }
                InitializationFinishedEventHandler handlers;
                // The flag is set and the handler list copied in one step under the instance lock,
                // which the synchronized add accessor also takes. A handler added before this
                // block is therefore in the copy, and one added after sees m_bInitialized and is
                // queued on its own.
                lock (instance)
                {
                    ((BackgroundInitialization)instance).m_bInitialized = true;
                    handlers = ((BackgroundInitialization)instance).m_InitializationFinished;
                }
                ((BackgroundInitialization)instance).m_eventInitializationFinished.Set();
                if (handlers != null)
                {
                    foreach (InitializationFinishedEventHandler d in handlers.GetInvocationList())
                    {
                        // Each handler gets its own try, so one throwing handler does not stop the
                        // rest.
                        try
                        {
                            d(instance, ((BackgroundInitialization)instance).m_bInitializationSucceeded);
                        }
                        catch (Exception aEx)
                        {
                            Log.Exception(aEx);
                        }
                    }
                }
            }
            catch (Exception aEx)
            {
                Log.Exception(aEx);
            }
        }
    }
}
