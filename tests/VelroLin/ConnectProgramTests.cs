using System;
using System.Diagnostics;
using System.IO;
using DAL;
using Microsoft.Win32;
using VelroLin;
using Xunit;
using Stammdaten = VelroLin.SharedMemInterop.CInterOpDataStammdaten;

namespace Tests.VelroLin
{
    /// <summary>
    /// Runs VelroLin.exe as its own process under Mono, the way DAL starts it. There is no Oracle
    /// client (tnsping.exe) here, so every switch takes its "Oracle-Verbindung funktioniert nicht" path.
    /// </summary>
    public class ConnectProgramTests
    {
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelroLin.exe");

        static ConnectProgramTests()
        {
            // The helper reads its install folder first and ends with 2 without it.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(Consts.REGPATH))
                key.SetValue("InstallationFolder", Path.GetDirectoryName(Exe));
        }

        static Process Start(string arguments)
        {
            return Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardError = true });
        }

        [Theory]
        [InlineData("/starthelper 1 99", 53)]
        [InlineData("/testavs 1 avsprod.world", 51)]
        [InlineData("/testait.1 ait", 61)]
        [InlineData("/exportait.1 ait", 61)]
        public void SwitchesEndWithTheirExitCodeWithoutOracle(string arguments, int exitCode)
        {
            using (var p = Start(arguments))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.True(exitCode == p.ExitCode, p.ExitCode + ": " + p.StandardError.ReadToEnd());
            }
        }

        [Fact]
        public void Ait1StammdatenReachTheMainProgramThroughSharedMemory()
        {
            // The name and guid AIT1Connection.GetStammdaten builds for its own process.
            string guid = AIT1Connection.SHAREDMEMORY_GUID + "_AIT1Stammdaten_" + Process.GetCurrentProcess().Id;
            using (var mem = new CSharedMem<Stammdaten>(DALFixwerte.CONNECTPRAEFIX + "Stammdaten", guid, true))
            using (var p = Start("/getait1stammdaten " + guid + " " + AIT1Connection.AIT1TNS))
            {
                Stammdaten data = default(Stammdaten);
                for (int i = 0; i < 120 && !(mem.Read(out data) && data.m_nIsNotEmpty == 1); i++)
                    System.Threading.Thread.Sleep(500);

                Assert.Equal(1, data.m_nIsNotEmpty);
                Assert.Null(data.m_strIDF);
                // The helper waits for this read before it ends.
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
