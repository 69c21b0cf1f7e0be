using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

// The helpers' pipe names and the call clients' process names are machine-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UCClients.Tests
{
    /// <summary>
    /// One helper started as its users start it (mono, MONO_IOMAP=all, on the test's X display), with the
    /// test as the management application on its pipes and as the other side of the calls on its
    /// standard input, and a process of the call client's name made from a copy of /bin/sleep.
    /// </summary>
    public sealed class HelperRun : IDisposable
    {
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(20);
        private readonly string _home = Path.Combine(Path.GetTempPath(), "uc-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _imName;
        private readonly NamedPipeServerStream _toHelper;
        private readonly NamedPipeServerStream _fromHelper;
        private readonly BlockingCollection<string> _status = new BlockingCollection<string>();
        private readonly BlockingCollection<string> _printed = new BlockingCollection<string>();
        private Process _im;
        private IntPtr _window;

        public readonly Process Helper;
        /// <summary>Every status line taken so far, in order.</summary>
        public readonly List<string> Seen = new List<string>();

        public HelperRun(string exe, string title, string imName, string readPipe, string writePipe, bool imRunning = true, bool suppressedUI = false)
        {
            _imName = imName;
            Directory.CreateDirectory(LogFolder);
            if (imRunning)
            {
                StartIM();
            }
            if (readPipe != null)
            {
                _toHelper = new NamedPipeServerStream(readPipe);
                _fromHelper = new NamedPipeServerStream(writePipe);
            }

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["XDG_DATA_HOME"] = _home;
            start.EnvironmentVariables["LYNC_UI_SUPPRESSION"] = suppressedUI ? "1" : "0";
            Helper = Process.Start(start);
            // The Skype helper prints debug lines of its own; only the stand-in's answers count.
            Helper.OutputDataReceived += (sender, e) => { if (e.Data != null && !e.Data.StartsWith("DEBUG:")) _printed.Add(e.Data); };
            Helper.BeginOutputReadLine();

            if (_toHelper != null)
            {
                Assert.True(_toHelper.WaitForConnectionAsync().Wait(Limit), "the helper did not connect");
                Assert.True(_fromHelper.WaitForConnectionAsync().Wait(Limit), "the helper did not connect");
                new Thread(readStatus) { IsBackground = true }.Start();
                // Under Mono a command or a close that comes before the window is made runs on the pipe's
                // thread, beside the form's loading, and can be lost; so the test waits for the window.
                _window = AwaitWindow(title);
            }
        }

        public string LogFolder
        {
            get { return Path.Combine(_home, "ELVAVEL_UC_Device_Manager"); }
        }

        public void StartIM()
        {
            string path = Path.Combine(_home, _imName);
            if (!File.Exists(path))
            {
                File.Copy("/bin/sleep", path);
            }
            _im = start(path, "600");
        }

        public void StopIM()
        {
            _im.Kill();
            _im.WaitForExit();
        }

        /// <summary>A command from the management application.</summary>
        public void Send(string command)
        {
            byte[] line = System.Text.Encoding.UTF8.GetBytes(command + "\n");
            _toHelper.Write(line, 0, line.Length);
            _toHelper.Flush();
        }

        /// <summary>A line for the call client's stand-in; returns once the stand-in has applied it.</summary>
        public string Type(string line)
        {
            Helper.StandardInput.WriteLine(line);
            Helper.StandardInput.Flush();
            string printed;
            Assert.True(_printed.TryTake(out printed, Limit), "the stand-in did not answer '" + line + "'");
            return printed;
        }

        /// <summary>Takes status lines until one starts with the given text, and returns it.</summary>
        public string Expect(string start)
        {
            string status;
            do
            {
                Assert.True(_status.TryTake(out status, Limit),
                    "no status '" + start + "' within the time limit; seen: " + string.Join(" | ", Seen));
                Seen.Add(status);
            }
            while (!status.StartsWith(start));
            return status;
        }

        public void ClosePipes()
        {
            _toHelper.Close();
            _fromHelper.Close();
        }

        /// <summary>The management application goes away: the helper must end.</summary>
        public void CloseAndAwaitExit()
        {
            ClosePipes();
            Assert.True(Exited(10000), "did not exit once the pipes closed");
        }

        /// <summary>
        /// The helper's window is closed, as a window manager closes it (WM_DELETE_WINDOW): the helper
        /// must end, and without an error.
        /// </summary>
        public void CloseWindowAndAwaitExit()
        {
            var message = new XClientMessageEvent { type = 33, window = _window, format = 32 };
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            message.message_type = XInternAtom(display, "WM_PROTOCOLS", false);
            message.data0 = XInternAtom(display, "WM_DELETE_WINDOW", false);
            XSendEvent(display, message.window, false, IntPtr.Zero, ref message);
            XCloseDisplay(display);
            Assert.True(Exited(10000), "did not exit once its window closed");
            Assert.Equal(0, Helper.ExitCode);
        }

        /// <summary>Waits for a window of the helper's, by its title.</summary>
        private static IntPtr AwaitWindow(string title)
        {
            var search = new Process { StartInfo = new ProcessStartInfo("timeout", "20 xdotool search --sync --name \"^" + title + "$\"")
                { UseShellExecute = false, RedirectStandardOutput = true } };
            search.Start();
            string window = search.StandardOutput.ReadLine();
            Assert.True(window != null, "no window '" + title + "' within the time limit");
            return new IntPtr(long.Parse(window));
        }

        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public bool send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            public IntPtr data0;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")]
        private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        public bool Exited(int milliseconds)
        {
            return Helper.WaitForExit(milliseconds);
        }

        private void readStatus()
        {
            var reader = new StreamReader(_fromHelper);
            var status = new System.Text.StringBuilder();
            int c;
            try
            {
                while ((c = reader.Read()) != -1)
                {
                    if (c == 0)
                    {
                        _status.Add(status.ToString());
                        status.Clear();
                    }
                    else
                    {
                        status.Append((char)c);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            if (_toHelper != null)
            {
                ClosePipes();
            }
            if (!Helper.WaitForExit(10000))
            {
                Helper.Kill();
            }
            if (_im != null && !_im.HasExited)
            {
                StopIM();
            }
            Directory.Delete(_home, true);
        }

        private static Process start(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
        }

        /// <summary>
        /// Started without the management application's pipes: the helper shows its message, which the
        /// test answers with Return, and then closes.
        /// </summary>
        public static void AssertClosesWithoutServer(string exe, string imName)
        {
            using (var run = new HelperRun(exe, null, imName, null, null))
            {
                AwaitWindow("OK");
                Assert.False(run.Exited(500), "closed before its message was answered");
                start("xdotool", "key Return").WaitForExit();
                Assert.True(run.Exited(10000), "did not close");
            }
        }
    }
}
