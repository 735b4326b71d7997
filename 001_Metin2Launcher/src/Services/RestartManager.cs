using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Metin2Launcher.Services
{
    // Asks Windows' Restart Manager which programs hold a file open, so the window can name
    // them. Where there is none (Mono has no rstrtmgr.dll) the answer is null.
    internal static class RestartManager
    {
        private const int ErrorMoreData = 234;
        private const int SessionKeyLength = 32;

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)] public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, StringBuilder strSessionKey);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        public static string WhoHolds(string path)
        {
            try
            {
                uint session;
                if (RmStartSession(out session, 0, new StringBuilder(SessionKeyLength + 1)) != 0) return null;
                try
                {
                    if (RmRegisterResources(session, 1, new[] { path }, 0, null, 0, null) != 0) return null;

                    // The first call only tells how many programs there are; none gives 0.
                    uint needed, count = 0, reasons = 0;
                    if (RmGetList(session, out needed, ref count, null, ref reasons) != ErrorMoreData) return null;

                    var holders = new RM_PROCESS_INFO[needed];
                    count = needed;
                    if (RmGetList(session, out needed, ref count, holders, ref reasons) != 0) return null;
                    return string.Join(", ", holders.Take((int)count).Select(p => p.strAppName).Distinct());
                }
                finally
                {
                    RmEndSession(session);
                }
            }
            catch (Exception)
            {
                // Under Mono the call throws DllNotFoundException: the file is still reported as
                // in use, just without its holder.
                return null;
            }
        }
    }
}
