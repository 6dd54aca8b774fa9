/*
 * A process-wide logger. It stamps each record with the time since the logger started and the
 * number of open synchronous sections, then hands it to every repository in Config. Sections open
 * and close through the same repositories, and closing a section also removes any sections opened
 * inside it from the depth count. A thread-static queue keeps delivery flat: a record logged by a
 * repository during delivery is queued and delivered after the current one, in order. The lock
 * guards only the section list and record creation; repositories are called outside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Talletra.Logging
{
    /// <summary>
    /// The process-wide logger: fans every record and section out to the repositories of Config.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly Logger _current = new Logger();
        private static readonly LoggerConfig _config = new LoggerConfig();

        public static ILogger Current
        {
            get { return _current; }
        }

        public static LoggerConfig Config
        {
            get { return _config; }
        }

        private readonly object _lock = new object();
        /// <summary>
        /// Started when the single Logger instance is created, so all times count from then.
        /// </summary>
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly List<LogSection> _openSections = new List<LogSection>();

        /// <summary>Logs added on this thread while another is handed to the repositories; null when none is.</summary>
        [ThreadStatic]
        private static Queue<Log> _pendingLogs;

        internal TimeSpan TimeSinceInit
        {
            get { return _clock.Elapsed; }
        }

        public void Info(string format, params object[] args)
        {
            add(LogLevel.Info, format, args);
        }

        public void Info(Func<string> message)
        {
            // The message delegate runs only when some repository will receive the record, so
            // building the message costs nothing when there are no repositories.
            if (_config.Repositories.Length > 0)
                add(LogLevel.Info, message(), null);
        }

        public void Warning(string format, params object[] args)
        {
            add(LogLevel.Warning, format, args);
        }

        public void Error(string format, params object[] args)
        {
            add(LogLevel.Error, format, args);
        }

        public LogSection Section(string name)
        {
            return openSection(name, false);
        }

        public LogSection AsyncSection(string name)
        {
            return openSection(name, true);
        }

        private void add(LogLevel level, string format, object[] args)
        {
            string message = format;
            // Without arguments the text is used as it is, so braces in it need no escaping.
            if (args != null && args.Length > 0 && format != null)
            {
                try
                {
                    message = string.Format(format, args);
                }
                catch (FormatException)
                {
                    // A format mismatch, for example "{1}" with one argument, keeps the raw format
                    // and appends the arguments instead of throwing.
                    message = format + " [" + string.Join(", ", args) + "]";
                }
            }
            Log log;
            lock (_lock)
                log = new Log(level, message, TimeSinceInit, _openSections.Count);
            // A log added by a repository while it takes another is handed on once that one has
            // reached every repository.
            if (_pendingLogs != null)
            {
                _pendingLogs.Enqueue(log);
                return;
            }
            // This thread becomes the deliverer; the loop below keeps draining records queued by
            // repositories until none are left.
            _pendingLogs = new Queue<Log>();
            try
            {
                for (; log != null; log = _pendingLogs.Count > 0 ? _pendingLogs.Dequeue() : null)
                    foreach (var repository in _config.Repositories)
                        repository.AddLog(log);
            }
            finally
            {
                // Reset even if a repository throws, so later records on this thread are delivered
                // directly instead of being queued.
                _pendingLogs = null;
            }
        }

        private LogSection openSection(string name, bool isAsync)
        {
            LogSection section;
            lock (_lock)
            {
                section = new LogSection(this, name, _openSections.Count, isAsync, TimeSinceInit);
                // Async sections take the current depth but never join the list. They don't indent
                // later records, and closing one removes nothing.
                if (!isAsync)
                    _openSections.Add(section);
            }
            foreach (var repository in _config.Repositories)
                repository.OpenSection(section);
            return section;
        }

        internal void closeSection(LogSection section)
        {
            lock (_lock)
            {
                // A section closed before the ones opened inside it closes those as well.
                int index = _openSections.IndexOf(section);
                // Example: with A, B and C open, closing A removes all three, so the next record
                // has depth 0. Closing an unknown or async section leaves the list as it is.
                if (index >= 0)
                    _openSections.RemoveRange(index, _openSections.Count - index);
            }
            foreach (var repository in _config.Repositories)
                repository.CloseSection(section);
        }
    }

    public class LoggerConfig
    {
        /// <summary>
        /// The array is replaced, never changed in place, so a loop over an earlier array is
        /// unaffected by later adds or removes.
        /// </summary>
        private ILogRepository[] _repositories = new ILogRepository[0];

        /// <summary>
        /// A snapshot: repositories added or removed while a record is delivered take effect
        /// from the next record.
        /// </summary>
        internal ILogRepository[] Repositories
        {
            get { return _repositories; }
        }

        public void AddRepository(ILogRepository repository)
        {
            if (repository == null)
                throw new ArgumentNullException("repository");
            lock (this)
            {
                var list = new List<ILogRepository>(_repositories);
                // Adding the same repository twice keeps a single entry.
                if (!list.Contains(repository))
                    list.Add(repository);
                _repositories = list.ToArray();
            }
        }

        public void RemoveRepository(ILogRepository repository)
        {
            lock (this)
            {
                var list = new List<ILogRepository>(_repositories);
                // Removing a repository that isn't present leaves the list unchanged.
                list.Remove(repository);
                _repositories = list.ToArray();
            }
        }
    }
}
