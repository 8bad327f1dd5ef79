/*
 * Keeps a rolling debug log that is saved to storage. Each call at or above the minimum level
 * formats one line and queues it to a background worker. The worker appends the line to an
 * in-memory list, which is loaded once from storage. The list is trimmed to the configured line
 * count, and its newline-joined text is written back under one storage key through a one-second
 * throttling manager. Load, Read, AddToLog and Clear all share that one list and lock on it while
 * touching it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ObviVik.Commons.Extensions;
using ObviVik.Commons.Workers;

namespace ObviVik.Commons.Services
{
    public class DebugLogService : IDebugLogService
    {
        /// <summary>
        /// The whole log is stored under this single key as one string joined with newlines.
        /// </summary>
        private const string STORAGE_KEY = "DebugLogService";
        private readonly int _maxLines;
        private readonly IStorageService _storageService;
        /// <summary>
        /// Runs AddToLog for each queued line one at a time, in queue order, so callers of Log
        /// return as soon as the line is queued.
        /// </summary>
        private readonly BackgroundQueueWorker<string> _logQueue;
        /// <summary>
        /// Stays null until the first Load, then holds the one list that every method shares.
        /// </summary>
        private List<string> _logs;
        private readonly SemaphoreSlim _loadSemaphore = new SemaphoreSlim(1, 1);
        private readonly ThrottlingManager _saveThrottling = new ThrottlingManager(TimeSpan.FromSeconds(1));

        public DebugLogService(LogLevel minLevel, int maxLines, IStorageService storageService)
        {
            MinLogLevel = minLevel;
            _maxLines = maxLines;
            _storageService = storageService;
            _logQueue = new BackgroundQueueWorker<string>(AddToLog);
        }

        public LogLevel MinLogLevel { get; }

        /// <summary>
        /// The level methods pass on the caller details they captured, so a logged location names
        /// the original caller and not these wrappers.
        /// </summary>
        public void Debug(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            Log(LogLevel.Debug, message, member, file, line);
        }

        public void Info(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            Log(LogLevel.Info, message, member, file, line);
        }

        public void Warning(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            Log(LogLevel.Warning, message, member, file, line);
        }

        public void Error(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            Log(LogLevel.Error, message, member, file, line);
        }

        public void Critical(string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            Log(LogLevel.Critical, message, member, file, line);
        }

        public void Log(LogLevel level, string message, [CallerMemberName] string member = null, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // Levels that compare below MinLogLevel are dropped before any formatting or queueing.
            if (level < MinLogLevel)
                return;

            // The timestamp is UTC with second precision, and the caller member, file path and
            // line come from the compiler-filled arguments.
            var text = $"[{level:G}][{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] {message} (from: {member} at {file}:{line})";
            _logQueue.Queue(text);
        }

        public async Task Clear()
        {
            // Loading first makes sure the list exists; clearing it also drops the start marker
            // that Load appends, and storage is then overwritten with an empty string.
            _logs = await Load();
            lock (_logs)
                _logs.Clear();
            _saveThrottling.ThrottleAsync(async () =>
            {
                await Save("");
            });
        }

        public async Task<string> Read()
        {
            var logs = await Load();
            // Locking keeps AddToLog from changing the list while it is being joined.
            lock (logs)
                return string.Join("\n", logs);
        }

        private async Task<bool> AddToLog(string text)
        {
            var logs = await Load();
            lock (logs)
            {
                logs.Add(text);
                // Oldest lines are removed from the front, so with a limit of 100 a list of 101
                // loses its first line.
                while (logs.Count > _maxLines)
                    logs.RemoveAt(0);
            }

            // The save is not awaited, and it re-reads the list only when the throttled action
            // runs, so it stores the list as it is then, not a copy taken at this call.
            _saveThrottling.ThrottleAsync(async () =>
            {
                await Save(await Read());
            });

            // Returning true tells the queue worker that the item is done, so it is dequeued
            // instead of retried.
            return true;
        }

        private async Task<List<string>> Load()
        {
            if (_logs != null)
                return _logs;

            // The check is repeated inside the semaphore so that a caller who waited behind the
            // first load returns that list instead of loading again and replacing it.
            using (await _loadSemaphore.Lock())
            {
                if (_logs != null)
                    return _logs;

                var raw = await _storageService.Get<string>(STORAGE_KEY);

                if (raw == null)
                {
                    _logs = new List<string>(_maxLines + 10);
                }
                else
                {
                    _logs = new List<string>(_maxLines + 10);
                    // Stored text is split on the same newline that Read joins with.
                    _logs.AddRange(raw.Split('\n'));
                }

                // Each fresh load appends a marker, so separate runs stay apart in the stored log.
                _logs.Add($"###### start {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} ######");
            }

            return _logs;
        }

        private async Task Save(string raw)
        {
            await _storageService.Store(STORAGE_KEY, raw);
        }
    }
}
