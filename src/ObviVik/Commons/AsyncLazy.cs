/*
 * Lazily starts a task on first access to Value, and every later access shares that same task.
 */
using System;
using System.Threading.Tasks;

namespace ObviVik.Commons
{
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        /// <summary>
        /// A synchronous factory runs through Task.Factory.StartNew, so it runs as a task rather
        /// than on the first caller's thread.
        /// </summary>
        public AsyncLazy(Func<T> valueFactory) : base(() => Task.Factory.StartNew(valueFactory))
        {
        }

        public AsyncLazy(Func<Task<T>> taskFactory) : base(async () => await taskFactory.Invoke())
        {
        }
    }
}
