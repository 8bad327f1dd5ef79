/*
 * Debounces actions: each call waits the throttling time and then runs only if no newer call came
 * in meanwhile, and the action runs on a thread-pool thread. Cancel drops pending calls and blocks
 * new ones until Restore is called.
 */
using System;
using System.Threading.Tasks;

namespace ObviVik.Commons
{
    public class ThrottlingManager
    {
        private readonly TimeSpan _throttlingTime;

        private Guid _throttleId;

        private bool _isCancelled;

        public ThrottlingManager(TimeSpan throttlingTime)
        {
            _throttlingTime = throttlingTime;
        }

        public void Throttle(Action action)
        {
            if (_isCancelled)
            {
                return;
            }

            // Each call stamps a new id; after the delay only the holder of the latest id runs.
            // With 300 ms, calls at 0 and 100 ms leave just the second, which runs near 400 ms.
            var id = Guid.NewGuid();
            _throttleId = id;

            Task.Run(async () =>
            {
                await Task.Delay(_throttlingTime);

                if (id == _throttleId)
                {
                    action.Invoke();
                }
            });
        }

        public void ThrottleAsync(Func<Task> action)
        {
            if (_isCancelled)
            {
                return;
            }

            var id = Guid.NewGuid();
            _throttleId = id;

            Task.Run(async () =>
            {
                await Task.Delay(_throttlingTime);

                if (id == _throttleId)
                {
                    await action.Invoke();
                }
            });
        }

        public void Cancel()
        {
            _isCancelled = true;
            // Replacing the id makes every pending delay find a mismatch, so nothing queued runs;
            // Restore does not bring those calls back.
            _throttleId = Guid.NewGuid();
        }

        public void Restore()
        {
            _isCancelled = false;
        }
    }
}
