/*
 * Demonstrates the paint library end to end: natural sorting of file names, a count printed with a
 * unit, an XML document built and read back by path, and length conversions run as jobs on a
 * WorkerThread. Each finished job signals a CountdownEvent sized to the number of jobs, so Main
 * waits for all of them before it disposes the worker.
 */
using System;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Compare;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Threading;

namespace DRAVEVIO.Robotics.Paint.Example
{
    /// <summary>
    /// Sorts a few file names naturally, prints a count as text, builds a small XML document by
    /// path and turns lengths into text on a worker thread.
    /// </summary>
    class Program
    {
        static void Main()
        {
            string[] names = { "stroke10.pnt", "stroke9.pnt", "stroke1.pnt", "stroke1b.pnt" };
            // Digit runs compare by value, giving stroke1, stroke1b, stroke9, stroke10.
            Array.Sort(names, Comparer.Compare);
            Console.WriteLine("sorted: " + string.Join(", ", names));

            Console.WriteLine("strokes painted: " + Convert.Convert.ToUnitString(2999999));

            XML.XmlDocument document = new XML.XmlDocument();
            document.SetAttribute(document.SetNode("job/colour[1]", "#ff8000"), "layer", "2");
            Console.WriteLine("xml: " + document.OuterXml);
            // SetNode counted colour[1] from zero and created an empty first colour, while this
            // XPath counts from one, so colour[2] is the node set above.
            Console.WriteLine("second colour: " + Convert.Convert.ToColor(document.GetNode("job/colour[2]/text()")));

            double[] lengths = { 250.0, 1500.0, 2000000.0 };
            WorkerThread worker = new WorkerThread();
            worker.EventOnDifferentThread = false;
            CountdownEvent done = new CountdownEvent(lengths.Length);
            worker.OnJobFinished += job => done.Signal();
            worker.Start();
            foreach (double length in lengths)
            {
                WorkerThread.JobBaseAction job = new WorkerThread.JobBaseAction();
                // Each foreach iteration has its own length variable, so every job prints its own
                // value.
                job.Job = () => Console.WriteLine(length + " mm: " + Convert.Convert.ToString(length, Unit.mm));
                worker.AddJob(job);
            }
            // Wait gives up after 30 seconds; its result is ignored and the worker is disposed
            // either way.
            done.Wait(30000);
            worker.Dispose();
        }
    }
}
