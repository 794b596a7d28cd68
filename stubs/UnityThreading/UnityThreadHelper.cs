// Stand-in for the UnityThreading asset's UnityThreadHelper: a main-thread Dispatcher whose queue the stand-in
// engine's frame loop drains once a frame on its thread, and a TaskDistributor running work on the thread pool.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityThreading;

public static class UnityThreadHelper
{
    private static readonly Dispatcher dispatcher = new Dispatcher();

    static UnityThreadHelper()
    {
        PlayerLoopHost.beforeUpdate += dispatcher.ProcessTasks;
    }

    /// <summary>The queue of work for the main thread; the frame loop runs it once a frame, before Update.</summary>
    public static Dispatcher Dispatcher => dispatcher;

    public static TaskDistributor TaskDistributor { get; } = new TaskDistributor();

    public static bool IsMainThread() => Thread.CurrentThread.ManagedThreadId == PlayerLoopHost.mainThreadId;
}

namespace UnityThreading
{
    public abstract class DispatcherBase
    {
        public abstract Task Dispatch(Action action);
    }

    public class Dispatcher : DispatcherBase
    {
        private readonly ConcurrentQueue<(Action action, TaskCompletionSource done)> queue = new ConcurrentQueue<(Action, TaskCompletionSource)>();

        public override Task Dispatch(Action action)
        {
            var done = new TaskCompletionSource();
            queue.Enqueue((action, done));
            return done.Task;
        }

        /// <summary>Runs the queued work in order; an exception is logged and ends only its own item.</summary>
        public void ProcessTasks()
        {
            while (queue.TryDequeue(out var item))
            {
                try
                {
                    item.action();
                    item.done.SetResult();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    item.done.SetException(e);
                }
            }
        }
    }

    public class TaskDistributor : DispatcherBase
    {
        public override Task Dispatch(Action action) => Task.Run(action);
    }
}
