using System;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Threading
{
    /// <summary>
    /// Similar to a normal thread with one special feature: 
    /// you can define a maximum execution time of the thread.
    /// If this timer is exceeded byt the thread itself the thread will be aborted
    /// </summary>
    public abstract class TimeLimitedThread
    {
        /// <summary>
        /// Main runs on _thread. _threadTimer watches it and aborts it once the limit has passed.
        /// </summary>
        private System.Threading.Thread _thread;
        private System.Threading.Thread _threadTimer;
        private volatile int _timeLimit;
        private volatile bool _finished;

        /// <summary>
        /// implements the Thread proc for the thread to execute
        /// </summary>
        protected abstract void Main();

        /// <summary>
        /// creates a thread with a default 10 secondes execution timeout
        /// </summary>
        public TimeLimitedThread() :
            this(10000)
        {

        }

        /// <summary>
        /// Creates a new time limited thread
        /// </summary>
        /// <param name="timelimit">the time limit in milliseconds, counted from Start</param>
        public TimeLimitedThread(int timelimit)
        {
            _timeLimit = timelimit;

            _thread = new System.Threading.Thread(this._Start);
            _thread.Name = "TimeLimitedThread";
            // Foreground, so the process stays alive until Main ends or the watchdog aborts it.
            // The watchdog itself is a background thread.
            _thread.IsBackground = false;
            _threadTimer = new System.Threading.Thread(Timer);
            _threadTimer.IsBackground = true;
        }

        private void _Start()
        {
            try
            {
                Main();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            // Set even when Main threw, so the watchdog does not abort a thread that has already
            // ended.
            _finished = true;
        }

        /// <summary>
        /// Starts running the thread
        /// timeout starts also counting now
        /// </summary>
        public void Start()
        {
            // The timer starts first, so the limit counts from Start. Start can be called only
            // once, because a thread object cannot be restarted.
            _threadTimer.Start();
            _thread.Start();
        }

        private void Timer()
        {
            const int sleep = 50; //msec
            int elapsed = 0;
            // Polls every 50 ms, so the abort comes up to about 50 ms after the limit. The default
            // of 10000 ms takes 200 polls.
            while (elapsed < _timeLimit && !_finished)
            {
                System.Threading.Thread.Sleep(sleep);
                elapsed += sleep;
            }
            if (_finished) return;

            if (_thread != null)
            {
                Log.Msg(Log.Severity.DEBUG, GetType().ToString() + "::Timer(): Thread execution exeeded " + _timeLimit + "ms abording it");
                _thread.Abort();
                _thread = null;
            }
        }
    }
}
