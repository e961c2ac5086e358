/*
 * Writes log lines to standard error, each with a timestamp, a level and an optional category;
 * every public method ends in Write. TraceIn starts a stopwatch that the caller must pass back to
 * TraceOut, which reports the elapsed time.
 */
using System;
using System.Diagnostics;

namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Writes one line per message to standard error.
    /// </summary>
    public static class Log
    {
        public static Stopwatch TraceIn(string category)
        {
            Write("TRACE", category, "in");
            // The caller keeps this stopwatch and hands it to TraceOut to time the span.
            return Stopwatch.StartNew();
        }

        public static void TraceOut(string category, Stopwatch stopwatch)
        {
            // Produces text such as "out after 12 ms", measured from TraceIn up to this call.
            Write("TRACE", category, "out after " + stopwatch.ElapsedMilliseconds + " ms");
        }

        public static void Debug(string category, string message)
        {
            Write("DEBUG", category, message);
        }

        public static void InfoForce(string category, string message)
        {
            Write("INFO", category, message);
        }

        public static void Warn(string message)
        {
            Write("WARN", null, message);
        }

        public static void Warn(string category, string message)
        {
            Write("WARN", category, message);
        }

        public static void Error(Exception exception)
        {
            Write("ERROR", null, exception.ToString());
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", null, string.Format(format, args));
        }

        private static void Write(string level, string category, string message)
        {
            // "O" prints the local time in round-trip form. A null category drops the "category: "
            // prefix. Each Environment.NewLine becomes " | ", so a multi-line stack trace stays on
            // one line. A null message throws here.
            Console.Error.WriteLine("{0:O} {1} {2}{3}", DateTime.Now, level, category == null ? "" : category + ": ",
                message.Replace(Environment.NewLine, " | "));
        }
    }
}
