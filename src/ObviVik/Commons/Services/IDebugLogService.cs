/*
 * A debug log with one writer per level plus a general Log, a minimum level, and ways to read back
 * or clear what was written.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ObviVik.Commons.Services
{
    public interface IDebugLogService
    {
        LogLevel MinLogLevel { get; }

        /// <summary>
        /// The compiler fills member, file and line with the caller's place, so callers pass only
        /// the message; passing them by hand overrides that.
        /// </summary>
        void Debug(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);
        void Info(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);
        void Warning(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);
        void Error(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);
        void Critical(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);
        void Log(LogLevel level, string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        Task Clear();
        Task<string> Read();
    }
}
