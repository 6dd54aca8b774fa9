using System;

namespace Talletra.Logging
{
    /// <summary>
    /// A named, indented block of log records, opened by ILogger.Section/AsyncSection and closed
    /// by Close or Dispose (once; later calls do nothing).
    /// </summary>
    public class LogSection : IDisposable
    {
        private readonly Logger _logger;

        internal LogSection(Logger logger, string name, int depth, bool isAsync, TimeSpan openedAt)
        {
            _logger = logger;
            Name = name;
            Depth = depth;
            IsAsync = isAsync;
            OpenedAt = openedAt;
        }

        public string Name { get; private set; }
        /// <summary>
        /// Number of enclosing synchronous sections when opened; records inside are one deeper.
        /// </summary>
        public int Depth { get; private set; }
        /// <summary>
        /// Async sections may close in any order and do not indent the records written while open.
        /// </summary>
        public bool IsAsync { get; private set; }
        public bool IsClosed { get; private set; }
        public TimeSpan OpenedAt { get; private set; }
        public TimeSpan ClosedAt { get; private set; }

        public TimeSpan Duration
        {
            get { return (IsClosed ? ClosedAt : _logger.TimeSinceInit) - OpenedAt; }
        }

        public void Close()
        {
            if (IsClosed)
                return;
            IsClosed = true;
            ClosedAt = _logger.TimeSinceInit;
            _logger.closeSection(this);
        }

        void IDisposable.Dispose()
        {
            Close();
        }
    }
}
