/*
 * Lets a thread wait until a particular value has been signalled. It combines one AutoResetEvent
 * with a list of signalled values, each stamped with an expiry time. Set(value) records the value,
 * prunes expired entries and pulses the event. WaitOne(timeout, value) keeps waiting on pulses
 * until the value is in the list or time runs out, then removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.Threading
{
    public class ChangeCountResetEvent<T>
    {
        AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        List<KeyValuePair<long, T>> _changeCount = new List<KeyValuePair<long, T>>();
        /// <summary>
        /// Milliseconds that an entry from Set(value) stays valid; the constructor overwrites this
        /// default.
        /// </summary>
        int _timeout = 4000;

        public ChangeCountResetEvent(int timeout)
        {
            SetTimeout(timeout);
        }

        public bool WaitOne(int timeout)
        {
            return _autoResetEvent.WaitOne(timeout, false);
        }

        public bool WaitOne(int timeout, T waitObject)
        {
            long ticksStart = DateTime.Now.Ticks;
            int remaining = timeout;
            bool foundInList = false;
            // The list is checked before the first wait, so a value set earlier and not yet
            // expired returns true without blocking.
            while (!(foundInList = ContainsValue(waitObject)) && remaining > 0)
            {
                WaitOne(remaining);
                // Recomputed from the fixed start, e.g. timeout 1000 with 300 ms spent gives 700;
                // a pulse for another value just loops again.
                remaining = (int)((ticksStart + (timeout * TimeSpan.TicksPerMillisecond) - DateTime.Now.Ticks) / TimeSpan.TicksPerMillisecond);
            }
            if (foundInList)
            {
                // Removes every entry equal to the value, so one successful wait consumes
                // duplicate sets.
                RemoveFromCollection(waitObject);
                return true;
            }
            return false;
        }

        public void Set()
        {
            // Expired entries are pruned only here, not while waiting.
            RemoveOldEntries();
            _autoResetEvent.Set();
        }

        public void Set(T waitObject)
        {
            lock (_changeCount)
            {
                // The key is the expiry in ticks: now plus _timeout converted from milliseconds.
                _changeCount.Add(new KeyValuePair<long, T>(DateTime.Now.Ticks + (_timeout * TimeSpan.TicksPerMillisecond), waitObject));
            }
            Set();
        }

        public void Reset()
        {
            _autoResetEvent.Reset();
            lock (_changeCount)
            {
                _changeCount.Clear();
            }
        }

        public void SetTimeout(int timeout)
        {
            _timeout = timeout;
        }

        private void RemoveOldEntries()
        {
            lock (_changeCount)
            {
                long ticksNow = DateTime.Now.Ticks;
                IEnumerable<KeyValuePair<long, T>> list = _changeCount.Where(di => di.Key < ticksNow);
                KeyValuePair<long, T>[] removeOldEntries = list.ToArray();
                foreach (KeyValuePair<long, T> removeMe in removeOldEntries)
                {
                    _changeCount.Remove(removeMe);
                }
            }
        }

        private bool ContainsValue(T waitObject)
        {
            bool returnValue = false;
            lock (_changeCount)
            {
                IEnumerable<KeyValuePair<long, T>> waitableObjects = GetPairs(waitObject);
                returnValue = waitableObjects.Count() > 0;
            }
            return returnValue;
        }

        private void RemoveFromCollection(T waitObject)
        {
            lock (_changeCount)
            {
                KeyValuePair<long, T>[] removeValues = GetPairs(waitObject).ToArray();
                foreach (KeyValuePair<long, T> removeMe in removeValues)
                {
                    _changeCount.Remove(removeMe);
                }
            }
        }

        private IEnumerable<KeyValuePair<long, T>> GetPairs(T waitObject)
        {
            lock (_changeCount)
            {
                IEnumerable<KeyValuePair<long, T>> returnValue = _changeCount.Where(di => di.Value.Equals(waitObject));
                return returnValue;
            }
        }
    }
}
