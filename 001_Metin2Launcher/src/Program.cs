using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Metin2Launcher
{
    internal static class Program
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);
        private const string InstanceName = "Metin2Launcher.SingleInstance";

        private static Mutex _instance;

        // The message a second start sends to the running window. Where RegisterWindowMessage is
        // missing (Mono), -1 stands in: no window message ever has that number.
        public static readonly int ShowWindowMessage = Register();

        private static int Register()
        {
            try { return RegisterWindowMessage("WM_SHOW_" + InstanceName); } catch { return -1; }
        }

        [STAThread]
        private static void Main()
        {
            bool created;
            _instance = new Mutex(true, InstanceName, out created);
            if (!created)
            {
                // Another launcher runs: bring its window forward and leave.
                try { PostMessage(HWND_BROADCAST, ShowWindowMessage, IntPtr.Zero, IntPtr.Zero); } catch { }
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            ReleaseSingleInstanceLockForRelaunch();
        }

        // A relaunched copy (as administrator, or after a self-update) must be able to take the
        // lock while this process is still closing.
        public static void ReleaseSingleInstanceLockForRelaunch()
        {
            Mutex instance = Interlocked.Exchange(ref _instance, null);
            if (instance == null) return;
            try { instance.ReleaseMutex(); } catch (ApplicationException) { }
            instance.Dispose();
        }
    }
}
