/*
 * Launches the built App.exe under Mono as a separate process, waits, and then checks that it is
 * still running and that a top-level X11 window carries the expected title. The Xlib functions are
 * imported so the test can list the root window's children itself. The process is killed in the
 * finally block if it is still alive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace App.Tests
{
    public class StartTests
    {
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

        [DllImport("libX11.so.6")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// Opens the default display (a null name makes Xlib use the DISPLAY variable) and lists
        /// the root window's direct children. It compares each child's WM name with the title and
        /// stops at the first match; a window with no name yields a zero pointer and counts as no
        /// match.
        /// </summary>
        private static bool TopWindowTitled(string title)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            IntPtr root, parent, children;
            int count;
            XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
            bool found = false;
            for (int i = 0; i < count && !found; i++)
            {
                IntPtr name;
                // children points to an array of count window handles, so entry i is read at byte
                // offset i times the pointer size.
                XFetchName(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), out name);
                found = name != IntPtr.Zero && Marshal.PtrToStringAnsi(name) == title;
            }
            XCloseDisplay(display);
            return found;
        }

        [Fact]
        public void EditorStartsAndKeepsRunningWithItsWindowUp()
        {
            // src/bin/<configuration>/net48/App.exe, beside the libuser32.so that the build makes.
            DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            // The test output folder sits five levels below the repository root, and its parent's
            // name is the build configuration, which picks the matching application build.
            string root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            string exe = Path.Combine(root, "src", "bin", output.Parent.Name, "net48", "App.exe");
            // Quoting keeps a path that contains spaces together as one argument to mono.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            // HOME points at the test folder, so Mono's registry for the launched editor stays out
            // of the user's own.
            start.EnvironmentVariables["HOME"] = TestEnvironment.Home;
            using (Process process = Process.Start(start))
            {
                try
                {
                    // The six-second wait gives the editor time to start and map its window before
                    // either check runs.
                    Thread.Sleep(6000);
                    // Standard error is read only after the process has exited, because ReadToEnd
                    // on a live process would block until it ends; the text then explains the
                    // early exit.
                    Assert.False(process.HasExited, process.HasExited ? process.StandardError.ReadToEnd() : "");
                    Assert.True(TopWindowTitled(Localization.StringTable.DecodedString48()));
                }
                finally
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
        }
    }
}
