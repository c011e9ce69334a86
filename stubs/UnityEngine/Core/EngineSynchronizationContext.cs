// Stand-in for the Unity engine: the main thread's synchronization context, whose posted work runs in the frame loop.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class EngineSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private readonly int mainThread = Thread.CurrentThread.ManagedThreadId;

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(_ =>
            {
                d(state);
                done.Set();
            }, null);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Run()
        {
            int count = queue.Count;
            for (int i = 0; i < count && queue.TryDequeue(out var work); i++)
            {
                EngineLoop.Guard(() => work.callback(work.state));
            }
        }
    }
}
