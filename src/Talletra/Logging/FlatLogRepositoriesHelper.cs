/*
 * Turns log records and section boundaries into one text line each, all built by format so that
 * the columns align. Opening lines show "> " and the name, and closing lines show "< ", the name
 * and the duration in whole milliseconds.
 */
using System;
using System.Globalization;
using System.Text;

namespace Talletra.Logging
{
    /// <summary>
    /// Formats records and sections as single flat lines: time since start, level, then the
    /// message indented by section depth, e.g. "  12.345 INFO    > Load".
    /// </summary>
    public class FlatLogRepositoriesHelper
    {
        private const string _indent = "  ";

        public string FormatStartSectionMessage(LogSection section)
        {
            // Sections pass "" as the level, which pads to six spaces, so section names line up
            // with record messages.
            return format(section.OpenedAt, "", section.Depth, "> " + section.Name + (section.IsAsync ? " (async)" : ""));
        }

        public string FormatClosedSectionMessage(LogSection section)
        {
            string duration = section.Duration.TotalMilliseconds.ToString("0", CultureInfo.InvariantCulture);
            // A section that is not yet closed is stamped with its opening time.
            return format(section.IsClosed ? section.ClosedAt : section.OpenedAt, "", section.Depth,
                "< " + section.Name + " (" + duration + " ms)");
        }

        public string FormatInfoMessage(Log log)
        {
            return FormatInfoMessage(log, levelPrefix(log.Level));
        }

        /// <summary>
        /// levelPrefix null leaves the level out (the caller marks it some other way).
        /// </summary>
        public string FormatInfoMessage(Log log, string levelPrefix)
        {
            return format(log.TimeSinceInit, levelPrefix, log.Depth, log.Message);
        }

        private static string levelPrefix(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Warning: return "WARN";
                case LogLevel.Error: return "ERROR";
                default: return "INFO";
            }
        }

        private static string format(TimeSpan time, string levelPrefix, int depth, string message)
        {
            var sb = new StringBuilder();
            // The invariant culture keeps '.' as the decimal mark in any locale; 12.345 s becomes
            // "12.345", padded left to "  12.345".
            sb.Append(time.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture).PadLeft(8));
            sb.Append(' ');
            if (levelPrefix != null)
                sb.Append(levelPrefix.PadRight(6));
            // Each level of depth adds two spaces, so depth 2 puts four spaces before the message.
            for (int i = 0; i < depth; i++)
                sb.Append(_indent);
            sb.Append(message);
            return sb.ToString();
        }
    }
}
