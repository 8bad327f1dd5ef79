/*
 * Tests the shared helpers by what callers see: async commands, a lazily started task, a throttle,
 * a retrying background queue worker, navigation parameters served through dependency injection,
 * and small extension methods. Eventually is the common wait, and the storage and Forms tests
 * reuse it: it polls a condition every 20 ms until it holds or the time runs out. Asynchronous
 * effects are checked this way instead of with fixed sleeps. HelpersWork changes the static
 * DefaultErrorHandler and sets it back to null at its end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using ObviVik.Commons;
using ObviVik.Commons.Commands;
using ObviVik.Commons.Extensions;
using ObviVik.Commons.Services;
using ObviVik.Commons.Workers;
using Xunit;

namespace Tests.Commons
{
    public class CommonsTests
    {
        /// <summary>
        /// The condition is tried before the deadline is checked, so it always gets at least one
        /// try, even with seconds set to 0. With the default of 10 seconds and a condition that
        /// turns true after 200 ms, the loop polls about ten times.
        /// </summary>
        internal static async Task Eventually(Func<Task<bool>> condition, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await condition())
            {
                // Failing here throws out of the loop with a message, instead of letting it spin
                // forever.
                Assert.True(DateTime.UtcNow < end, "condition not met in time");
                await Task.Delay(20);
            }
        }

        [Fact]
        public async Task AsyncCommandRunsItsActionAndRefusesASecondRunMeanwhile()
        {
            // The gate holds the first run open, so the command is still busy when the second
            // Execute arrives.
            var gate = new TaskCompletionSource<bool>();
            var runs = new List<int>();
            var changed = 0;
            ICommand command = new AsyncCommand<int>(async x => { runs.Add(x); await gate.Task; });
            command.CanExecuteChanged += (_, _) => changed++;

            command.Execute(1);
            // While the first run waits on the gate, the command reports that it cannot run, and
            // the Execute(2) that follows is expected to add nothing to runs.
            Assert.False(command.CanExecute(2));
            command.Execute(2);
            gate.SetResult(true);
            // Becoming runnable again happens after the awaited action ends, not at SetResult, so
            // it is polled for.
            await Eventually(() => Task.FromResult(command.CanExecute(3)));

            Assert.Equal(new[] { 1 }, runs);
            Assert.True(changed > 0);

            var ran = false;
            // The second argument is a can-run predicate that is checked together with the busy
            // state: once the action sets ran, CanExecute turns false even though nothing is
            // running.
            ICommand plain = new AsyncCommand(() => { ran = true; return Task.CompletedTask; }, () => !ran);
            plain.Execute(null);
            Assert.True(ran);
            Assert.False(plain.CanExecute(null));

            var errors = new ConcurrentQueue<Exception>();
            // A throw from the action goes to errorHandler instead of out of Execute. The error is
            // read right after Execute, without waiting, and CanExecute must be true again, so a
            // failure leaves the command runnable.
            ICommand failing = new AsyncCommand(() => throw new InvalidOperationException(), errorHandler: errors.Enqueue);
            failing.Execute(null);
            Assert.IsType<InvalidOperationException>(Assert.Single(errors));
            Assert.True(failing.CanExecute(null));
        }

        [Fact]
        public async Task AsyncLazyStartsOnFirstUseAndSharesOneTask()
        {
            var calls = 0;
            // Interlocked counts the factory's runs. calls stays 0 after construction, which shows
            // the factory waits for the first read of Value.
            var lazy = new AsyncLazy<int>(async () => { await Task.Yield(); return Interlocked.Increment(ref calls); });
            Assert.Equal(0, calls);

            Assert.Equal(1, await lazy.Value);
            // The second await also gives 1, so both reads share the one task and the factory ran
            // once.
            Assert.Equal(1, await lazy.Value);
            // A factory that returns a plain value is also accepted.
            Assert.Equal(7, await new AsyncLazy<int>(() => 7).Value);
        }

        [Fact]
        public async Task ThrottlingRunsOnlyTheLastQuickCallAndNothingBetweenCancelAndRestore()
        {
            var runs = new ConcurrentQueue<int>();
            // Calls that come within 100 ms of each other replace one another, and only the last
            // of them runs.
            var throttling = new ThrottlingManager(TimeSpan.FromMilliseconds(100));

            throttling.Throttle(() => runs.Enqueue(1));
            throttling.ThrottleAsync(() => { runs.Enqueue(2); return Task.CompletedTask; });
            // Actions 1 and 2 come back to back, so only 2 is expected to run.
            await Eventually(() => Task.FromResult(runs.Contains(2)));

            throttling.Throttle(() => runs.Enqueue(3));
            // Cancel drops the pending 3. The test then expects the 4 given after Cancel never to
            // run, even after three windows of waiting, until Restore.
            throttling.Cancel();
            throttling.Throttle(() => runs.Enqueue(4));
            await Task.Delay(300);
            throttling.Restore();
            throttling.Throttle(() => runs.Enqueue(5));
            await Eventually(() => Task.FromResult(runs.Contains(5)));

            // The exact sequence 2, 5 shows that neither the replaced call nor the calls made
            // while cancelled slipped through.
            Assert.Equal(new[] { 2, 5 }, runs);
        }

        [Fact]
        public async Task QueueWorkerHandlesItemsInOrderAndRetriesAFailedOrThrowingOne()
        {
            var seen = new ConcurrentQueue<string>();
            var thrown = new ConcurrentQueue<string>();
            var failures = 2;
            var throws = 1;
            // A handler result of false asks for the item to be tried again. A throw goes to the
            // second delegate and the item is also tried again.
            var worker = new BackgroundQueueWorker<string>(item =>
            {
                seen.Enqueue(item);
                if (item == "c" && Interlocked.Decrement(ref throws) == 0)
                    throw new InvalidOperationException(item);
                // failures goes 2 → 1 → 0 → -1, and only the third decrement is below zero, so "b"
                // fails twice and succeeds on its third try. throws goes 1 → 0 on the first "c",
                // which throws, and to -1 on the retry, which succeeds. That gives a, b, b, b, c,
                // c.
                return Task.FromResult(item != "b" || Interlocked.Decrement(ref failures) < 0);
            }, (item, ex) => thrown.Enqueue(item + ":" + ex.Message));

            foreach (var item in new[] { "a", "b", "c" })
                worker.Queue(item);

            // the last item is tried again after its throw without another item being queued
            await Eventually(() => Task.FromResult(seen.Count == 6));
            Assert.Equal(new[] { "a", "b", "b", "b", "c", "c" }, seen);
            // The message is the item itself, so the single report reads "c:c".
            Assert.Equal(new[] { "c:c" }, thrown);
        }

        [Fact]
        public void NavigationParametersResolveTheLastAddedOneFirstThenNull()
        {
            // Scanning this test assembly registers TestParameter for resolution straight from the
            // service provider.
            var services = new ServiceCollection().AddNavigationParametersResolution(GetType().Assembly).BuildServiceProvider();
            var parameters = services.GetService<INavigationParameterService>();

            parameters.Add(new TestParameter { Value = 1 });
            parameters.Add(new TestParameter { Value = 2 });

            // Parameters come back last-in first-out, each one only once, and then null once the
            // stack is empty.
            Assert.Equal(2, services.GetService<TestParameter>().Value);
            Assert.Equal(1, services.GetService<TestParameter>().Value);
            Assert.Null(services.GetService<TestParameter>());
        }

        /// <summary>
        /// Found by the assembly scan because it implements INavigationParameter.
        /// </summary>
        public class TestParameter : INavigationParameter
        {
            public int Value { get; set; }
        }

        /// <summary>
        /// This smallest subclass is enough to check that SetProperty raises no event when the
        /// value is unchanged.
        /// </summary>
        private class Observed : NotifyPropertyChangedObject
        {
            private int _value;

            public int Value
            {
                get => _value;
                set => SetProperty(ref _value, value);
            }
        }

        [Fact]
        public async Task HelpersWork()
        {
            // InPercentageBounds clamps into 0 to 1, so 2 becomes 1 and -1 becomes 0. The
            // 100-based variant maps NaN to 100.
            Assert.Equal(1f, 2f.InPercentageBounds());
            Assert.Equal(0d, (-1d).InPercentageBounds());
            Assert.Equal(100f, float.NaN.In100PercentageBounds());
            // By default 12.345 is written with two decimals and a space before the sign. The
            // three arguments on the next line give one decimal and no space.
            Assert.Equal("12.35 %", 12.345.AsPercentageString());
            Assert.Equal("5.0%", 5f.AsPercentageString(false, 1, true));
            Assert.Equal("texte", "texte".TranslateFromFrToCurrentLocale());
            // Called through its class because the System.Linq namespace imported here has a
            // ToHashSet of the same shape, which would make the extension call ambiguous.
            Assert.Equal(2, ObviVik.Commons.Extensions.CollectionExtensions.ToHashSet(new[] { 1, 1, 2 }).Count);
            Assert.Equal(3, await 3.AsTask());

            var semaphore = new SemaphoreSlim(1, 1);
            // Lock hands back a disposable that holds the semaphore: the count is 0 inside the
            // using and back to 1 after it is disposed.
            using (await semaphore.Lock())
                Assert.Equal(0, semaphore.CurrentCount);
            Assert.Equal(1, semaphore.CurrentCount);

            var errors = new ConcurrentQueue<Exception>();
            ObviVik.Commons.Extensions.TaskExtensions.DefaultErrorHandler = errors.Enqueue;
            // A faulted task passed to FireAndForget reports its exception to DefaultErrorHandler
            // on its own time, so the queue is polled.
            Task.FromException(new InvalidOperationException()).FireAndForget();
            await Eventually(() => Task.FromResult(errors.Count == 1));
            ObviVik.Commons.Extensions.TaskExtensions.DefaultErrorHandler = null;

            var changes = new List<string>();
            var observed = new Observed();
            observed.PropertyChanged += (_, e) => changes.Add(e.PropertyName);
            observed.Value = 1;
            // Setting the same value a second time must not add a second "Value" notification.
            observed.Value = 1;
            Assert.Equal(new[] { "Value" }, changes);
        }
    }
}
