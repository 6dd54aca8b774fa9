/*
 * Severity of a record, printed as INFO, WARN or ERROR in flat logs.
 */
namespace Talletra.Logging
{
    public enum LogLevel
    {
        Info,
        Warning,
        Error
    }
}
