/*
 * Log severities in rising order, with Debug as 0 and Critical as 4.
 */
namespace ObviVik.Commons.Services
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }
}
