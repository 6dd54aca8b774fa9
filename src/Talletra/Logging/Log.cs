using System;

namespace Talletra.Logging
{
    /// <summary>
    /// One log record: level, final message text, time since the logger started and the section
    /// depth it was written at.
    /// </summary>
    public class Log
    {
        public Log(LogLevel level, string message, TimeSpan timeSinceInit, int depth)
        {
            Level = level;
            Message = message;
            TimeSinceInit = timeSinceInit;
            Depth = depth;
        }

        public LogLevel Level { get; private set; }
        public string Message { get; private set; }
        public TimeSpan TimeSinceInit { get; private set; }
        public int Depth { get; private set; }
    }
}
