using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;


namespace DAL
{
    /// <summary>
    /// Starts a program from a service in an interactive user's session by using that session's
    /// user token.
    /// </summary>
    public class StartProcAsUser
    {
        /// <summary>
        /// Raised by WTSQueryUserToken when nobody is logged on to the session; in that case the
        /// caller falls back to a plain Process.Start.
        /// </summary>
        public const int ERROR_NO_TOKEN = 1008;    //No token could be found for the user
        /// <summary>
        /// Returned by WTSQuerySessionInformation when Terminal Services cannot be reached; this
        /// also leads to a plain start.
        /// </summary>
        public const int RPC_S_INVALID_BINDING = 1702;

        private static UInt32 STANDARD_RIGHTS_REQUIRED = (UInt32)0x000F0000;

        private static UInt32 STANDARD_RIGHTS_READ = (UInt32)0x00020000;
        private static UInt32 TOKEN_ASSIGN_PRIMARY = (UInt32)0x00000001;
        private static UInt32 TOKEN_DUPLICATE = (UInt32)0x00000002;
        private static UInt32 TOKEN_IMPERSONATE = (UInt32)0x00000004;
        private static UInt32 TOKEN_QUERY_SOURCE = (UInt32)0x00000010;
        private static UInt32 TOKEN_ADJUST_GROUPS = (UInt32)0x00000040;
        private static UInt32 TOKEN_ADJUST_DEFAULT = (UInt32)0x00000080;
        private static UInt32 TOKEN_ADJUST_SESSIONID = (UInt32)0x00000100;
        /// <summary>
        /// TOKEN_QUERY is a const declared further down; consts are not affected by static field
        /// initialization order, so using it here is fine.
        /// </summary>
        private static UInt32 TOKEN_READ = (StartProcAsUser.STANDARD_RIGHTS_READ | StartProcAsUser.TOKEN_QUERY);
        /// <summary>
        /// The static fields named here are all declared above this one, and static initializers
        /// run in textual order, so they already have values.
        /// </summary>
        private static UInt32 TOKEN_ALL_ACCESS = (StartProcAsUser.STANDARD_RIGHTS_REQUIRED |
        TOKEN_ASSIGN_PRIMARY |
        TOKEN_DUPLICATE |
        TOKEN_IMPERSONATE |
        StartProcAsUser.TOKEN_QUERY |
        TOKEN_QUERY_SOURCE |
        StartProcAsUser.TOKEN_ADJUST_PRIVILEGES |
        TOKEN_ADJUST_GROUPS |
        TOKEN_ADJUST_DEFAULT |
        TOKEN_ADJUST_SESSIONID);

        private const UInt32 TOKEN_QUERY = (UInt32)0x0008;
        private const UInt32 TOKEN_ADJUST_PRIVILEGES = (UInt32)0x0020;
        private const Int32 SE_PRIVILEGE_ENABLED = 0x00000002;
        //------------------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            /// <summary>
            /// This is the layout of the Win32 LUID: the low 32 bits first, then the high 32 bits.
            /// </summary>
            public UInt32 m_nLowPart;
            public UInt32 m_nHighPart;
        };

        //------------------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public struct STARTUPINFO
        {
            /// <summary>
            /// This must be set to the struct size before CreateProcessAsUser is called.
            /// </summary>
            public Int32 cb;
            public String lpReserved;
            public String lpDesktop;
            public String lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwYSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        };
        //------------------------------------------------------------------------------------
        public enum CreationFlags
        {
            CREATE_SUSPENDED = 0x00000004,
            CREATE_NEW_CONSOLE = 0x00000010,
            CREATE_NEW_PROCESS_GROUP = 0x00000200,
            CREATE_UNICODE_ENVIRONMENT = 0x00000400,
            CREATE_SEPARATE_WOW_VDM = 0x00000800,
            CREATE_DEFAULT_ERROR_MODE = 0x04000000,
            CREATE_NO_WINDOW = 0x08000000,
        };
        //------------------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 dwProcessID;
            public Int32 dwThreadID;
        };
        //------------------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public struct TOKEN_PRIVILEGES
        {
            /// <summary>
            /// The layout holds exactly one LUID and attribute pair, so the count must stay 1.
            /// </summary>
            public Int32 m_nPrivilegeCount;
            public LUID m_oLUID;
            public Int32 m_nAttributes;
        };
        //------------------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public Int32 Length;
            public IntPtr lpSecurityDescriptor;
            public Boolean bInheritHandle;
        };

        //------------------------------------------------------------------------------------
        public enum SECURITY_IMPERSONATION_LEVEL : int
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3,
        };

        //------------------------------------------------------------------------------------
        public enum TOKEN_TYPE : int
        {
            TokenPrimary = 1,
            TokenImpersonation = 2
        };

        //-----------------------------------------------------------------------------


        public enum WTS_CONNECTSTATE_CLASS : int
        {
            /// <summary>
            /// The order must match the native enum, because values are read straight from the
            /// session info returned by WTSEnumerateSessions.
            /// </summary>
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        };

        public enum WTS_INFO_CLASS
        {
            /// <summary>
            /// The position of each member gives the native info class number, so no member may be
            /// added or reordered.
            /// </summary>
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        //-----------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public struct PROFILEINFO
        {
            public int dwSize;
            public int dwFlags;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpUserName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpProfilePath;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpDefaultPath;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpServerName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpPolicyPath;

            public IntPtr hProfile;
        } //End struct PROFILEINFO

        //-----------------------------------------------------------------------------
        //BOOL AdjustTokenPrivileges
        //(
        //HANDLE TokenHandle,                                      // handle to token that contains privileges
        //BOOL DisableAllPrivileges,                               // Disable all privileges
        //PTOKEN_PRIVILEGES NewState,                              // new privilege data
        //DWORD BufferLength,                                      // size of buffer
        //PTOKEN_PRIVILEGES PreviousState,                         // receives original state of privileges
        //PDWORD ReturnLength                                     // receives required buffer len
        //)
        [DllImport("advapi32.dll", SetLastError = true)]
        static public extern bool AdjustTokenPrivileges(
            IntPtr in_hToken,
            [MarshalAs(UnmanagedType.Bool)] bool DisableAllPrivileges,
            ref TOKEN_PRIVILEGES NewState,
            UInt32 BufferLength,
            IntPtr PreviousState,
            IntPtr ReturnLength
        );
        //Return value: Nonzero indicates success. Zero indicates failure.
        //To get extended error information, call GetLastError.

        //-----------------------------------------------------------------------------
        //BOOL CreateEnvironmentBlock
        //(
        //LPVOID * lpEnvironment,
        //HANDLE hToken,
        //BOOL bInherit
        //);
        [DllImport("userenv.dll", SetLastError = true)]
        static public extern bool CreateEnvironmentBlock(
            out IntPtr out_ptrEnvironmentBlock,
            IntPtr in_ptrTokenHandle,
               bool in_bInheritProcessEnvironment
        );
        //If this function succeeds, the return value is nonzero. If the function fails,
        //the return value is zero. To get extended error information, use the GetLastError
        //function.

        //------------------------------------------------------------------------------------
        //BOOL CloseHandle(
        //HANDLE hObject        // handle to object
        //);
        [DllImport("kernel32.dll", SetLastError = true)]
        static public extern bool CloseHandle(
            IntPtr handle
        );
        //If the function succeeds, the return value is nonzero. If the function fails, the
        //return value is zero. To get extended error information, call GetLastError.

        //------------------------------------------------------------------------------------
        [DllImport("wtsapi32.dll", SetLastError = true)]
        static public extern bool WTSQueryUserToken(
            UInt32 in_nSessionID,
            out IntPtr out_ptrTokenHandle);

        //------------------------------------------------------------------------------------
        [DllImport("userenv.dll", SetLastError = true)]
        static public extern bool LoadUserProfile(
            IntPtr hToken,
            ref PROFILEINFO lpProfileInfo);

        //------------------------------------------------------------------------------------
        //BOOL CreateProcessAsUser
        //(
        //HANDLE hToken,
        //LPCTSTR lpApplicationName,
        //LPTSTR lpCommandLine,
        //LPSECURITY_ATTRIBUTES lpProcessAttributes,
        //LPSECURITY_ATTRIBUTES lpThreadAttributes,
        //BOOL bInheritHandles,
        //DWORD dwCreationFlags,
        //LPVOID lpEnvironment,
        //LPCTSTR lpCurrentDirectory,
        //LPSTARTUPINFO lpStartupInfo,
        //LPPROCESS_INFORMATION lpProcessInformation
        //);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static public extern bool CreateProcessAsUser(
                 IntPtr in_ptrUserTokenHandle,
                 String in_strApplicationName,
                 String in_strCommandLine,
            ref SECURITY_ATTRIBUTES in_oProcessAttributes,
            ref SECURITY_ATTRIBUTES in_oThreadAttributes,
                 bool in_bInheritHandles,
                 CreationFlags in_eCreationFlags,
                 IntPtr in_ptrEnvironmentBlock,
                 String in_strCurrentDirectory,
            ref STARTUPINFO in_oStartupInfo,
            ref PROCESS_INFORMATION in_oProcessInformation
         );
        //If the function succeeds, the return value is nonzero.If the function fails, the
        //return value is zero.To get extended error information, call GetLastError.

        //------------------------------------------------------------------------------------

        [DllImport("wtsapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern Int32 WTSEnumerateSessions(IntPtr hServer, [MarshalAs(UnmanagedType.U4)] Int32 Reserved, [MarshalAs(UnmanagedType.U4)] Int32 Version, ref IntPtr ppSessionInfo, [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);


        //------------------------------------------------------------------------------------

        [DllImport("wtsapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool WTSQueryUserToken(Int32 sessionId, out IntPtr tokenHandle);


        //-----------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            /// <summary>
            /// This is read with PtrToStructure at a stride of Marshal.SizeOf of this struct, so
            /// its layout must match the native array element.
            /// </summary>
            public Int32 SessionID;

            [MarshalAs(UnmanagedType.LPStr)]
            public String pWinStationName;

            public WTS_CONNECTSTATE_CLASS State;
        }




        //-----------------------------------------------------------------------------
        [DllImport("Wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQuerySessionInformation(
            IntPtr hServer,
            int sessionId,
            WTS_INFO_CLASS wtsInfoClass,
            out IntPtr ppBuffer,
            out uint pBytesReturned);

        /// <summary>
        /// Every buffer returned by WTSQuerySessionInformation or WTSEnumerateSessions must be
        /// released through this call.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        public static extern void WTSFreeMemory(IntPtr memory);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);





        [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern bool DuplicateTokenEx(
            IntPtr existingToken,
            uint desiredAccess,
            IntPtr tokenAttributes,
            SECURITY_IMPERSONATION_LEVEL impersonationLevel,
            TOKEN_TYPE tokenType,
            out IntPtr newToken);


        //-----------------------------------------------------------------------------




        //BOOL OpenProcessToken
        //(
        //HANDLE ProcessHandle,
        //DWORD DesiredAccess,
        //PHANDLE TokenHandle
        //);
        [DllImport("advapi32.dll", SetLastError = true)]
        static public extern bool OpenProcessToken(
            IntPtr ProcessHandle,
                   UInt32 DesiredAccess,
            out IntPtr TokenHandle);
        //Return value: Nonzero indicates success. Zero indicates failure.

        //-----------------------------------------------------------------------------
        //BOOL LookupPrivilegeValue
        //(
        //LPCTSTR lpSystemName,
        //LPCTSTR lpName,
        //PLUID lpLuid
        //);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static public extern bool LookupPrivilegeValue(
              string lpSystemName,
              string lpName,
          out LUID lpLuid);
        //Return value: If the function succeeds, the return value is nonzero.  
        //              If the function fails, the return value is zero.

        //-----------------------------------------------------------------------------
        ///WTSGetActiveConsoleSessionId
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern UInt32 WTSGetActiveConsoleSessionId();


        //------------------------------------------------------------------------------------




        //------------------------------------------------------------------------------------
        public static bool AdjustProcessTokenPrivileges(IntPtr in_ptrProcessHandle, String in_strTokenToEnable)
           {
           // Enables one named privilege on the token of the given process. Returns false if any
           // step fails. The opened token handle is not closed here.
           IntPtr ptrCurrentProcessToken = System.IntPtr.Zero;

           if (false == StartProcAsUser.OpenProcessToken(in_ptrProcessHandle, StartProcAsUser.TOKEN_ADJUST_PRIVILEGES | StartProcAsUser.TOKEN_QUERY, out ptrCurrentProcessToken))
              {
              return false;
              };

           LUID oLuid;
           // An empty system name means the privilege is looked up on the local machine.
           if (false == StartProcAsUser.LookupPrivilegeValue(String.Empty, in_strTokenToEnable, out oLuid))
              {
              return false;
              };

           TOKEN_PRIVILEGES oTokenPrivileges;
           oTokenPrivileges.m_nPrivilegeCount = 1;
           oTokenPrivileges.m_oLUID = oLuid;
           oTokenPrivileges.m_nAttributes = StartProcAsUser.SE_PRIVILEGE_ENABLED;

           // AdjustTokenPrivileges can return true even when the privilege was not assigned, so a
           // true result does not prove the privilege is enabled.
           if (false == StartProcAsUser.AdjustTokenPrivileges(ptrCurrentProcessToken, false, ref oTokenPrivileges, 0, IntPtr.Zero, IntPtr.Zero))
              {
              return false;
              };
           return true;
           } //End of function AdjustProcessTokenPrivileges
        //------------------------------------------------------------------------------------

        public static int SimpleProcessStart(string in_strTarget, string in_strArguments)
        {
            // This starts the program in the caller's own session and account. Returns the new
            // process id, or -1 if Start reports that no process was started.
            Process process = new Process();
            process.StartInfo.FileName = in_strTarget;
            process.StartInfo.Arguments = in_strArguments;

            if (process.Start())
                return process.Id;
            return -1;
        }



        public static int CreateUIProcessForServiceRunningAsLocalSystem(string in_strTarget, string in_strArguments)
        {
            // UInt32.MaxValue tells the method to use the active console session.
            return CreateUIProcessForServiceRunningAsLocalSystem(in_strTarget, in_strArguments, null, UInt32.MaxValue);
        }

        private static void write(string text, StreamWriter sw)
        {
            if (sw != null)
                sw.WriteLine(text);
        }

        /// <summary>
        /// Lists the Active and Disconnected sessions that have a non-empty user name. The result
        /// of the enumeration is not checked, so on failure the count stays 0 and the list comes
        /// back empty.
        /// </summary>
        public static List<Session> GetCurrentUserSessions(StreamWriter sw)
        {
            List<Session> list = new List<Session>();

            IntPtr ptrSessionInfo = IntPtr.Zero;
            Int32 nCount = 0;

            StartProcAsUser.WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref ptrSessionInfo, ref nCount);
            Int32 nDataSize = Marshal.SizeOf(typeof(StartProcAsUser.WTS_SESSION_INFO));
            Int64 nCurrent = ptrSessionInfo.ToInt64();
            // Advances through the native array one element at a time, each nDataSize bytes long.
            for (int i = 0; i < nCount; i++)
            {
                string strUserName = "";
                StartProcAsUser.WTS_SESSION_INFO oSessionInfo = (StartProcAsUser.WTS_SESSION_INFO)Marshal.PtrToStructure(new IntPtr(nCurrent),
                   typeof(StartProcAsUser.WTS_SESSION_INFO));

                if (StartProcAsUser.WTS_CONNECTSTATE_CLASS.WTSActive == oSessionInfo.State ||
                   StartProcAsUser.WTS_CONNECTSTATE_CLASS.WTSDisconnected == oSessionInfo.State)
                {
                    IntPtr pBuffer = IntPtr.Zero;
                    uint BytesReturned = 0;
                    if (WTSQuerySessionInformation(IntPtr.Zero, oSessionInfo.SessionID, WTS_INFO_CLASS.WTSUserName, out pBuffer, out BytesReturned))
                    {
                        // The import declares no CharSet, so the ANSI form is called, which is why
                        // the name is read as ANSI.
                        Session s = new Session() { Username = Marshal.PtrToStringAnsi(pBuffer), SessionId = oSessionInfo.SessionID };
                        if (!string.IsNullOrEmpty(s.Username))
                        {
                            strUserName = s.Username;
                            list.Add(s);
                        }
                        WTSFreeMemory(pBuffer);
                    }
                }

                if (sw != null)
                    sw.WriteLine("GetCurrentUserSessions " + i.ToString() + " " + oSessionInfo.SessionID.ToString() + " " + oSessionInfo.pWinStationName + " " + oSessionInfo.State.ToString() + " " + strUserName);
                nCurrent += nDataSize;
            }

            return list;
        }

        /// <summary>
        /// sess equal to UInt32.MaxValue selects the console session. Returns the new process id,
        /// -1 if none was created, or -5 when the second token query fails with 1245 while running
        /// as SYSTEM. Both RPC_S_INVALID_BINDING and ERROR_NO_TOKEN fall back to
        /// SimpleProcessStart. Every exception is rethrown with only the message kept.
        /// </summary>
        public static int CreateUIProcessForServiceRunningAsLocalSystem(string in_strTarget, string in_strArguments, StreamWriter sw, uint sess)
        {
            write("init CreateUIProcessForServiceRunningAsLocalSystem ", sw);

            StartProcAsUser.PROCESS_INFORMATION l_oProcessInformation;
            l_oProcessInformation = new StartProcAsUser.PROCESS_INFORMATION();

            StartProcAsUser.SECURITY_ATTRIBUTES l_oThreadAttributes;
            l_oThreadAttributes = new StartProcAsUser.SECURITY_ATTRIBUTES();

            StartProcAsUser.STARTUPINFO l_oStartupInfo;
            l_oStartupInfo = new StartProcAsUser.STARTUPINFO();

            StartProcAsUser.PROFILEINFO l_oProfileInfo;
            l_oProfileInfo = new StartProcAsUser.PROFILEINFO();

            int intProcessID = -1;


            UInt32 l_nSessionID = UInt32.MaxValue;
            String l_strActiveUserName = "";

            IntPtr l_ptrTokenHandle = IntPtr.Zero;
            IntPtr l_ptrEnvironmentBlock = IntPtr.Zero;

            IntPtr pBuffer = IntPtr.Zero;
            uint BytesReturned = 0;

            try
            {
                if (sess == UInt32.MaxValue)
                    l_nSessionID = WTSGetActiveConsoleSessionId();
                else
                    l_nSessionID = sess;
                write("WTSGetActiveConsoleSessionId " + l_nSessionID.ToString(), sw);
                // WTSGetActiveConsoleSessionId returns 0xFFFFFFFF when no session is attached to
                // the console.
                if (l_nSessionID == UInt32.MaxValue)
                {
                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name +
                                        "->The call to WTSGetActiveConsoleSessionId failed,  GetLastError returns: " +
                                        Marshal.GetLastWin32Error());
                };

                if (!WTSQuerySessionInformation(IntPtr.Zero, (int)l_nSessionID, WTS_INFO_CLASS.WTSUserName, out pBuffer, out BytesReturned))
                {
                    int err = Marshal.GetLastWin32Error();
                    write("WTSQuerySessionInformation error " + err.ToString(), sw);
                    if (err == StartProcAsUser.RPC_S_INVALID_BINDING)
                        return SimpleProcessStart(in_strTarget, in_strArguments);

                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name +
                                        "->The call to WTSQuerySessionInformation failed,  GetLastError returns: " +
                                        Marshal.GetLastWin32Error());
                }

                l_strActiveUserName = Marshal.PtrToStringAnsi(pBuffer);
                write("l_strActiveUserName " + l_strActiveUserName, sw);
                WTSFreeMemory(pBuffer);
                write("freemem", sw);

                if (!StartProcAsUser.WTSQueryUserToken(l_nSessionID, out l_ptrTokenHandle))
                {
                    int lastError1 = Marshal.GetLastWin32Error();
                    write("WTSQueryUserToken 1 lasterror " + lastError1.ToString(), sw);
                    // The second attempt queries the same session again.
                    if (!StartProcAsUser.WTSQueryUserToken(l_nSessionID, out l_ptrTokenHandle))
                    {
                        int lastError2 = Marshal.GetLastWin32Error();
                        write("WTSQueryUserToken 2 lasterror " + lastError2.ToString(), sw);
                        if (StartProcAsUser.ERROR_NO_TOKEN != lastError2)
                        {
                            WindowsIdentity l_oWindowsIdentity = WindowsIdentity.GetCurrent();
                            write("WindowsIdentity " + l_oWindowsIdentity.Name, sw);

                            // Both the English and the German name of the SYSTEM account are
                            // accepted, because WindowsIdentity.Name is localized.
                            if (@"NT AUTHORITY\SYSTEM" != l_oWindowsIdentity.Name && @"NT-AUTORITÄT\SYSTEM" != l_oWindowsIdentity.Name)
                            {
                                write("wronguser " + lastError2.ToString(), sw);
                                throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name +
                                                    "->The call to WTSQueryUserToken failed and querying the process' account identity results in an identity which does not match 'NT AUTHORITY\\SYSTEM' but instead returns the name:" +
                                                    l_oWindowsIdentity.Name + "  GetLastError returns: " +
                                                    lastError2.ToString());
                            }
                            else
                            {
                                if (1245 != lastError2)
                                {
                                    write("!=1245 " + lastError2.ToString(), sw);
                                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name +
                                                        "->The call to WTSQueryUserToken failed, GetLastError returns: " +
                                                        lastError2.ToString());
                                }
                                else
                                {
                                    write("==1245 " + lastError2.ToString(), sw);
                                    return -5;
                                }
                            }


                        }
                        else
                        {
                            return SimpleProcessStart(in_strTarget, in_strArguments);
                        }
                    }
                }



                if (!StartProcAsUser.CreateEnvironmentBlock(out l_ptrEnvironmentBlock, l_ptrTokenHandle, false))
                {
                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name +
                                        "->The call to CreateEnvironmentBlock failed, GetLastError returns: " +
                                        Marshal.GetLastWin32Error());
                };
                // Session 1 is queried again for its user name. This call's result is not checked.
                if (l_nSessionID == 1)
                {
                    StartProcAsUser.WTSQuerySessionInformation(IntPtr.Zero, (int)l_nSessionID, WTS_INFO_CLASS.WTSUserName, out pBuffer, out BytesReturned);
                    l_strActiveUserName = Marshal.PtrToStringAnsi(pBuffer);
                    WTSFreeMemory(pBuffer);
                }

                // The same attributes struct is passed as both the process and the thread security
                // attributes.
                l_oThreadAttributes.Length = Marshal.SizeOf(l_oThreadAttributes);
                l_oStartupInfo.cb = Marshal.SizeOf(l_oStartupInfo);
                l_oProfileInfo.dwSize = Marshal.SizeOf(l_oProfileInfo);

                l_oProfileInfo.lpUserName = l_strActiveUserName;

                write("lpusername", sw);

                // A profile handle must be loaded before CreateProcessAsUser is called; the
                // finally block closes it.
                if (!StartProcAsUser.LoadUserProfile(l_ptrTokenHandle, ref l_oProfileInfo))
                {
                    write("LoadUserProfile", sw);
                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name +
                                        "->The call to LoadUserProfile failed, GetLastError returns: " +
                                        Marshal.GetLastWin32Error());
                };

                // CREATE_UNICODE_ENVIRONMENT is needed because CreateEnvironmentBlock produces a
                // Unicode block.
                StartProcAsUser.CreationFlags l_CreationFlags =
                            StartProcAsUser.CreationFlags.CREATE_NO_WINDOW |
                            StartProcAsUser.CreationFlags.CREATE_UNICODE_ENVIRONMENT;

                if (!StartProcAsUser.CreateProcessAsUser(l_ptrTokenHandle,
                                          in_strTarget,
                                          "\"" + in_strTarget + "\" " + in_strArguments,
                                         ref l_oThreadAttributes,
                                         ref l_oThreadAttributes,
                                          false,
                                          l_CreationFlags,
                                          l_ptrEnvironmentBlock,
                                          null,//szCurrentDir is null
                                         ref l_oStartupInfo,
                                         ref l_oProcessInformation))
                {
                    write("CreateProcessAsUser", sw);
                    throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name +
                                        "->The call to CreateProcessAsUser failed, GetLastError returns: " +
                                        Marshal.GetLastWin32Error());
                }






                intProcessID = l_oProcessInformation.dwProcessID;


            }
            catch (Exception oException)
            {
                throw new Exception("ProcessUtilities->" + MethodBase.GetCurrentMethod().Name +
                                    "->An unhandled exception was caught spawning the process, the exception was: " +
                                    oException.Message);
            }
            finally
            {
                // The handles are closed only after the process id has been read; the process
                // keeps running without them.
                if (l_oProcessInformation.hProcess != IntPtr.Zero)
                {
                    StartProcAsUser.CloseHandle(l_oProcessInformation.hProcess);
                }
                if (l_oProcessInformation.hThread != IntPtr.Zero)
                {
                    StartProcAsUser.CloseHandle(l_oProcessInformation.hThread);
                }

                StartProcAsUser.CloseHandle(l_oProfileInfo.hProfile);
                if (l_ptrEnvironmentBlock != IntPtr.Zero)
                {
                    StartProcAsUser.DestroyEnvironmentBlock(l_ptrEnvironmentBlock);
                }
                if (l_ptrTokenHandle != IntPtr.Zero)
                {
                    StartProcAsUser.CloseHandle(l_ptrTokenHandle);
                }
            }
            return intProcessID;
        }

    }


}
