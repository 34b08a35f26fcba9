// Part of the stand-in for the Android device: the app's main (UI) thread, a queue of work run
// one item at a time, with a SynchronizationContext so that awaits come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace DorreLin.Host
{
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        /// <summary>
        /// Called with what a piece of work threw; the loop goes on, as an app's main looper
        /// would report and not run the rest of that item.
        /// </summary>
        public event Action<Exception> Error;

        public MainThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public bool HasQuit => queue.IsAddingCompleted;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Error?.Invoke(e);
                }
            }
        }

        public void BeginInvoke(Action action)
        {
            // Work posted after Quit is dropped, as it is when an app's process ends.
            if (!queue.IsAddingCompleted)
                queue.TryAdd(action);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            BeginInvoke(() => d(state));
        }

        /// <summary>
        /// Ends the loop once the work queued so far has run.
        /// </summary>
        public void Quit()
        {
            queue.CompleteAdding();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Runs func on the main thread and waits for its result.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvoke(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action)
        {
            Invoke(() => { action(); return true; });
        }
    }
}
