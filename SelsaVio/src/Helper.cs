using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.ServiceProcess;
using SelsaVio.DAL;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Threading;
using System.Security.Principal;

namespace SelsaVio
{
    public static class Helper
    {
        /// <summary>
        /// One hash instance and one RSA key are shared by every caller. Until SetKey runs,
        /// decryptor holds a freshly generated key and KeySet is false.
        /// </summary>
        private static SHA1 hash = SHA1.Create();
        private static RSACryptoServiceProvider decryptor = new RSACryptoServiceProvider(2048);

        /// <summary>
        /// Registers a task that starts the service exe with "/starts" at system start. /F replaces
        /// an existing task of the same name, and /RU "" runs it as SYSTEM. Errors are logged, not
        /// thrown.
        /// </summary>
        public static void CreateTask(bool sync, ManualResetEvent ShutdownEvent)
        {
            string sPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            //Ab Vista mit höchsten Rechten
            string sRunLevel = Environment.OSVersion.Version.Major >= 6 ? "/RL HÖCHSTE " : "";

            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = "schtasks";
                    // The /TR value is quoted and the exe path inside it is quoted again
                    // (escaped), so a path with spaces stays one command. Example: /TR "\"C:\A
                    // B\SelsaVio.exe\" /starts".
                    proc.StartInfo.Arguments = "/create /SC BEIMSTART /TN \"AIT2 Couponing Updateservice starten\" /RU \"\" " + sRunLevel
                        + "/TR \"\\\"" + Path.Combine(sPath, "SelsaVio.exe") + "\\\" /starts\" /F";
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;

                    if (sync)
                    {
                        proc.StartInfo.RedirectStandardOutput = true;
                        proc.Start();
                        // In sync mode this returns only once schtasks closes its output. Each
                        // line is logged.
                        while (!proc.StandardOutput.EndOfStream)
                            Logging.TryWriteMessage("Console", proc.StandardOutput.ReadLine(), null);
                    }
                    else
                    {
                        proc.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.TryWriteError(ex);
            }
        }

        /// <summary>
        /// Grants the built-in Users group (S-1-5-32-545) the LQSTOP rights on AIT2COUPService
        /// using subinacl from the Tools folder. This does not wait for the tool to finish. A
        /// missing tool is only logged.
        /// </summary>
        public static void SetSubincal()
        {
            try
            {
                string sFile = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Tools\\subinacl.exe";

                if (File.Exists(sFile))
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = sFile;
                        proc.StartInfo.Arguments = "/service AIT2COUPService /grant=S-1-5-32-545=LQSTOP";
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.UseShellExecute = false;
                        proc.Start();
                    }
                }
                else
                {
                    Logging.TryWriteError("Datei nicht gefunden: " + sFile);
                }
            }
            catch (Exception ex)
            {
                Logging.TryWriteError(ex);
            }
        }

        /// <summary>
        /// Returns the SHA-1 of the file content as 40 lowercase hex characters. Exceptions from
        /// opening the file reach the caller.
        /// </summary>
        public static string GetSHA1HashFromFile(string fileName)
        {
            byte[] hashBytes = null;

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                hashBytes = hash.ComputeHash(fs);
            }

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hashBytes)
                sb.Append(b.ToString("x2"));

            return sb.ToString();
        }

        /// <summary>
        /// Prints the public key XML, then the full private key XML. The key is not kept in a key
        /// container.
        /// </summary>
        public static void GenerateKeyPair()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
            Console.WriteLine(rsa.ToXmlString(false));
            Console.WriteLine(rsa.ToXmlString(true));
        }

        public static bool KeySet { get; private set; }

        /// <summary>
        /// Replaces the shared key. KeySet is only set after FromXmlString succeeds. With a
        /// public-only key, verifying works but signing fails, so HashAndSignBytes returns null.
        /// </summary>
        public static void SetKey(string key)
        {
            decryptor = new RSACryptoServiceProvider(2048);
            decryptor.PersistKeyInCsp = false;
            decryptor.FromXmlString(key);
            KeySet = true;
        }

        public static string HashAndSignBytes(byte[] DataToSign)
        {
            try
            {
                // Base64 of an RSA signature over the SHA-1 of the data. A 2048-bit key gives 256
                // bytes, which is 344 Base64 characters.
                return Convert.ToBase64String(decryptor.SignData(DataToSign, CryptoConfig.MapNameToOID("SHA1")));
            }
            catch (CryptographicException ex)
            {
                Logging.TryWriteMessage("Console", ex.Message, null);
                return null;
            }
        }

        public static bool VerifySignedHash(byte[] DataToVerify, string Hashed)
        {
            try
            {
                // Text that is not Base64 throws FormatException, which is not caught here.
                byte[] signature = Convert.FromBase64String(Hashed);
                return decryptor.VerifyData(DataToVerify, CryptoConfig.MapNameToOID("SHA1"), signature);
            }
            catch (CryptographicException ex)
            {
                Logging.TryWriteMessage("Console", ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Rewrites the DACL in canonical order: explicit deny, explicit allow, then inherited.
        /// AddAccessRule throws InvalidOperationException on a non-canonical list.
        /// </summary>
        private static void CanonicalizeDacl(NativeObjectSecurity objectSecurity)
        {
            if (objectSecurity == null)
                throw new ArgumentNullException("objectSecurity");

            if (objectSecurity.AreAccessRulesCanonical)
                return;

            RawSecurityDescriptor descriptor = new RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access));

            List<CommonAce> explicitDeny = new List<CommonAce>();
            List<CommonAce> explicitDenyObject = new List<CommonAce>();
            List<CommonAce> inherited = new List<CommonAce>();
            List<CommonAce> explicitAllow = new List<CommonAce>();
            List<CommonAce> explicitAllowObject = new List<CommonAce>();

            foreach (CommonAce ace in descriptor.DiscretionaryAcl)
            {
                // Inherited entries go last and keep their relative order.
                if ((ace.AceFlags & AceFlags.Inherited) == AceFlags.Inherited)
                {
                    inherited.Add(ace);
                    continue;
                }

                switch (ace.AceType)
                {
                    case AceType.AccessAllowed:
                        explicitAllow.Add(ace);
                        break;
                    case AceType.AccessDenied:
                        explicitDeny.Add(ace);
                        break;
                    case AceType.AccessAllowedObject:
                        explicitAllowObject.Add(ace);
                        break;
                    case AceType.AccessDeniedObject:
                        explicitDenyObject.Add(ace);
                        break;
                }
            }

            int aceIndex = 0;
            RawAcl newDacl = new RawAcl(descriptor.DiscretionaryAcl.Revision, descriptor.DiscretionaryAcl.Count);
            explicitDeny.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            explicitDenyObject.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            explicitAllow.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            explicitAllowObject.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            inherited.ForEach(x => newDacl.InsertAce(aceIndex++, x));

            // Entries of a type not listed above are not copied. A count mismatch therefore leaves
            // the DACL unchanged rather than dropping entries.
            if (aceIndex != descriptor.DiscretionaryAcl.Count)
                return;

            descriptor.DiscretionaryAcl = newDacl;
            // Changes only objectSecurity in memory. The caller still has to apply it.
            objectSecurity.SetSecurityDescriptorSddlForm(descriptor.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
        }

        /// <summary>
        /// Gives Users Modify rights on the log folder, inherited by subfolders and files. The DACL
        /// is canonicalized first so AddAccessRule accepts it. Errors are logged.
        /// </summary>
        internal static void SetLogFolderPermissions()
        {
            try
            {
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                DirectoryInfo dir = new DirectoryInfo(Logging.GLOBAL_Pfad);
                DirectorySecurity security = dir.GetAccessControl();
                CanonicalizeDacl(security);
                security.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                dir.SetAccessControl(security);
            }
            catch (Exception ex)
            {
                Logging.TryWriteError(ex);
            }
        }

        public static bool IsElevated
        {
            get
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Removes one occurrence of trim from the end. Example: ("abc_Upd", "_Upd") gives "abc".
        /// An empty trim returns word unchanged.
        /// </summary>
        public static string TrimEnd(string word, string trim)
        {
            if (word == null)
                return null;

            if (word.EndsWith(trim))
                return word.Substring(0, word.Length - trim.Length);

            return word;
        }

        /// <summary>
        /// Runs a program and returns its output lines, waiting at most iTimeoutInMs (default
        /// 30000). On timeout, "Process still alive!" is appended and the text read so far is
        /// returned. Errors come back as text and are never thrown.
        /// </summary>
        public static string StartProcessReturnStdOut(string strFilename, string strArguments, int iTimeoutInMs = 30000)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                Thread thread = new Thread(() =>
                {
                    try
                    {
                        Process proc = new Process();
                        proc.StartInfo.FileName = strFilename;
                        proc.StartInfo.Arguments = strArguments;
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.RedirectStandardOutput = true;
                        proc.StartInfo.UseShellExecute = false;
                        proc.Start();

                        while (!proc.StandardOutput.EndOfStream)
                        {
                            // Locked because this thread may still be appending after the caller
                            // has timed out and is reading sb.
                            lock (sb)
                            {
                                sb.AppendLine(proc.StandardOutput.ReadLine());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lock (sb)
                        {
                            sb.AppendLine("Fehler beim Ausführen des Prozesses: \r\n" + ex.ToString());
                        }
                    }
                });
                thread.Start2("StartProcessReturnStdOut");

                // Join only stops waiting. The reader thread and the process keep running after a
                // timeout.
                if (!thread.Join(iTimeoutInMs))
                {
                    lock (sb)
                    {
                        sb.AppendLine("Process still alive!");
                    }
                }

                lock (sb)
                {
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                return "Fehler beim Ausführen des Prozesses: \r\n" + ex.ToString();
            }
        }

        public static class PlatFormDetect
        {
            /// <summary>
            /// A 64-bit process gives Native64Bit, a 32-bit process on a 64-bit OS gives WOW64, and
            /// anything else gives Native32Bit.
            /// </summary>
            public static EPlatformType PlatformType
            {
                get
                {
                    if (Environment.Is64BitProcess)
                        return EPlatformType.Native64Bit;
                    if (Environment.Is64BitOperatingSystem)
                        return EPlatformType.WOW64;
                    return EPlatformType.Native32Bit;
                }
            }

            public enum EPlatformType
            {
                Native32Bit = 0,
                Native64Bit = 1,
                WOW64 = 2,
            }
        }
    }

    #region Extensions
    public static class ThreadExtensions
    {
        /// <summary>
        /// The name must be set before Start. A thread's Name can only be assigned once.
        /// </summary>
        public static void Start2(this Thread t, string Name)
        {
            t.Name = Name;
            t.Start();
        }
    }
    #endregion
}
