using System.Threading;

namespace DRAVEVIO.Robotics.Paint.Threading
{
    /// <summary>
    /// a simple Timer wich runs within a seperate thread
    /// </summary>
    public class Timer
    {
        /// <summary>
        /// Timerproc delegate for timers 
        /// </summary>
        /// <param name="user">user data</param>
        public delegate void TimerProc<T>(T user);


        /// <summary>
        /// sets a Timer wich runs within a seperate thread
        /// </summary>
        /// <param name="time">the time to wait until the user 
        /// handler method is called in milisec</param>
        /// <param name="timerProc">the user handler method</param>
        /// <param name="user">user data wich will be passed to the handler method</param>
        public static void SetTimer<T>(int time, TimerProc<T> timerProc, T user)
        {
            if (timerProc == null) return;
            // A null timerProc is ignored. The wait sleeps on a .NET thread pool thread, which
            // stays occupied for the whole delay.
            ThreadPool.QueueUserWorkItem(_TimerProc<T>, new TimerData<T>(timerProc, user, time));
        }
        private static void _TimerProc<T>(object state)
        {
            TimerData<T> timerData = state as TimerData<T>;
            if (timerData == null) return;

            // A time of zero or less calls the handler at once.
            if (timerData.Time > 0)
                System.Threading.Thread.Sleep(timerData.Time);

            // Exceptions from the handler are not caught here. They surface on the pool thread.
            timerData.TimerProc(timerData.User);
        }

        private class TimerData<T>
        {
            private T m_User;
            private int m_Time;
            private TimerProc<T> m_TimerProc;

            public T User
            {
                get { return m_User; }
            }

            public int Time
            {
                get { return m_Time; }
            }

            public TimerProc<T> TimerProc
            {
                get { return m_TimerProc; }
            }

            public TimerData(TimerProc<T> timerProc, T user, int time)
            {
                m_User = user;
                m_Time = time;
                m_TimerProc = timerProc;
            }
        }
    }
}
