using System.Collections.Concurrent;
using System.Threading;
using SelviLia;
using Xunit;

namespace Tests.SelviLia
{
    /// <summary>
    /// Die Teile von SelviLia.dll, die ohne PresentationFramework laden: Helper-Textregeln,
    /// Thread-Hilfen. (TTextBox, PflegeListBoxItem, ArtikelPZNEingabe erben von WPF-Typen und laden unter Mono nicht.)
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// A null or empty start gets no leading separator, but an empty addition still does, so
        /// "A" plus "" gives "A,".
        /// </summary>
        [Theory]
        [InlineData("", "A", "A")]
        [InlineData(null, "A", "A")]
        [InlineData("A", "B", "A,B")]
        [InlineData("A", "", "A,")]
        public void AddSeper_setzt_Trenner_nur_zwischen_Teile(string result, string add, string expected)
        {
            Assert.Equal(expected, Helper.AddSeper(ref result, add, ","));
            // result is passed by ref, so this checks that the joined text is also written back,
            // not only returned.
            Assert.Equal(expected, result);
        }

        [Theory]
        [InlineData("A", "", "A")]
        [InlineData("A", null, "A")]
        [InlineData(null, null, "")]
        [InlineData("A", "B", "A,B")]
        public void AddSeperCheckWhitespace_ueberspringt_leere_Teile(string result, string add, string expected)
        {
            Assert.Equal(expected, Helper.AddSeperCheckWhitespace(ref result, add, ","));
        }

        [Fact]
        public void Start2_benennt_und_startet_den_Thread()
        {
            string name = null;
            var t = new Thread(() => name = Thread.CurrentThread.Name);
            t.Start2("Suche");
            Assert.True(t.Join(5000));
            Assert.Equal("Suche", name);
        }

        [Fact]
        public void StartThread_mit_ShouldStartOnlyLast_laesst_nur_die_neueste_wartende_Anforderung_laufen()
        {
            var started = new ManualResetEventSlim(false);
            var gate = new ManualResetEventSlim(false);
            var finished = new ManualResetEventSlim(false);
            var ran = new ConcurrentQueue<int>();
            var tm = TThreadManager.Current;

            // 1 läuft schon, 2 und 3 warten auf ihn; danach läuft nur 3
            tm.StartThread(() => { started.Set(); gate.Wait(5000); ran.Enqueue(1); }, TThreadOperation.DMSPreSelectedChanged, true);
            // Waiting until the first action runs makes sure 2 and 3 are queued behind a busy
            // operation instead of racing it.
            Assert.True(started.Wait(5000));
            tm.StartThread(() => ran.Enqueue(2), TThreadOperation.DMSPreSelectedChanged, true);
            tm.StartThread(() => { ran.Enqueue(3); finished.Set(); }, TThreadOperation.DMSPreSelectedChanged, true);
            gate.Set();

            Assert.True(finished.Wait(5000));
            // 2 never runs; it is replaced by the newer request 3, which starts only after 1 has
            // finished.
            Assert.Equal(new[] { 1, 3 }, ran.ToArray());
        }

        [Fact]
        public void StartThread_ohne_ShouldStartOnlyLast_laesst_jede_Anforderung_laufen()
        {
            // With false no request replaces another, so the countdown reaches zero only if all
            // three actions ran.
            var done = new CountdownEvent(3);
            for (int i = 0; i < 3; i++)
                TThreadManager.Current.StartThread(() => done.Signal(), TThreadOperation.DataINput, false);
            Assert.True(done.Wait(5000));
        }
    }
}
