/*
 * Runs a line-based text protocol over three local named pipes: a hello pipe that answers a
 * liveness probe, a command pipe that hands each received line to DoCommand and writes back its
 * reply, and an attach pipe that streams buffered output lines to one client for up to five
 * minutes. StartListenAsync or StartListenSync start one thread per server. Each server loop
 * creates a single-instance pipe, serves one client at a time, and recreates the pipe after any
 * error until _bShutdown is set. The client methods connect, write one line and read until a
 * terminator line. Shutdown sets the flag and then connects to each server once, so that each
 * blocking WaitForConnection returns and its loop can see the flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace SelsaVio.IPC
{
    public static class IPC
    {
        /// <summary>
        /// The three names share one prefix and differ only inside the braces. A client method and
        /// its server must use the same constant, or Connect waits until it times out.
        /// </summary>
        public const string PIPENAMEHELLO = "COUPService{AAAAAAA1-5C26-4D6A-9A8A-D19CE4F1C0C7}";
        public const string PIPENAMEIN = "COUPService{22B20F61-5C26-4D6A-9A8A-D19CE4F1C0C7}";
        public const string PIPENAMEATTACH = "COUPService{22B20F61-5C26-AAAA-9A8A-D19CE4F1C0C7}";
        /// <summary>
        /// Volatile because Shutdown writes it from one thread while the three server threads read
        /// it in their loop conditions.
        /// </summary>
        static volatile bool _bShutdown = false;
        static ServiceMain _service = null;
        /// <summary>
        /// Lines queued by WriteToIPC during an attach session and drained by the Attach case of
        /// DoCommand. It is only touched under lock_output.
        /// </summary>
        static List<string> output = new List<string>();
        static object lock_output = new object();
        /// <summary>
        /// True only while an attach client is connected. The attach server sets it on connect and
        /// clears it on disconnect or error, and the Attach case clears it when its five minutes
        /// end.
        /// </summary>
        static volatile bool _output = false;

        public static void WriteToIPC(string s)
        {
            // The flag is checked before taking the lock, so calls made while no client is
            // attached cost no locking and their lines are dropped.
            if (_output)
                lock (lock_output)
                {
                    output.Add(s);
                }
        }

        /// <summary>
        /// Commands such as DoWork, ForceUpdate and ImportUpdateZIP dereference _service, so this
        /// must be called before a client sends them.
        /// </summary>
        public static void SetService(ServiceMain service)
        {
            _service = service;
        }

        public static void StartListenAsync()
        {
            // No thread is joined here, unlike StartListenSync. Each server gets its own thread
            // because WaitForConnection and ReadLine block.
            new Thread(CreatePipeServerIn).Start2("CreatePipeServerIn");
            new Thread(CreatePipeServerAttach).Start2("CreatePipeServerAttach");
            new Thread(CreatePipeServerHello).Start2("CreatePipeServerHello");
        }

        public static void StartListenSync()
        {
            new Thread(CreatePipeServerIn).Start2("CreatePipeServerIn");
            new Thread(CreatePipeServerAttach).Start2("CreatePipeServerAttach");
            // Only the hello thread is joined, so the caller stays blocked until that server loop
            // ends, which happens after Shutdown sets _bShutdown and the hello pipe receives its
            // final connection.
            Thread t = new Thread(CreatePipeServerHello);
            t.Start2("CreatePipeServerHello");
            t.Join();
        }


        /// <summary>
        /// Returns true only if a reply line equals "I AM HERE". A connect timeout in milliseconds,
        /// any exception, or the stream ending without that line gives false. For example, with no
        /// server and timeout 2000, Connect throws after about two seconds, and the catch logs the
        /// exception and returns false.
        /// </summary>
        public static bool SendAreYouHere(int timeout = 2000)
        {
            bool ret = false;
            try
            {
                using (var commpipe = new NamedPipeClientStream(".", PIPENAMEHELLO, PipeDirection.InOut))
                {
                    Logging.TryWriteMessage("ConsoleHello", "Connect");
                    commpipe.Connect(timeout);
                    Logging.TryWriteMessage("ConsoleHello", "Connect durchgeführt");

                    var ss = new StreamWriter(commpipe);
                    ss.AutoFlush = true;
                    ss.WriteLine("ARE U HERE?");
                    var sr = new StreamReader(commpipe);
                    string temp;
                    // Reply lines other than the expected answer are logged and skipped. Reading
                    // stops at the first match or at end of stream.
                    while ((temp = sr.ReadLine()) != null)
                    {
                        Logging.TryWriteMessage("ConsoleHello", $"Antwort vom Server: {temp}");
                        if (temp == "I AM HERE")
                        {
                            ret = true;
                            break;
                        }
                    }
                    // Disposing the reader and writer also closes the pipe stream, which the using
                    // block then disposes again, so any failures are swallowed.
                    try
                    {
                        sr.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        ss.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TryWriteMessage("ConsoleHello", ex.ToString());
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// Sends one command line and returns part of the reply. On "bye" it returns the last line
        /// before it, and on "bye2" the last two lines joined with CRLF. For example, the lines
        /// "OK", "x", "bye2" give "OK\r\nx". A multi-line reply ending in "bye", such as "a", "b",
        /// "bye", gives only "b". Returns an empty string on timeout, on an exception, or when the
        /// stream ends without a terminator.
        /// </summary>
        public static string SendIn(string command, int timeout = 60000)
        {
            try
            {
                using (var commpipe = new NamedPipeClientStream(".", PIPENAMEIN, PipeDirection.InOut))
                {
                    Logging.TryWriteMessage("ConsoleIn", "Connect");
                    commpipe.Connect(timeout);
                    Logging.TryWriteMessage("ConsoleIn", "Connect durchgeführt");

                    var ss = new StreamWriter(commpipe);
                    ss.AutoFlush = true;
                    ss.WriteLine(command);
                    var sr = new StreamReader(commpipe);
                    string temp;
                    string ret = "";
                    string ret2 = "";
                    // Only a two-line window is kept: ret2 trails ret by one line, so earlier
                    // lines are overwritten.
                    while ((temp = sr.ReadLine()) != null)
                    {
                        Logging.TryWriteMessage("ConsoleIn", $"A: {temp}");
                        if (temp == "bye")
                            return ret;
                        else if (temp == "bye2")
                            return ret2 + "\r\n" + ret;
                        else
                        {
                            ret2 = ret;
                            ret = temp;
                        }
                    }
                    try
                    {
                        sr.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        ss.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TryWriteMessage("ConsoleIn", ex.ToString());
            }
            return "";
        }
        /// <summary>
        /// Same exchange as SendIn on the attach pipe, but the reply lines are only logged until
        /// "bye" and nothing is returned. Shutdown uses it with "bye" so the attach server ends its
        /// session without starting the Attach case.
        /// </summary>
        public static void SendInAttach(string command, int timeout = 60000)
        {
            try
            {
                using (var commpipe = new NamedPipeClientStream(".", PIPENAMEATTACH, PipeDirection.InOut))
                {
                    Logging.TryWriteMessage("ConsoleAttach", "Connect");
                    commpipe.Connect(timeout);
                    Logging.TryWriteMessage("ConsoleAttach", "Connect durchgeführt");

                    var ss = new StreamWriter(commpipe);
                    ss.AutoFlush = true;
                    ss.WriteLine(command);
                    var sr = new StreamReader(commpipe);
                    string temp;
                    while ((temp = sr.ReadLine()) != null)
                    {
                        Logging.TryWriteMessage("ConsoleAttach", $"A: {temp}");
                        if (temp == "bye")
                            break;
                    }
                    try
                    {
                        sr.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        ss.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TryWriteMessage("ConsoleAttach", ex.ToString());
            }
        }

        /// <summary>
        /// The WorldSid rule grants read and write to the well-known Everyone group, so clients
        /// running under other accounts can connect. Setting maxNumberOfServerInstances to 1 means
        /// a second client waits in Connect until the current one is disconnected. Every reply that
        /// DoCommand returns ends with a terminator line, so the client stops reading after one
        /// command while this loop waits for a further line or for end of stream.
        /// </summary>
        [DebuggerStepThrough()]
        public static void CreatePipeServerIn()
        {
            Logging.TryWriteMessage("ConsoleIn", "ThreadStart");
            do
            {
                try
                {
                    PipeSecurity pS = new PipeSecurity();
                    pS.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    using (var commpipe = new NamedPipeServerStream(PIPENAMEIN, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 200, 200, pS))
                    {
                        _commpipe = commpipe;
                        do
                        {
                            Logging.TryWriteMessage("ConsoleIn", "WaitForConnection");
                            commpipe.WaitForConnection();
                            Logging.TryWriteMessage("ConsoleIn", "Connection erhalten");

                            var sr = new StreamReader(commpipe);
                            var ss = new StreamWriter(commpipe);
                            ss.AutoFlush = true;
                            string temp;
                            while ((temp = sr.ReadLine()) != null)
                            {
                                // A bare "bye" from the client ends the session without
                                // dispatching anything.
                                if (temp == "bye")
                                    break;
                                Logging.TryWriteMessage("ConsoleIn", $"Received from client: {temp}");
                                string tempAnswer = DoCommand(temp, ss);
                                ss.WriteLine(tempAnswer);
                                Logging.TryWriteMessage("ConsoleIn", $"Anwser to client: {tempAnswer}");
                            }
                            // Blocks until the client has read everything written, so Disconnect
                            // does not throw away the reply's final terminator line.
                            commpipe.WaitForPipeDrain();
                            try
                            {
                                commpipe.Disconnect();
                            }
                            catch
                            {
                            }
                        } while (!_bShutdown);
                        _commpipe = null;
                    }
                }
                catch
                {
                    // Any exception, including one that DoCommand lets escape, disposes this pipe
                    // instance through using. The loop then waits 500 ms and creates a new
                    // instance.
                    Thread.Sleep(500);
                }
            } while (!_bShutdown);
        }

        /// <summary>
        /// Buffering of WriteToIPC output is enabled when a client connects and disabled after it
        /// leaves. Only the first received line is handled: unless it is "bye", DoCommand runs
        /// "Attach" whatever the line says, and the session then ends.
        /// </summary>
        public static void CreatePipeServerAttach()
        {
            Logging.TryWriteMessage("ConsoleAttach", "ThreadStart");
            do
            {
                try
                {
                    PipeSecurity pS = new PipeSecurity();
                    pS.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    using (var commpipe = new NamedPipeServerStream(PIPENAMEATTACH, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 200, 200, pS))
                    {
                        _commpipeattach = commpipe;
                        do
                        {
                            Logging.TryWriteMessage("ConsoleAttach", "WaitForConnection");
                            commpipe.WaitForConnection();
                            Logging.TryWriteMessage("ConsoleAttach", "Connection erhalten");
                            // The flag is set and old lines are cleared under the lock, so the
                            // session starts with an empty buffer.
                            lock (lock_output)
                            {
                                _output = true;
                                output.Clear();
                            }
                            var sr = new StreamReader(commpipe);
                            var ss = new StreamWriter(commpipe);
                            ss.AutoFlush = true;
                            string temp;
                            while ((temp = sr.ReadLine()) != null)
                            {
                                if (temp == "bye")
                                    break;
                                Logging.TryWriteMessage("ConsoleAttach", $"Received from client: {temp}");
                                string tempAnswer = DoCommand("Attach", ss);
                                ss.WriteLine(tempAnswer);
                                Logging.TryWriteMessage("ConsoleAttach", $"Anwser to client: {tempAnswer}");
                                break;
                            }
                            commpipe.WaitForPipeDrain();
                            try
                            {
                                commpipe.Disconnect();
                            }
                            catch
                            {
                            }
                            lock (lock_output)
                            {
                                _output = false;
                                output.Clear();
                            }
                        } while (!_bShutdown);
                        _commpipeattach = null;
                    }
                }
                catch
                {
                    // On any error buffering is switched off as well, so WriteToIPC stops filling
                    // a list that nobody drains.
                    lock (lock_output)
                    {
                        _output = false;
                        output.Clear();
                    }
                    Thread.Sleep(500);
                }
            } while (!_bShutdown);
        }

        /// <summary>
        /// Delegate target used by DoWork and ForceDoWork. It appends each output line to the
        /// static sb, which those cases read and clear afterwards.
        /// </summary>
        private static void AddToStringBuilder(string s)
        {
            sb.AppendLine(s);
        }

        /// <summary>
        /// Splits the line at its first space: the part before is the command word and the trimmed
        /// rest is arg. For example, "ForceUpdate 42" gives command "ForceUpdate" and arg "42".
        /// Each reply is one string that may span several lines and ends in "bye" or "bye2", and
        /// the server writes it with a single WriteLine. Unknown words also return "bye".
        /// Exceptions a case does not catch propagate to the calling server loop.
        /// </summary>
        private static string DoCommand(string command, StreamWriter sw)
        {
            string sReturn = null;
            Logging.TryWriteMessage("DoCommand", command ?? "");
            string arg = "";
            if (command.Contains(" "))
            {
                arg = command.Substring(command.IndexOf(" "));
                arg = arg.Trim();
                command = command.Substring(0, command.IndexOf(" "));
            }
            switch (command)
            {
                case "Hello":
                    {
                        return "bye";
                    }
                case "FindSQL":
                    {
                        sReturn = ConfigMgmt.FindSQLAndCreateConfigFile();
                        return sReturn + "\r\nbye";
                    }
                case "ListSQL":
                    {
                        sReturn = ConfigMgmt.ListSQLs();
                        return sReturn + "\r\nbye";
                    }
                case "DoWork":
                    {
                        // The service's output delegate is redirected into sb while the work runs
                        // and then restored. The lines gathered this way form the reply.
                        ServiceMain.dlgOutput old = _service.DoOutput;
                        _service.DoOutput = new ServiceMain.dlgOutput(AddToStringBuilder);
                        _service.DoWorkRegular();
                        _service.DoOutput = old;
                        sReturn = sb.ToString();
                        sb.Clear();
                        return sReturn + "\r\nbye";
                    }
                case "ForceDoWork":
                    {
                        ServiceMain.dlgOutput old = _service.DoOutput;
                        _service.DoOutput = new ServiceMain.dlgOutput(AddToStringBuilder);
                        _service.DoWorkForce();
                        _service.DoOutput = old;
                        sReturn = sb.ToString();
                        sb.Clear();
                        return sReturn + "\r\nbye";
                    }
                case "UpgradeDB":
                    {
                        // Both databases are checked and upgraded in turn, and the two results are
                        // returned on separate lines.
                        DAL.DBUpgradeMgmt.DBUpgradeResult result = DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.DB.SQL, true), Fixwerte.DB.SQL);
                        sReturn = result.ToString() + "\r\n";
                        result = DAL.DBUpgradeMgmt.CheckDBAndUpgrade(Fixwerte.GetConnString(Fixwerte.DB.SERVICE, true), Fixwerte.DB.SERVICE);
                        sReturn += result.ToString();
                        return sReturn + "\r\nbye";
                    }
                case "ForceGetUpdate":
                    {
                        if (_service.DoForceGetUpdate())
                            return "ForceGetUpdate: True\r\nbye";
                        else
                            return "ForceGetUpdate: False\r\nbye";
                    }
                case "ForceUpdate":
                    {
                        // arg must parse as a whole number. A negative value wraps when cast to
                        // uint at the call below; for example, -1 becomes 4294967295.
                        int iArg = -1;
                        if (!Int32.TryParse(arg, out iArg))
                            return "Invalid Argument!\r\nbye";
                        DAL.DUpdateInfo updInfo;
                        bool bupdAvail = false;
                        // The connection string is loaded from the configuration file before the
                        // connection is opened.
                        ConfigMgmt.FindDBAndSetConnStrFromFile();
                        using (var con = new System.Data.SqlClient.SqlConnection(Fixwerte.GetConnString(Fixwerte.DB.SQL, false)))
                        {
                            con.Open();
                            if (Aufgaben.UpdateAvailable(con, out updInfo))
                                bupdAvail = true;
                        }
                        if (!bupdAvail)
                            return "NoUpdateAvailable\r\nbye";

                        _service.DoWorkForceUpdate();
                        _service.CopyExecuteable_StartUpdate((uint)iArg);
                        // The reply holds no line before "bye", so SendIn returns an empty string
                        // for this command even when the update was started.
                        return "bye";
                    }
                case "ForcePV":
                    {
                        // The two booleans of the result are encoded as two digits, for example
                        // (true, false) gives "10". Only the case where both are false is reported
                        // as "Fehler".
                        var doProject = _service.DoWorkForcePV();
                        Logging.TryWriteMessage("Console", doProject.ToString());
                        if (doProject.Item1 && doProject.Item2)
                            return "11\r\nbye";
                        else if (doProject.Item1 && !doProject.Item2)
                            return "10\r\nbye";
                        else if (!doProject.Item1 && doProject.Item2)
                            return "01\r\nbye";
                        else
                            return "Fehler\r\nbye";
                    }
                // Same two-digit encoding as ForcePV.
                case "ForceDaDi":
                    {
                        var doProject = _service.DoWorkForceDaDi();
                        Logging.TryWriteMessage("Console", doProject.ToString());
                        if (doProject.Item1 && doProject.Item2)
                            return "11\r\nbye";
                        else if (doProject.Item1 && !doProject.Item2)
                            return "10\r\nbye";
                        else if (!doProject.Item1 && doProject.Item2)
                            return "01\r\nbye";
                        else
                            return "Fehler\r\nbye";
                    }
                case "ForceBackup":
                    {
                        // A single boolean result gives "OK" or "Fehler".
                        bool doProject = _service.DoWorkForceBackup();
                        Logging.TryWriteMessage("Console", doProject.ToString());
                        if (doProject)
                            return "OK\r\nbye";
                        else
                            return "Fehler\r\nbye";

                    }
                case "ForceBackupTest":
                    {
                        //nur prüfen, ob gesichert werden könnte (Einstellungen, Sicherungsordner) - es wird nichts gesichert
                        try
                        {
                            var settings = DAL.DB.GetBackupSettings();
                            if (settings != null && settings.Time != null && !String.IsNullOrWhiteSpace(settings.Path) && DAL.DB.CreateSubFolder(settings.Path))
                                return "OK\r\nbye";
                        }
                        catch (Exception ex)
                        {
                            Logging.TryWriteError(ex);
                        }
                        return "Fehler\r\nbye";
                    }
                // Ends with "bye2", so when Item2 prints as one line, SendIn returns both the
                // status line and that detail.
                case "TestSicherungsstrecke":
                    {
                        var result = Aufgaben.TestSicherungsstrecke();
                        Logging.TryWriteMessage("Console", result.Item1.ToString());
                        if (result.Item1)
                            return "OK\r\n" + result.Item2.ToString() + "\r\nbye2";
                        else
                            return "Fehler\r\n" + result.Item2.ToString() + "\r\nbye2";

                    }

                // Polls _service.Initialized every 500 ms for up to ten minutes and stops early if
                // the service is shutting down. arg is then handed to ImportFile, and any
                // exception is written to the event log and returned as text.
                case "ImportUpdateZIP":
                    {
                        try
                        {
                            DateTime starttime = DateTime.Now;
                            TimeSpan maxwait = new TimeSpan(0, 10, 0);
                            bool firstwarn = true;
                            while (!_service.Initialized)
                            {
                                if (firstwarn)
                                {
                                    Logging.TryWriteMessage("DoCommand", "Warte auf Dienstinitialisierung");
                                    firstwarn = false;
                                }
                                if (_service.InShutdown)
                                    return "Dienst-Beendigung wurde angefordert!\r\nbye";
                                if (DateTime.Now - starttime > maxwait)
                                    return "Timeout beim Warten auf die Dienst-Initialisierung!\r\nbye";
                                Thread.Sleep(500);
                            }
                            QUAVABEXEventlog.WriteInfo(QUAVABEXEventlog.EVTL_UPLOADPROGUPDATE_3, "Programmupdate wird hochgeladen...");
                            ConfigMgmt.FindDBAndSetConnStrFromFile();
                            return ImportUpdate.ImportFile(arg) + "\r\nbye";
                        }
                        catch (Exception ex)
                        {
                            QUAVABEXEventlog.WriteError(QUAVABEXEventlog.EVTL_UPLOADPROGUPDATE_4, "Fehler beim Hochladen des Updates!\r\n\r\n" + ex.ToString());
                            return "Fehler beim Hochladen des Updates:\r\n" + ex.ToString() + "\r\nbye";
                        }
                    }
                case "ResetUpdFlag":
                    {
                        // sReturn is still null here, and string concatenation treats it as empty,
                        // so the reply starts with "Normal: ".
                        sReturn += "Normal: " + DAL.DB.ClearAllUpdTransactions().ToString() + "\r\n";
                        return sReturn + "\r\nbye";
                    }
                // Writes directly to the client's writer rather than through the returned string.
                // Every 500 ms the buffered lines are sent and cleared, and the loop keeps running
                // while fewer than five minutes have passed since dtTimeout was taken. Afterwards
                // buffering is switched off so lines stop piling up.
                case "Attach":
                    {
                        sw.WriteLine("An die Ausgabe angehängt für 5 Minuten...");
                        DateTime dtTimeout = DateTime.Now;
                        while (dtTimeout > DateTime.Now.AddMinutes(-5))
                        {
                            lock (lock_output)
                            {
                                if (output.Count > 0)
                                {
                                    foreach (string s in output)
                                        sw.WriteLine(s);
                                    output.Clear();
                                }
                            }
                            Thread.Sleep(500);
                        }
                        lock (lock_output)
                        {
                            _output = false;
                            output.Clear();
                        }
                        return "bye";
                    }
                // Shutdown sends "hi" to wake the command server; it only gets the terminator
                // back.
                case "hi":
                    {
                        return "bye";
                    }
            }
            return "bye";
        }
        /// <summary>
        /// Replies "I AM HERE" to the first line received, whatever its content, and then
        /// disconnects. It therefore matches what SendAreYouHere expects.
        /// </summary>
        public static void CreatePipeServerHello()
        {
            Logging.TryWriteMessage("ConsoleHello", "ThreadStart");
            do
            {
                try
                {
                    PipeSecurity pS = new PipeSecurity();
                    pS.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    using (var commpipe = new NamedPipeServerStream(PIPENAMEHELLO, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 200, 200, pS))
                    {
                        _hellopipe = commpipe;
                        do
                        {
                            Logging.TryWriteMessage("ConsoleHello", "WaitForConnection");
                            commpipe.WaitForConnection();
                            Logging.TryWriteMessage("ConsoleHello", "Connection erhalten");

                            var sr = new StreamReader(commpipe);
                            var ss = new StreamWriter(commpipe);
                            ss.AutoFlush = true;
                            string temp;
                            while ((temp = sr.ReadLine()) != null)
                            {
                                Logging.TryWriteMessage("ConsoleHello", $"Received from server: {temp}");
                                string tempAnswer = "I AM HERE";
                                ss.WriteLine(tempAnswer);
                                Logging.TryWriteMessage("ConsoleHello", $"Anwser to client: {tempAnswer}");
                                break;
                            }
                            commpipe.WaitForPipeDrain();
                            try
                            {
                                commpipe.Disconnect();
                            }
                            catch
                            {
                            }
                        } while (!_bShutdown);
                        _hellopipe = null;
                    }
                }
                catch
                {
                    Thread.Sleep(500);
                }
            } while (!_bShutdown);
        }
        /// <summary>
        /// Shared by AddToStringBuilder and the DoWork and ForceDoWork cases, which clear it after
        /// reading.
        /// </summary>
        static StringBuilder sb = new StringBuilder();
        /// <summary>
        /// These three fields refer to the live server instance of each pipe and are reset to null
        /// when its loop exits.
        /// </summary>
        private static NamedPipeServerStream _hellopipe = null;
        private static NamedPipeServerStream _commpipe = null;
        private static NamedPipeServerStream _commpipeattach = null;

        /// <summary>
        /// The flag is set first so that each server loop ends after the wake-up connection that
        /// follows. If a pipe is busy with another client, that connect waits until its timeout
        /// (5000, 5000 or 1000 ms) and fails. That server then exits only after its current client
        /// disconnects.
        /// </summary>
        internal static void Shutdown()
        {
            _bShutdown = true;
            SendInAttach("bye", 5000);
            SendIn("hi", 5000);
            SendAreYouHere(1000);
        }
    }
    /// <summary>
    /// Empty class with only a parameterless constructor.
    /// </summary>
    public class IPCClient
    {
        public IPCClient()
        {
        }
    }

    /// <summary>
    /// Empty class with only a parameterless constructor.
    /// </summary>
    public class IPCServer
    {
        public IPCServer()
        {
        }
    }
}
