using System;

namespace Talletra.Logging
{
    public interface ILogger
    {
        /// <summary>
        /// The message is formatted (string.Format) only when args are given.
        /// </summary>
        void Info(string format, params object[] args);
        /// <summary>
        /// The message is built only when a repository will receive it.
        /// </summary>
        void Info(Func<string> message);
        void Warning(string format, params object[] args);
        void Error(string format, params object[] args);
        /// <summary>
        /// Opens a nested section; close it (using) in the reverse order of opening.
        /// </summary>
        LogSection Section(string name);
        /// <summary>
        /// Opens a section that may outlive the current call and close in any order.
        /// </summary>
        LogSection AsyncSection(string name);
    }
}
