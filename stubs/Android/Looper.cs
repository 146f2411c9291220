// Stand-in for Android.OS.Looper / Handler: the app's main (UI) thread with its message queue.
// On a device the OS runs this loop; here the console host (stubs/AndroidHost) runs it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        public static Looper MainLooper { get; private set; }

        readonly object gate = new object();
        readonly List<(DateTime due, long seq, Action action, bool isTimer)> queue = new List<(DateTime, long, Action, bool)>();
        long seq;
        bool quit;
        int running;

        public Thread Thread { get; private set; }
        /// <summary>When the loop last ran work that was not a timer tick (UTC).</summary>
        public DateTime LastWorkUtc { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// Android throws when the main looper is prepared a second time, but this stub replaces
        /// MainLooper and the synchronization context without a check.
        /// </summary>
        public static void PrepareMainLooper()
        {
            var looper = new Looper { Thread = Thread.CurrentThread };
            MainLooper = looper;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
        }

        /// <summary>
        /// Android's MyLooper gives any thread the looper it prepared for itself; here only the
        /// main thread has a looper, so every other thread gets null.
        /// </summary>
        public static Looper MyLooper() => MainLooper != null && MainLooper.Thread == Thread.CurrentThread ? MainLooper : null;

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public void Post(Action action) => PostDelayed(action, 0, false);

        /// <summary>
        /// On Android, work is queued through a Handler, and Looper has no Post or timer flag; here
        /// the looper takes posts itself, and isTimer only keeps ticks out of LastWorkUtc and
        /// HasDueWork.
        /// </summary>
        public void PostDelayed(Action action, long delayMillis, bool isTimer)
        {
            lock (gate)
            {
                queue.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), seq++, action, isTimer));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the queue until Quit is called; exceptions thrown by posted work are reported like an uncaught exception.</summary>
        public void Loop()
        {
            while (true)
            {
                (DateTime due, long seq, Action action, bool isTimer) next;
                lock (gate)
                {
                    while (true)
                    {
                        if (quit) return;
                        var now = DateTime.UtcNow;
                        int best = -1;
                        for (int i = 0; i < queue.Count; i++)
                            if (best < 0 || queue[i].due < queue[best].due || (queue[i].due == queue[best].due && queue[i].seq < queue[best].seq)) best = i;
                        if (best >= 0 && queue[best].due <= now)
                        {
                            next = queue[best];
                            queue.RemoveAt(best);
                            running++;
                            break;
                        }
                        var wait = best >= 0 ? queue[best].due - now : TimeSpan.FromMilliseconds(-1);
                        Monitor.Wait(gate, wait < TimeSpan.Zero && best >= 0 ? TimeSpan.Zero : wait);
                    }
                }
                try { next.action(); }
                catch (Exception e) { Android.Runtime.AndroidEnvironment.Raise(e); }
                finally
                {
                    lock (gate)
                    {
                        running--;
                        if (!next.isTimer) LastWorkUtc = DateTime.UtcNow;
                        Monitor.PulseAll(gate);
                    }
                }
            }
        }

        public void Quit()
        {
            lock (gate) { quit = true; Monitor.PulseAll(gate); }
        }

        /// <summary>True while work that is due (not a future timer) is queued or running.</summary>
        public bool HasDueWork
        {
            get
            {
                lock (gate)
                {
                    if (running > 0) return true;
                    var now = DateTime.UtcNow;
                    foreach (var q in queue) if (q.due <= now && !q.isTimer) return true;
                    return false;
                }
            }
        }
    }

    /// <summary>Lets `await` in code on the main thread continue on the main thread, as on Android.</summary>
    public sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;
        public LooperSynchronizationContext(Looper looper) { this.looper = looper; }
        public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                looper.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw error;
            }
        }
        public override SynchronizationContext CreateCopy() => this;
    }
}
