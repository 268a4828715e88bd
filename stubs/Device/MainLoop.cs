// Stand-in for Android's main (UI) thread and its looper: one thread runs all UI work; its
// SynchronizationContext counts the running `async void` handlers so the device knows when the app is idle.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Stubs
{
    public static partial class StandInDevice
    {
        /// <summary>Seconds without any progress after which the device stops waiting for the app's outstanding work.</summary>
        public static double TimeoutSeconds { get; set; } = 30;

        static readonly MainContext ctx = new MainContext();
        static int iStuck;   // operations given up on: later commands do not wait for them again

        internal static bool IsMainThread => Thread.CurrentThread == ctx.Thread;

        internal static void Post(Action action) => ctx.Post(_ => action(), null);

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        static void OnMain(Action action)
        {
            if (IsMainThread) { action(); return; }
            Exception error = null;
            ctx.Send(_ => { try { action(); } catch (Exception ex) { error = ex; } }, null);
            if (error != null)
                throw new InvalidOperationException("stand-in device: " + error.Message, error);
        }

        /// <summary>Runs queued work until the queue is empty and no async handler runs, or the app waits for the user.</summary>
        static void RunUntilIdle()
        {
            DateTime dtLast = DateTime.UtcNow;
            while (true)
            {
                UpdatePages();
                if (ctx.RunOne(0)) { dtLast = DateTime.UtcNow; continue; }
                iStuck = Math.Min(iStuck, ctx.Operations);
                // a handler awaiting a modal page it pushed waits for the user, too
                if (ctx.Operations <= iStuck + (app?.NavigationProxy.ModalStack.Count ?? 0) || WaitsForUser) break;
                if (ctx.RunOne(100)) { dtLast = DateTime.UtcNow; continue; }
                if ((DateTime.UtcNow - dtLast).TotalSeconds > TimeoutSeconds)
                {
                    Show($"warning: the app still has {ctx.Operations - iStuck} operation(s) running after {TimeoutSeconds} s without progress; not waiting any longer");
                    iStuck = ctx.Operations;
                    break;
                }
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
            int iOperations;
            public readonly Thread Thread;

            public MainContext()
            {
                Thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    while (true) RunOne(Timeout.Infinite);
                }) { IsBackground = true, Name = "main" };
                Thread.Start();
            }

            public int Operations => Volatile.Read(ref iOperations);

            public bool RunOne(int iTimeoutMs)
            {
                if (!queue.TryTake(out var work, iTimeoutMs)) return false;
                try { work.Item1(work.Item2); }
                catch (Exception ex)
                {
                    Show($"app crashed: {ex.GetType().Name}: {ex.Message}");
                    Console.Error.WriteLine(ex);
                }
                return true;
            }

            public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override void OperationStarted() => Interlocked.Increment(ref iOperations);
            public override void OperationCompleted() => Interlocked.Decrement(ref iOperations);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
