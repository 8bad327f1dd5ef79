/*
 * Runs a supplied async function on the thread pool and can launch it again on demand. Start
 * launches a new task when there is no task, the token source is missing or cancelled, or the
 * function isn't running. Run serializes executions with a semaphore, swallows any exception and
 * records whether the function is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObviVik.Commons.Extensions;

namespace ObviVik.Commons.Workers
{
    public class BackgroundWorker
    {
        private readonly object _mutex = new object();
        private readonly Func<Task> _run;
        private readonly SemaphoreSlim _runLock = new SemaphoreSlim(1, 1);
        private Task _currentTask;
        private CancellationTokenSource _cts;
        private bool _isRunning;

        public BackgroundWorker(Func<Task> run)
        {
            _run = run;
        }

        public void Start()
        {
            // The same condition is checked without the lock first, and again inside it.
            if (_currentTask == null || _cts == null || _cts.IsCancellationRequested || !_isRunning)
            {
                lock (_mutex)
                {
                    if (_currentTask == null || _cts == null || _cts.IsCancellationRequested || !_isRunning)
                    {
                        _cts?.Dispose();
                        _cts = new CancellationTokenSource();
                        // The token goes only to Task.Run; the function itself receives no token.
                        _currentTask = Task.Run(Run, _cts.Token);
                    }
                }
            }
        }

        public void Stop()
        {
            lock (_mutex)
            {
                _cts.Cancel();
                // Clearing the task makes the next Start launch a new one.
                _currentTask = null;
            }
        }

        private async Task Run()
        {
            using (await _runLock.Lock())
            {
                try
                {
                    _isRunning = true;
                    await _run();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Reset after the function finishes or throws, so a later Start launches it
                    // again.
                    _isRunning = false;
                }
            }
        }
    }
}
