using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SelviLia
{
    /// <summary>
    /// Startet und verwaltet die Hintergrund-Threads des Programms. Bei ShouldStartOnlyLast wartet ein Thread,
    /// bis der vorige derselben Operation fertig ist, und läuft nur, wenn inzwischen kein neuerer angefordert wurde.
    /// </summary>
    public class TThreadManager
    {
        private static readonly TThreadManager _Current = new TThreadManager();
        private readonly List<TThreadInfo> _Threads = new List<TThreadInfo>();
        private bool _ShuttingDown;

        public static TThreadManager Current
        {
            get { return _Current; }
        }

        public void StartThread(ThreadStart start, TThreadOperation operation, bool shouldStartOnlyLast)
        {
            TThreadInfo info;
            lock (_Threads)
            {
                if (_ShuttingDown)
                    return;
                // Each marked thread waits only on the latest marked one before it, so waiting
                // forms a chain.
                var previous = _Threads.LastOrDefault(n => n.Operation == operation && n.ShouldStartOnlyLast);
                info = new TThreadInfo { CreatedAt = DateTime.Now.Ticks, Operation = operation, ShouldStartOnlyLast = shouldStartOnlyLast };
                info.Thread = new Thread(() => Run(info, shouldStartOnlyLast && previous != null ? previous.Thread : null, start));
                info.Thread.IsBackground = true;
                _Threads.Add(info);
            }
            info.Thread.Start2(operation.ToString());
        }

        private void Run(TThreadInfo info, Thread previous, ThreadStart start)
        {
            try
            {
                if (info.ShouldStartOnlyLast)
                {
                    if (previous != null)
                        previous.Join();
                    lock (_Threads)
                    {
                        int index = _Threads.IndexOf(info);
                        // A later marked entry of the same operation means a newer request, so
                        // this one is dropped. If A, B and C are all queued before A checks, only
                        // C runs its work.
                        if (_ShuttingDown || _Threads.Skip(index + 1).Any(n => n.Operation == info.Operation && n.ShouldStartOnlyLast))
                            return;
                    }
                }
                start();
            }
            finally
            {
                // Removal happens in finally, so a dropped or failed thread also leaves the list.
                lock (_Threads)
                    _Threads.Remove(info);
            }
        }

        /// <summary>Beim Beenden: keine neuen Threads mehr, laufende bekommen 2 s und werden dann abgebrochen.</summary>
        public void Shutdown()
        {
            List<TThreadInfo> running;
            lock (_Threads)
            {
                _ShuttingDown = true;
                running = _Threads.ToList();
            }
            foreach (var info in running)
            {
                // The current thread is skipped, because joining itself would wait forever.
                if (info.Thread != Thread.CurrentThread && !info.Thread.Join(2000))
                    info.Thread.Abort();
            }
        }
    }
}
