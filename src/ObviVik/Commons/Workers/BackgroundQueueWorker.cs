/*
 * Runs an async action on queued items in first-in order on a single background loop. Queue adds
 * the item, releases a semaphore that counts pending items and starts the BackgroundWorker. The
 * loop waits on that semaphore and peeks at the head item. It removes the item only after the
 * action returns true. A false result or an exception leaves the item at the head and releases the
 * semaphore again, so the same item is tried again.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using ObviVik.Commons.Extensions;

namespace ObviVik.Commons.Workers
{
    public class BackgroundQueueWorker<TWorkItem> where TWorkItem : class
    {
        private readonly BackgroundWorker _worker;
        private readonly Func<TWorkItem, Task<bool>> _itemAction;
        private readonly Action<TWorkItem, Exception> _onException;
        private readonly ConcurrentQueue<TWorkItem> _waitingQueue = new ConcurrentQueue<TWorkItem>();
        /// <summary>
        /// Counts the items waiting; it starts at zero so the loop blocks until Queue releases it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(0, 100000000);
        /// <summary>
        /// Only one RunAsync loop processes the queue, even if the worker starts it more than once.
        /// </summary>
        private readonly SemaphoreSlim _runAsyncSemaphore = new SemaphoreSlim(1);

        public BackgroundQueueWorker(Func<TWorkItem, Task<bool>> itemAction, Action<TWorkItem, Exception> onException = null)
        {
            _itemAction = itemAction;
            _onException = onException;
            _worker = new BackgroundWorker(RunAsync);
            _worker.Start();
        }

        public void Queue(TWorkItem item)
        {
            _waitingQueue.Enqueue(item);
            _semaphore.Release();
            _worker.Start();
        }

        private async Task RunAsync()
        {
            using (await _runAsyncSemaphore.Lock())
            {
                TWorkItem item = null;

                while (true)
                {
                    await _semaphore.WaitAsync();

                    try
                    {
                        // Peeking rather than dequeuing keeps the item first until the action
                        // reports success.
                        if (_waitingQueue.TryPeek(out item))
                        {
                            var success = await _itemAction(item);

                            if (success)
                            {
                                _waitingQueue.TryDequeue(out _);
                            }
                            else
                            {
                                // not success: the item stays first and is tried again
                                _semaphore.Release();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The item passed is the peeked head; with no handler the exception is
                        // only followed by the retry release.
                        _onException?.Invoke(item, ex);
                        _semaphore.Release();
                    }
                }
            }
        }
    }
}
