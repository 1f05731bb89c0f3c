/*
 * Holds a thread with its creation time, an operation and a start flag, plus an extension that
 * names a thread and then starts it.
 */
using System.Threading;
using System.Windows.Controls;

namespace SelviLia
{
    public class TThreadInfo
    {
        public long CreatedAt { get; set; }
        public Thread Thread { get; set; }
        public TThreadOperation Operation { get; set; }
        public bool ShouldStartOnlyLast { get; set; }
    }

    public static class ThreadExtensions
    {
        public static void Start2(this Thread t, string Name)
        {
            t.Name = Name;

            t.Start();
        }
    }
}
