/*
 * Tests the lock handlers, AsyncValue, TaskHelp, culture flow in TaskFactory, language switching
 * in ThreadFactory, Debouncer and ResetLazy. OnOtherThread runs a check on a fresh thread and
 * waits for it, so lock state is seen from a thread that does not own the lock. Tests that change
 * CultureInfo.CurrentCulture or ServiceProvider.Default restore them in finally blocks, because
 * both are shared with other code.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using PelsaRex.LibX.Core;
using PelsaRex.LibX.Core.Globalization;
using PelsaRex.LibX.Core.Threading;
using ServiceProvider = PelsaRex.LibX.Core.ServiceProvider;
using TaskFactory = PelsaRex.LibX.Core.Threading.TaskFactory;

namespace PelsaRex.Tests;

public class ThreadingTests
{
    /// <summary>
    /// Monitor and Mutex are reentrant for their owner, so a blocked or failed acquire can only be
    /// observed from a different thread; Join makes the result ready before it is returned.
    /// </summary>
    static T OnOtherThread<T>(Func<T> func)
    {
        T result = default!;
        var thread = new Thread(() => result = func());
        thread.Start();
        thread.Join();
        return result;
    }

    [Fact]
    public void LockHandlers_EnterTimeOutReportBlockedAndCheckBalance()
    {
        // Named mutexes are system-wide, so a GUID suffix keeps this test from colliding with
        // other processes or runs.
        ILockHandler[] handlers = [new MonitorLockHandler(new object(), "monitor"), new MutexLockHandler("pelsarex-" + Guid.NewGuid().ToString("N"))];
        foreach (var handler in handlers)
        {
            Assert.False(handler.IsBlocked);
            using (new LockHandlerLocker(handler))
            {
                // While the lock is held, another thread must see it as blocked, time out after 50
                // ms on TryEnter, and fail when it calls Exit without owning the lock.
                Assert.True(OnOtherThread(() => handler.IsBlocked));
                Assert.False(OnOtherThread(() => handler.TryEnter(TimeSpan.FromMilliseconds(50))));
                Assert.NotNull(OnOtherThread(() => Record.Exception(handler.Exit)));
                var e = Assert.Throws<LockUnbalanceException>(handler.CheckLockBalance);
                Assert.Contains(handler.ResourceName, e.Message);
            }
            // Once the locker is disposed the balance check passes, and another thread can enter
            // and release.
            handler.CheckLockBalance();
            Assert.True(OnOtherThread(() => { var entered = handler.TryEnter(); if (entered) handler.Exit(); return entered; }));
        }

        // The dummy handler never blocks, even for a zero timeout or after a prior Enter.
        ILockHandler dummy = DummyLockHandler.Default;
        dummy.Enter();
        Assert.True(dummy.TryEnter(TimeSpan.Zero));
        Assert.False(dummy.IsBlocked);
    }

    [Fact]
    public async Task AsyncLockHandler_IsNotReentrant_AndTimesOut()
    {
        var handler = new AsyncLockHandler("async");
        await handler.EnterAsync();

        Assert.True(handler.IsBlocked);
        // The same async flow cannot enter a second time; it times out, which is the non-reentrant
        // behaviour named by the test.
        Assert.False(await handler.TryEnterAsync(TimeSpan.FromMilliseconds(50)));
        Assert.Throws<LockUnbalanceException>(handler.CheckLockBalance);
        handler.Exit();
        Assert.True(await handler.TryEnterAsync(TimeSpan.Zero));
        handler.Exit();
        handler.CheckLockBalance();
        // Exiting when the lock is not held throws SemaphoreFullException, and the balance check
        // still passes afterwards.
        Assert.Throws<SemaphoreFullException>(handler.Exit);
        handler.CheckLockBalance();
        Assert.True(await DummyLockHandler.AsyncDefault.TryEnterAsync(TimeSpan.Zero));
    }

    [Fact]
    public async Task AsyncValue_RunsFactoryOnce_AgainAfterFailureOrReset()
    {
        var value = new AsyncValue<int>();
        var calls = 0;
        var gate = new TaskCompletionSource();
        // The factory waits on the gate, so all eight callers arrive before any result exists; it
        // returns the call count to reveal how often it ran.
        Func<Task<int>> factory = async () => { Interlocked.Increment(ref calls); await gate.Task; return calls; };

        var all = Enumerable.Range(0, 8).Select(_ => Task.Run(() => value.GetOrCreateAsync(factory))).ToArray();
        Assert.Equal(default, value.TryGetValue());
        gate.SetResult();
        // Every caller gets 1, so the factory ran exactly once for all eight concurrent requests.
        Assert.All(await Task.WhenAll(all), v => Assert.Equal(1, v));
        Assert.Equal(1, value.TryGetValue());

        value.Reset();
        Assert.False(value.IsInitialized);
        // After Reset the factory runs again, and calls becomes 2.
        Assert.Equal(2, await value.GetOrCreateAsync(factory));

        var failing = new AsyncValue<int>();
        // A faulted task and a synchronous throw both reach the caller and are not cached; the
        // next call runs a new factory and gets 5.
        await Assert.ThrowsAsync<InvalidOperationException>(() => failing.GetOrCreateAsync(() => Task.FromException<int>(new InvalidOperationException())));
        await Assert.ThrowsAsync<FormatException>(() => failing.GetOrCreateAsync(() => throw new FormatException()));
        Assert.Equal(5, await failing.GetOrCreateAsync(() => Task.FromResult(5)));
    }

    [Fact]
    public async Task TaskHelp_WaitSyncResultsAndLinkedSource()
    {
        Assert.Equal(3, TaskHelp.WaitSync(Task.FromResult(3), TimeSpan.FromSeconds(1)));
        Assert.Equal(4, TaskHelp.WaitSyncSafe(() => Task.FromResult(4)));
        // Assert.Throws matches the exact type, so WaitSync must rethrow the inner exception
        // rather than an AggregateException.
        Assert.Throws<InvalidOperationException>(() => TaskHelp.WaitSync(Task.FromException(new InvalidOperationException()), TimeSpan.FromSeconds(1)));
        Assert.Throws<InvalidOperationException>(() => TaskHelp.WaitSync(Task.FromException<int>(new InvalidOperationException()), TimeSpan.FromSeconds(1)));

        using (var timeoutOnly = TaskHelp.CreateLinkedSource(TimeSpan.FromMilliseconds(20), out var timeoutToken))
        {
            Assert.Equal(timeoutToken, timeoutOnly.Token);
            // ContinueWith absorbs the cancellation, so this simply waits until the 20 ms timeout
            // fires.
            await Task.Delay(Timeout.Infinite, timeoutToken).ContinueWith(_ => { });
            Assert.True(timeoutOnly.IsCancellationRequested);
        }

        using var other = new CancellationTokenSource();
        using var linked = TaskHelp.CreateLinkedSource(TimeSpan.FromMinutes(1), out var longTimeout, other.Token);
        // Cancelling the other token cancels the linked source but not the out token, which
        // carries only the one-minute timeout.
        other.Cancel();
        Assert.True(linked.IsCancellationRequested);
        Assert.False(longTimeout.IsCancellationRequested);
    }

    [Fact]
    public async Task TaskFactory_StartNew_CarriesTheCallersCulture()
    {
        var previous = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
        try
        {
            Task<string> culture;
            // With flow suppressed, the culture does not reach the task through the
            // ExecutionContext, so seeing "fr-FR" proves that StartNew carries the culture across
            // itself.
            using (ExecutionContext.SuppressFlow())
            {
                culture = TaskFactory.StartNew(() => CultureInfo.CurrentCulture.Name);
            }
            Assert.Equal("fr-FR", await culture);
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    /// <summary>
    /// Records the id of the thread that calls SwitchLanguage.
    /// </summary>
    class LanguageManager : ILanguageManager
    {
        public int? ThreadId;
        public string SwitchLanguage(IEnumerable<string>? userLanguages = null)
        {
            ThreadId = Environment.CurrentManagedThreadId;
            return "en";
        }
    }

    [Fact]
    public void ThreadFactory_SwitchesLanguageOnTheNewThread()
    {
        var manager = new LanguageManager();
        int? threadId = null;
        // The language manager is reached through ServiceProvider.Default; it is cleared in
        // finally so it does not leak into other tests.
        ServiceProvider.Default = new ServiceCollection().AddSingleton<ILanguageManager>(manager).BuildServiceProvider();
        try
        {
            var thread = ThreadFactory.CreateThread(() => threadId = Environment.CurrentManagedThreadId);
            thread.Start();
            thread.Join();
        }
        finally
        {
            ServiceProvider.Default = null!;
        }

        Assert.NotNull(threadId);
        // Matching ids show that SwitchLanguage ran on the created thread, not on the calling one.
        Assert.Equal(threadId, manager.ThreadId);
    }

    [Fact]
    public async Task Debouncer_DropsCallsInsideItsInterval()
    {
        var calls = 0;
        var debouncer = new Debouncer(TimeSpan.FromMinutes(1));
        // With a one-minute interval only the first of the three calls runs, the async one
        // included, so calls is 1.
        debouncer.Invoke(() => calls++);
        debouncer.Invoke(() => calls++);
        await debouncer.InvokeAsync(() => { calls++; return Task.CompletedTask; });
        Assert.Equal(1, calls);

        // A zero interval throttles nothing: both calls run and calls goes from 1 to 3.
        var unthrottled = new Debouncer(TimeSpan.Zero);
        unthrottled.Invoke(() => calls++);
        unthrottled.Invoke(() => calls++);
        Assert.Equal(3, calls);
    }

    [Fact]
    public void ResetLazy_RunsFactoryAgainAfterReset()
    {
        var calls = 0;
        // Using ++calls makes the value equal to the number of factory runs.
        var lazy = new ResetLazy<int>(() => ++calls);
        Assert.Equal(1, lazy.Value);
        Assert.Equal(1, lazy.Value);
        lazy.Reset();
        Assert.Equal(2, lazy.Value);
    }
}
