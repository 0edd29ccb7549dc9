/*
 * Builds one log line per call, with local time to the millisecond, the bracketed Prefix, a
 * severity word and the text, and passes it to Trace.WriteLine. Every WriteLn overload ends in the
 * private Write. The bool overload picks ERROR or INFO, the enum overload uses the member's name,
 * and the exception overloads always write ERROR with the exception's ToString.
 */
using System;
using System.Diagnostics;

namespace Telvovio.DocConv.Common
{
    /// <summary>
    /// Only the name matters: WriteLn(text, severity) writes it upper-cased, so Information gives
    /// INFORMATION and Both gives BOTH.
    /// </summary>
    public enum LogSeverity
    {
        Info,
        Information,
        Debug,
        Both,
    }

    /// <summary>
    /// conversion log: one line a call, written through System.Diagnostics.Trace, whose listeners the host chooses
    /// </summary>
    public class GDocConvLog
    {
        public string Prefix { get; set; }

        public GDocConvLog() : this("")
        {
        }

        public GDocConvLog(string prefix)
        {
            Prefix = prefix;
        }

        #region WriteLn

        public void WriteLn(string text)
        {
            Write("INFO", text);
        }

        public void WriteLn(string text, bool isError)
        {
            Write(isError ? "ERROR" : "INFO", text);
        }

        public void WriteLn(string text, LogSeverity severity)
        {
            Write(severity.ToString().ToUpper(), text);
        }

        public void WriteLn(string text, params object[] formatArgs)
        {
            WriteLn(text, LogSeverity.Info, formatArgs);
        }

        public void WriteLn(string text, LogSeverity severity, params object[] formatArgs)
        {
            // Text is formatted only when arguments are given, so a text with braces and no
            // arguments is written unchanged.
            WriteLn(formatArgs.Length == 0 ? text : string.Format(text, formatArgs), severity);
        }

        public void WriteLn(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        public void WriteLn(Exception exception, string text)
        {
            Write("ERROR", text + ": " + exception);
        }

        #endregion

        private void Write(string severity, string text)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, Prefix, severity, text));
        }
    }
}
