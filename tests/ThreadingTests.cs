/*
 * Exercises the threading helpers through small subclasses. Initialization feeds a delegate to
 * BackgroundInitialization, Runner counts its runs and can hold them, Limited does timed work
 * under TimeLimitedThread, and ErrorLines watches standard error for a logged exception. Every
 * wait is bounded by Timeout, so a hang fails the test instead of blocking the run. Handlers run
 * on other threads, so their results come back through wait handles and are read only after the
 * wait returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using DRAVEVIO.Robotics.Paint.Threading;

namespace DRAVEVIO.Robotics.Paint.Tests
{
    public class ThreadingTests
    {
        /// <summary>
        /// Thirty seconds: the bound for each wait and also the length of the jobs meant to be cut
        /// short.
        /// </summary>
        const int Timeout = 30000;

        class Initialization : BackgroundInitialization
        {
            readonly Func<bool> m_Initialize;

            public Initialization(Func<bool> initialize)
            {
                m_Initialize = initialize;
                // StartInitialize comes after the delegate is stored, because Initialize may run
                // elsewhere as soon as it starts and would otherwise call a null delegate.
                StartInitialize();
            }

            protected override bool Initialize()
            {
                return m_Initialize();
            }
        }

        class Runner : Threading.Thread
        {
            public int Runs;
            public readonly AutoResetEvent Entered = new AutoResetEvent(false);
            /// <summary>
            /// Set at first, so Main returns at once until the test resets it.
            /// </summary>
            public readonly ManualResetEvent Release = new ManualResetEvent(true);

            protected override void Main()
            {
                // Main runs on a different thread from the test that reads Runs, hence the atomic
                // increment.
                Interlocked.Increment(ref Runs);
                Entered.Set();
                Release.WaitOne();
            }

            public bool Join()
            {
                // Joins the base class's m_Thread and returns false if it has not ended within
                // Timeout.
                return m_Thread.Join(Timeout);
            }
        }

        class Limited : TimeLimitedThread
        {
            readonly int m_Work;
            public volatile bool ReachedEnd;
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);

            public Limited(int timelimit, int work) : base(timelimit)
            {
                m_Work = work;
            }

            protected override void Main()
            {
                try
                {
                    // Waits m_Work milliseconds on an event nobody sets; if the time limit ends
                    // Main first, ReachedEnd stays false while the finally block still sets Ended.
                    new ManualResetEvent(false).WaitOne(m_Work);
                    ReachedEnd = true;
                }
                finally
                {
                    Ended.Set();
                }
            }
        }

        class ErrorLines : StringWriter
        {
            public readonly ManualResetEvent Logged = new ManualResetEvent(false);

            public override void WriteLine(string value)
            {
                // Log.Exception writes the exception's ToString, which begins with its type name,
                // so only that line sets Logged; nothing is passed on to the base writer.
                if (value.Contains("InvalidOperationException")) Logged.Set();
            }
        }

        static WorkerThread.JobBaseAction Job(object tag, Action action)
        {
            WorkerThread.JobBaseAction job = new WorkerThread.JobBaseAction();
            job.Tag = tag;
            job.Job = action;
            return job;
        }

        /// <summary>
        /// Subscribes to InitializationFinished, possibly after it has already finished, and
        /// reports whether the handler ran within Timeout and with which result.
        /// </summary>
        static bool Reported(Initialization initialization, out bool succeeded)
        {
            bool result = false;
            ManualResetEvent reported = new ManualResetEvent(false);
            initialization.InitializationFinished += (sender, ok) => { result = ok; reported.Set(); };
            bool signalled = reported.WaitOne(Timeout);
            succeeded = result;
            return signalled;
        }

        [Fact]
        public void BackgroundInitializationReportsItsResult()
        {
            ManualResetEvent gate = new ManualResetEvent(false);
            // The gate keeps Initialize running, so Initialized can be seen as false first.
            Initialization initialization = new Initialization(() => gate.WaitOne(Timeout));
            bool early = false;
            ManualResetEvent reported = new ManualResetEvent(false);
            initialization.InitializationFinished += (sender, ok) => { early = ok; reported.Set(); };
            Assert.False(initialization.Initialized);

            gate.Set();
            initialization.WaitInitializationFinished();
            Assert.True(initialization.Initialized);
            Assert.True(reported.WaitOne(Timeout));
            Assert.True(early);

            bool late;
            // A handler added after initialization has finished is still expected to receive the
            // result.
            Assert.True(Reported(initialization, out late));
            Assert.True(late);
        }

        [Fact]
        public void BackgroundInitializationReportsFailure()
        {
            bool succeeded;
            Initialization failing = new Initialization(() => false);
            Assert.True(Reported(failing, out succeeded));
            Assert.False(succeeded);
            Assert.False(failing.Initialized);

            // An exception thrown from Initialize counts as failure, and
            // WaitInitializationFinished still returns.
            Initialization throwing = new Initialization(() => { throw new InvalidOperationException(); });
            throwing.WaitInitializationFinished();
            Assert.True(Reported(throwing, out succeeded));
            Assert.False(succeeded);
        }

        [Fact]
        public void ChangeCountResetEventWaitsForAValue()
        {
            ChangeCountResetEvent<int> changes = new ChangeCountResetEvent<int>(Timeout);
            new System.Threading.Thread(() => changes.Set(7)).Start();
            Assert.True(changes.WaitOne(Timeout, 7));
            // The 7 that satisfied the first wait does not satisfy a second one.
            Assert.False(changes.WaitOne(200, 7));
            changes.Set(9);
            // Setting 9 does not release a wait for 8.
            Assert.False(changes.WaitOne(200, 8));
        }

        [Fact]
        public void ThreadRunsMainOncePerStart()
        {
            Runner runner = new Runner();
            List<bool> finished = new List<bool>();
            AutoResetEvent reported = new AutoResetEvent(false);
            runner.Finished += (sender, ok) => { lock (finished) finished.Add(ok); reported.Set(); };

            Assert.True(runner.Start());
            Assert.True(reported.WaitOne(Timeout));
            Assert.True(runner.Join());
            // Again after Main has returned.
            Assert.True(runner.Start());
            Assert.True(reported.WaitOne(Timeout));
            Assert.True(runner.Join());
            Assert.Equal(2, runner.Runs);

            // With Release reset, the third run blocks in Main; Entered is reset so the wait below
            // sees this run entering.
            runner.Release.Reset();
            runner.Entered.Reset();
            Assert.True(runner.Start());
            Assert.True(runner.Entered.WaitOne(Timeout));
            // Start is refused while a run is still in Main.
            Assert.False(runner.Start());
            Assert.True(runner.Stop());
            Assert.Equal(3, runner.Runs);
            // Finished reports true for the two runs that returned and false for the one that Stop
            // ended.
            Assert.Equal(new[] { true, true, false }, finished);

            // Main may return before Start has finished.
            for (int i = 0; i < 2000; i++)
                Assert.True(new Runner().Start());
        }

        [Fact]
        public void ThreadPoolRunsQueuedItemsInOrder()
        {
            ThreadPool<string> pool = new ThreadPool<string>(1);
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent gate = new ManualResetEvent(false);
            ManualResetEvent done = new ManualResetEvent(false);
            List<string> ran = new List<string>();
            // The first item blocks until gate is set, and the test relies on this to keep the
            // three records queued while RemoveJobWith is tried.
            pool.QueueWorkItem(state => { started.Set(); gate.WaitOne(Timeout); }, "block");
            Assert.True(started.WaitOne(Timeout));

            WaitCallback record = state => { lock (ran) { ran.Add((string)state); if (ran.Count == 3) done.Set(); } };
            pool.QueueWorkItem(record, "a:1");
            pool.QueueWorkItem(record, "b:1");
            pool.QueueWorkItem(record, "c:1");
            // Two states match when their first characters are equal.
            JobEqualsHandler sameKey = (state, userData) => ((string)state)[0] == ((string)userData)[0];
            // The queued "b:1" matches; the expected run order shows "b:2" running in its place.
            Assert.True(pool.RemoveJobWith(sameKey, "b:2"));
            Assert.False(pool.RemoveJobWith(sameKey, "d:2"));
            // With no handler, nothing matches and the call returns false.
            Assert.False(pool.RemoveJobWith(null, "a:2"));

            gate.Set();
            Assert.True(done.WaitOne(Timeout));
            Assert.Equal(new[] { "a:1", "b:2", "c:1" }, ran);
            pool.Dispose();
        }

        [Fact]
        public void TimeLimitedThreadAbortsMainPastItsLimit()
        {
            // A 100 ms limit against 30 s of work, so Main is ended early.
            Limited slow = new Limited(100, Timeout);
            slow.Start();
            Assert.True(slow.Ended.WaitOne(Timeout));
            Assert.False(slow.ReachedEnd);

            // A 30 s limit with no work, so Main reaches its end.
            Limited quick = new Limited(Timeout, 0);
            quick.Start();
            Assert.True(quick.Ended.WaitOne(Timeout));
            Assert.True(quick.ReachedEnd);
        }

        [Fact]
        public void TimerCallsTheHandlerWithItsData()
        {
            string received = null;
            ManualResetEvent called = new ManualResetEvent(false);
            Stopwatch watch = Stopwatch.StartNew();
            Threading.Timer.SetTimer<string>(100, user => { received = user; called.Set(); }, "data");
            Assert.True(called.WaitOne(Timeout));
            // The lower bound of 90 leaves room for the granularity of the timer and of the
            // stopwatch.
            Assert.True(watch.ElapsedMilliseconds >= 90);
            Assert.Equal("data", received);
        }

        [Fact]
        public void WorkerThreadRunsJobsInOrderAndCancelsTheRunningOne()
        {
            WorkerThread worker = new WorkerThread();
            // With this set to false, the test expects finish events in job order, unlike the next
            // test, where they may arrive in any order.
            worker.EventOnDifferentThread = false;
            List<object> finished = new List<object>();
            AutoResetEvent reported = new AutoResetEvent(false);
            worker.OnJobFinished += job => { lock (finished) finished.Add(job.Tag); reported.Set(); };
            ManualResetEvent entered = new ManualResetEvent(false);
            bool longEnded = false;
            worker.Start();

            worker.AddJob(Job("a", () => { }));
            // This job would take Timeout; Cancel has to stop it, and as a cancelled job it raises
            // no OnJobFinished.
            worker.AddJob(Job("long", () => { entered.Set(); new ManualResetEvent(false).WaitOne(Timeout); longEnded = true; }));
            worker.AddJob(Job("b", () => { }));
            Assert.True(entered.WaitOne(Timeout));
            worker.Cancel();
            // Waits one event at a time until "b" is reported, each wait bounded by Timeout.
            while (true)
            {
                Assert.True(reported.WaitOne(Timeout));
                lock (finished) if (finished.Contains("b")) break;
            }

            Assert.False(longEnded);
            Assert.Equal(new object[] { "a", "b" }, finished);
            worker.Dispose();
        }

        [Fact]
        public void WorkerThreadDropsTheOldestPastItsCapAndCancelsAll()
        {
            WorkerThread worker = new WorkerThread(2);
            List<object> finished = new List<object>();
            AutoResetEvent reported = new AutoResetEvent(false);
            worker.OnJobFinished += job => { lock (finished) finished.Add(job.Tag); reported.Set(); };
            ManualResetEvent entered = new ManualResetEvent(false);
            bool longEnded = false;

            worker.AddJob(Job(1, () => { }));
            worker.AddJob(Job(2, () => { }));
            worker.AddJob(Job(0, () => { entered.Set(); new ManualResetEvent(false).WaitOne(Timeout); longEnded = true; }));
            // Three jobs against a cap of two: job 1, the oldest, is dropped, leaving jobs 2 and 0
            // queued.
            Assert.Equal(2, worker.JobsInQueue);
            worker.Start();
            // Job 2 runs first, so by the time job 0 has entered, job 2 has already finished.
            Assert.True(entered.WaitOne(Timeout));
            worker.AddJob(Job(3, () => { }));
            worker.AddJob(Job(4, () => { }));
            // CancelAll removes the queued jobs 3 and 4 and cancels the running job 0, so none of
            // them reports.
            worker.CancelAll();
            Assert.Equal(0, worker.JobsInQueue);

            worker.AddJob(Job(5, () => { }));
            while (true)
            {
                Assert.True(reported.WaitOne(Timeout));
                lock (finished) if (finished.Count >= 2) break;
            }

            // Each event runs on its own thread, so they may come in any order.
            Assert.False(longEnded);
            finished.Sort();
            // Only job 2, which ran before the cancel, and job 5, added after it, finish.
            Assert.Equal(new object[] { 2, 5 }, finished);

            // A handler that throws on the event's own thread is logged, not left to end the process.
            worker.OnJobFinished += job => { throw new InvalidOperationException(); };
            ErrorLines errors = new ErrorLines();
            TextWriter error = Console.Error;
            // ErrorLines stands in for standard error so the logged exception can be seen; the
            // finally block puts the old writer back.
            Console.SetError(errors);
            try
            {
                worker.AddJob(Job(6, () => { }));
                Assert.True(errors.Logged.WaitOne(Timeout));
            }
            finally
            {
                Console.SetError(error);
            }
            worker.Dispose();
        }
    }
}
