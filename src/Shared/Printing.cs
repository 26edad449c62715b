/*
 * Console output helpers that colour text and prefix lines with a bracketed timestamp. Each
 * coloured writer sets Console.ForegroundColor, writes one line, then calls ResetColor, so no
 * colour carries over into later output. WriteTime prints only the prefix, with no newline, so a
 * caller writes it and then one of the line writers. WriteException combines these into a
 * timestamped message followed by the stack trace. The console colour is shared process-wide
 * state.
 */
using System;

namespace SELROVIA.Shared
{
    public static class Printing
    {
        /// <summary>
        /// Public lock object for callers. No method in this class acquires it.
        /// </summary>
        public static readonly object Sync = new object();

        public static void WriteTime()
        {
            // Uses the local wall clock from DateTime.Now, not the replaceable clock in Time.
            WriteTime(Time.ToIsoString(DateTime.Now));
        }

        public static void WriteTime(string value)
        {
            // No newline is written, so the next Write or WriteLine continues on the same line
            // after the "] " separator.
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("[");
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.Write(value);
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("] ");
            Console.ResetColor();
        }

        public static void WriteTime(DateTime time)
        {
            // Only UTC values are converted to local time. Local and Unspecified values are
            // printed unchanged.
            if (time.Kind == DateTimeKind.Utc)
                time = time.ToLocalTime();
            WriteTime(Time.ToIsoString(time));
        }

        public static void Write(string value)
        {
            Console.Write(value);
        }

        public static void WriteLine(string value)
        {
            Console.WriteLine(value);
        }

        public static void WriteColorLine(ConsoleColor color, string line)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        public static void WriteSeverityLine(Severity severity, string line)
        {
            // Any value other than the six listed writes an empty line, and the text is not
            // printed.
            switch (severity)
            {
                case Severity.Success:
                    WriteSuccessLine(line);
                    break;
                case Severity.Notice:
                    WriteNoticeLine(line);
                    break;
                case Severity.Trace:
                    WriteTraceLine(line);
                    break;
                case Severity.Warning:
                    WriteWarningLine(line);
                    break;
                case Severity.Error:
                    WriteFailureLine(line);
                    break;
                case Severity.Critical:
                    WriteCriticalLine(line);
                    break;
                default:
                    Console.WriteLine();
                    break;
            }
        }

        public static void WriteSuccessLine(string line)
        {
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        public static void WriteWarningLine(string line)
        {
            Console.ForegroundColor = ConsoleColor.DarkYellow;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        public static void WriteFailureLine(string line)
        {
            Console.ForegroundColor = ConsoleColor.DarkRed;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        public static void WriteCriticalLine(string line)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        public static void WriteNoticeLine(string line)
        {
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        public static void WriteTraceLine(string line)
        {
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine(line);
            Console.ResetColor();
        }

        public static void WriteException(Exception e)
        {
            try
            {
                // The order is timestamp prefix, then the message in bright red, then the stack
                // trace in dark grey. StackTrace is null or empty for an exception that was never
                // thrown, and then only the message line appears.
                WriteTime();
                WriteCriticalLine(e.Message);
                if (string.IsNullOrEmpty(e.StackTrace)==false)
                    WriteTraceLine(e.StackTrace);
            }
            catch
            {
                // don't want to blow recovery path;
            }
        }
    }
}
