namespace Talletra.Logging
{
    /// <summary>
    /// A destination of log records and sections (file, console, memory, error reporter).
    /// </summary>
    public interface ILogRepository
    {
        void OpenSection(LogSection section);
        void CloseSection(LogSection section);
        void AddLog(Log log);
    }
}
