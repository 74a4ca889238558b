using System;

namespace DRAVEVIO.Robotics.Paint.Logging
{
    /// <summary>
    /// Writes each message as one line to standard error, with the time and its severity.
    /// </summary>
    public static class Log
    {
        public enum Severity
        {
            DEBUG,
            Warning,
            Error
        }

        public static void Msg(Severity severity, string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + severity + ": " + message);
        }

        /// <summary>
        /// Logs the exception's full text, stack trace included, at Error.
        /// </summary>
        public static void Exception(Exception exc)
        {
            Msg(Severity.Error, exc.ToString());
        }
    }
}
