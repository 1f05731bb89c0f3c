using System;
using System.Diagnostics;
using System.IO;
using VelroLin;
using VelroLinInterop;
using Xunit;
using Rezept = VelroLin.SharedMemInterop.CInterOpDataRezept;

namespace Tests.DAL
{
    public class SharedMemTests
    {
        // The second process plays VelroLin's helper loop: read the request, answer with a
        // type-12 line through WriteAndWaitOnRead, then wait for the client's Cleanup.
        const string Helper = @"
using VelroLin;
var mem = new CSharedMem<SharedMemInterop.CInterOpDataRezept>(""AIT2COUPConnect"", ""GUID"");
SharedMemInterop.CInterOpDataRezept d;
int code = 1;
for (int i = 0; i < 400 && code == 1; i++) { if (mem.Read(out d) && d.m_nIsNotEmpty != 0 && d.m_nType == 10) code = 2; else System.Threading.Thread.Sleep(50); }
var r = SharedMemInterop.CreateCInterOpData();
r.m_nType = 12; r.PZN = d.IN_PZN_Coupon; r.Menge = 2.5m; r.LfdNr = 0; r.Count = 1; r.m_strMessage = ""Zeile 0"";
for (int i = 0; i < 5 && code == 2; i++) if (mem.WriteAndWaitOnRead(r)) code = 3;
for (int i = 0; i < 400 && code == 3; i++) { if (mem.Read(out d) && d.m_nIsNotEmpty == 0 && d.m_nType == 0) code = 0; else System.Threading.Thread.Sleep(50); }
System.Environment.Exit(code);
";

        [Fact]
        public void BlockWrittenInOneProcessIsReadInAnotherWithAcknowledgement()
        {
            string guid = Guid.NewGuid().ToString();
            string script = Path.Combine(Path.GetTempPath(), guid + ".csx");
            File.WriteAllText(script, Helper.Replace("GUID", guid));
            using (var mem = new CSharedMem<Rezept>("AIT2COUPConnect", guid, true))
            {
                Rezept req = SharedMemInterop.CreateCInterOpData();
                req.m_nType = 10;
                req.IN_PZN_Coupon = "1234567";
                // The request is written before the helper starts, so the helper's first
                // successful Read finds it.
                Assert.True(mem.Write(req));

                // The reference to the CSharedMem assembly lets the script compile against the
                // same shared-memory code.
                var p = Process.Start(new ProcessStartInfo("csharp", "-r:\"" + typeof(CSharedMem<>).Assembly.Location + "\" \"" + script + "\"") { UseShellExecute = false });
                Rezept res = default(Rezept);
                var sw = Stopwatch.StartNew();
                // Polls up to 30 s for the helper's type-12 answer.
                while (!(mem.Read(out res) && res.m_nType == 12) && sw.ElapsedMilliseconds < 30000)
                    System.Threading.Thread.Sleep(50);
                // Cleanup runs even without an answer. Otherwise the helper's last loop, which
                // waits for an empty type-0 block, only ends by timing out.
                SharedMemConnectHelper.Cleanup(req, mem);

                Assert.True(p.WaitForExit(30000));
                Assert.Equal(0, p.ExitCode);
                Assert.Equal(12, res.m_nType);
                Assert.Equal("1234567", res.PZN);
                Assert.Equal(2.5m, res.Menge);
                Assert.Equal("Zeile 0", res.m_strMessage);
            }
            File.Delete(script);
            // The block's backing file in the temp folder is named after the name and the GUID,
            // and it is removed here.
            File.Delete(Path.Combine(Path.GetTempPath(), "AIT2COUPConnect_" + guid + ".shm"));
        }

        [Fact]
        public void AcknowledgementBelongsToOneWrite()
        {
            string guid = Guid.NewGuid().ToString();
            using (var a = new CSharedMem<SharedMemInterop.CInterOpDataPZN>("AIT2COUPConnectPZN", guid, true))
            using (var b = new CSharedMem<SharedMemInterop.CInterOpDataPZN>("AIT2COUPConnectPZN", guid))
            {
                SharedMemInterop.CInterOpDataPZN d;
                // Before any write, Read reports nothing to read.
                Assert.False(b.Read(out d));
                Assert.True(a.Write(SharedMemInterop.CreateCInterOpDataPZN()));
                Assert.True(b.Read(out d));
                // b has read the first write, not this one: no reader, so the wait times out.
                Assert.False(a.WriteAndWaitOnRead(SharedMemInterop.CreateCInterOpDataPZN()));
            }
            File.Delete(Path.Combine(Path.GetTempPath(), "AIT2COUPConnectPZN_" + guid + ".shm"));
        }
    }
}
