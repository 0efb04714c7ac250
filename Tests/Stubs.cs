/*
 * Provides helpers for the test classes: finding the stubs folder by walking up from the test
 * assembly, picking a free loopback port, starting Python scripts, and making a fresh working
 * directory. It also runs MainForm on a UI thread of its own, calls into that thread, and polls
 * for conditions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using AndroipWinApp;

namespace Tests
{
    // Starts the stand-ins of stubs/ and runs a window on a UI thread of its own.
    static class Stubs
    {
        public static readonly string Dir = FindStubs();

        static string FindStubs()
        {
            string dir = Path.GetDirectoryName(typeof(Stubs).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs");
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a port. The listener is then stopped so the returned
            // port is free for a server.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Runs a stand-in script and, for a server, waits for the line it prints once it listens.
        public static Process Python(string script, string args, bool server = true)
        {
            ProcessStartInfo psi = new ProcessStartInfo("python3", Path.Combine(Dir, script) + " " + args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = server;
            Process p = Process.Start(psi);
            if (server)
                p.StandardOutput.ReadLine();
            return p;
        }

        // A working directory of its own, holding Ayar.ini and the log folder c:/TalveRio.
        public static string WorkDir(string ayar)
        {
            string dir = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "c:", "TalveRio"));
            File.WriteAllText(Path.Combine(dir, "Ayar.ini"), ayar);
            // Changes the process-wide directory from which MainForm reads Ayar.ini.
            Environment.CurrentDirectory = dir;
            return dir;
        }

        public static MainForm ShowMainForm()
        {
            MainForm form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = new MainForm();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            // Windows Forms needs a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Shown fires after Load, so Connect has already run by the time this returns.
            shown.WaitOne(20000);
            return form;
        }

        public static T OnUi<T>(Control c, Func<T> f)
        {
            // Invoke runs f on the control's thread and blocks until f returns its value.
            return (T)c.Invoke(f);
        }

        public static bool WaitFor(Func<bool> condition, int ms = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Checks every 50 ms and gives false once more than ms milliseconds (15000 by default)
            // have passed.
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
