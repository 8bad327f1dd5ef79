/*
 * Lets a SemaphoreSlim be held with an awaited using block: Lock waits asynchronously for a slot
 * and returns a token whose Dispose releases it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObviVik.Commons.Extensions
{
    public static class SemaphoreExtensions
    {
        public static async Task<IDisposable> Lock(this SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync();
            return new LockDisposable(semaphore);
        }

        private class LockDisposable : IDisposable
        {
            private SemaphoreSlim _semaphore;

            public LockDisposable(SemaphoreSlim semaphore)
            {
                _semaphore = semaphore;
            }

            public void Dispose()
            {
                // Nulling the field makes a second Dispose a no-op, so each token releases at most
                // once.
                _semaphore?.Release();
                _semaphore = null;
            }
        }
    }
}
