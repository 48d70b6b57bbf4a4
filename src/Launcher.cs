/*
 * Runs the application's own message loop in place of Application.Run. Each pass either removes
 * and dispatches one pending Win32 message or, when the queue is empty and the main form has
 * stopped running, counts an idle pass. Every 50th pass measures the render rate and retunes the
 * static frameSkip. Other passes may first show a timed About window while the license check
 * fails, then render a frame unless the pass count is a multiple of frameSkip. Counters live in
 * Main's locals, and the only static state read is frameSkip and clickMessage.
 */
using System;
using System.Windows.Forms;

namespace App
{
    internal static class Launcher
    {
        /// <summary>
        /// A zero window handle and a zero filter range make PeekMessage return messages of any
        /// kind for any window of this thread, and PeekFlags.Remove takes the returned message off
        /// the queue.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError=true)]
        private static extern bool PeekMessage(ref Launcher.NativeMessage lpMsg, int hWnd, int filterMin, int filterMax, Launcher.PeekFlags flags);
        
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError=true)]
        private static extern bool TranslateMessage(ref Launcher.NativeMessage lpMsg);
        
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError=true)]
        private static extern int DispatchMessage(ref Launcher.NativeMessage lpMsg);
        
        /// <summary>
        /// Windows Forms needs a single-threaded apartment, and so do the Clipboard calls that
        /// SelectionCapture makes on this thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // idleCount only grows on empty-queue passes after form.running turns false, and it is
            // never reset, so the 1000th such pass returns from Main.
            int idleCount = 0;
            MainForm form = new MainForm();
            form.Show();

            Launcher.NativeMessage msg = new Launcher.NativeMessage();

            // loopCount starts at 1, so the first sampling pass is pass 50 rather than pass 1 (1 %
            // 50 is not 0).
            long loopCount = 1L;
            long framesRendered = 0L;

            // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. The first About
            // window is due 9,000,000,000 ticks later, which is 900 seconds (15 minutes).
            long lastSampleMs = DateTime.Now.Ticks / 10000L;
            long nextNagTicks = DateTime.Now.Ticks + 9000000000L;
            // This gives RenderFrame a rate to use before the first sample is taken at pass 50.
            long framesPerSecond = 50L;

            while (true)
            {
                // Only one message is handled per pass, so the timing and render steps below still
                // run between messages while the queue is busy.
                if (PeekMessage(ref msg, 0, 0, 0, Launcher.PeekFlags.Remove))
                {
                    TranslateMessage(ref msg);
                    DispatchMessage(ref msg);
                }
                else
                {
                    if (!form.running)
                    {
                        idleCount++;
                        if (idleCount == 1000)
                        {
                            return;
                        }
                    }
                }
                // A sampling pass renders no frame. Example: 30 frames over 600 ms gives 1000 * 30
                // / 600 = 50 frames per second.
                if (loopCount % 50L == 0L)
                {
                    long nowMs = DateTime.Now.Ticks / 10000L;
                    long elapsedMs = nowMs - lastSampleMs;
                    // This guards the division when both samples fall in the same millisecond.
                    if (elapsedMs == 0L)
                    {
                        elapsedMs = 1L;
                    }
                    framesPerSecond = 1000L * framesRendered / elapsedMs;
                    form.statusLabel.Text = Localization.StringTable.DecodedString349() + framesPerSecond + Localization.StringTable.DecodedString350() + Launcher.frameSkip + Localization.StringTable.DecodedString74();
                    // Above 20 frames per second, frameSkip drops by one down to a floor of 2. At
                    // 20 or below it grows with no upper bound. Since only passes that are
                    // multiples of frameSkip skip rendering, frameSkip 2 renders every other pass
                    // and 50 renders 49 of every 50.
                    if (framesPerSecond > 20L)
                    {
                        if (Launcher.frameSkip > 2)
                        {
                            Launcher.frameSkip--;
                        }
                    }
                    else
                    {
                        Launcher.frameSkip++;
                    }
                    lastSampleMs = nowMs;
                    framesRendered = 0L;
                }
                else
                {
                    // The license is checked on every non-sampling pass, but the About window
                    // appears only once nextNagTicks has passed.
                    if (!form.imageSettings.IsLicenseValid())
                    {
                        if (DateTime.Now.Ticks >= nextNagTicks)
                        {
                            AboutForm active = new AboutForm();
                            active.Show();
                            // The window stays for 450,000,000 ticks, which is 45 seconds. The
                            // shown seconds are truncated, so 44.98 s remaining shows 44.
                            long nagEndTicks = DateTime.Now.Ticks + 450000000L;
                            int secondsLeft = (int)((nagEndTicks - DateTime.Now.Ticks) / 10000000L);
                            active.StatusLabel.Text = string.Concat(new object[]
                            {
                                secondsLeft,
                                Localization.StringTable.DecodedString351()
                            });
                            int nagIdleCount = 0;
                            // This inner loop holds up the main loop for the whole countdown. Each
                            // pass sleeps 100 ms, redraws the count and drains every pending
                            // message, so windows keep responding but no frames render.
                            while (DateTime.Now.Ticks < nagEndTicks)
                            {
                                try
                                {
                                    System.Threading.Thread.Sleep(100);
                                    active.Show();
                                    secondsLeft = (int)((nagEndTicks - DateTime.Now.Ticks) / 10000000L);
                                    active.StatusLabel.Text = string.Concat(new object[]
                                    {
                                        secondsLeft,
                                        Localization.StringTable.DecodedString351()
                                    });
                                    active.Refresh();
                                    while (PeekMessage(ref msg, 0, 0, 0, Launcher.PeekFlags.Remove))
                                    {
                                        // 513 is the Win32 left-button-down message. Any such
                                        // click in this thread's windows is consumed here and
                                        // starts the process named by DecodedString352 instead of
                                        // reaching a window.
                                        if (msg.Message == Launcher.clickMessage)
                                        {
                                            try
                                            {
                                                System.Diagnostics.Process.Start(Localization.StringTable.DecodedString352());
                                                // continue skips TranslateMessage and
                                                // DispatchMessage, so the click is never delivered.
                                                continue;
                                            }
                                            catch (System.ComponentModel.Win32Exception ex)
                                            {
                                                // -2147467259 is the HRESULT E_FAIL. Only a
                                                // Win32Exception carrying that code shows a message
                                                // box; any other is dropped silently.
                                                if (ex.ErrorCode == -2147467259)
                                                {
                                                    MessageBox.Show(ex.Message);
                                                }
                                                continue;
                                            }
                                            catch (Exception ex2)
                                            {
                                                MessageBox.Show(ex2.Message);
                                                continue;
                                            }
                                        }
                                        TranslateMessage(ref msg);
                                        DispatchMessage(ref msg);
                                    }
                                }
                                catch (ObjectDisposedException)
                                {
                                    // Closing the About window disposes it, and the next use
                                    // throws ObjectDisposedException. A fresh window is then
                                    // created and shown, so the countdown carries on.
                                    active = new AboutForm();
                                    active.Show();
                                }
                                // This works like the main loop's idle counter but only ends the
                                // countdown early. The main loop's own idleCount still has to
                                // reach 1000 before the program exits.
                                if (!form.running)
                                {
                                    nagIdleCount++;
                                    if (nagIdleCount == 1000)
                                    {
                                        break;
                                    }
                                }
                            }
                            active.Hide();
                            // The next window is due 15 minutes after this countdown ends, not
                            // after it started.
                            nextNagTicks = DateTime.Now.Ticks + 9000000000L;
                        }
                    }
                    // Passes whose count is a multiple of frameSkip skip rendering. framesRendered
                    // feeds the next rate sample.
                    if (loopCount % (long)Launcher.frameSkip != 0L)
                    {
                        form.RenderFrame(framesPerSecond);
                        framesRendered += 1L;
                    }
                }
                loopCount += 1L;
            }
        }
        
        /// <summary>
        /// NativePoint and NativeMessage mirror the Win32 POINT and MSG layouts in field order,
        /// which the default sequential layout keeps for the interop calls above.
        /// </summary>
        private struct NativePoint
        {
            public int X;
            
            public int Y;
        }
        
        /// <summary>
        /// Values 0 and 1 match PeekMessage's PM_NOREMOVE and PM_REMOVE flags.
        /// </summary>
        private enum PeekFlags
        {
            None,
            Remove
        }
        
        private struct NativeMessage
        {
            public IntPtr Hwnd;
            
            public int Message;
            
            public IntPtr WParam;
            
            public IntPtr LParam;
            
            public int Time;
            
            public Launcher.NativePoint Point;
        }
        
        /// <summary>
        /// 9,000,000,000 ticks is 15 minutes and 450,000,000 ticks is 45 seconds, the same values
        /// Main writes inline.
        /// </summary>
        private const long NagIntervalTicks = 9000000000L;
        
        private const long NagDurationTicks = 450000000L;
        
        private static int defaultFrameSkip = 18;
        
        private static int clickMessage = 513;
        
        /// <summary>
        /// This is the starting frameSkip. Main lowers it toward 2 or raises it at each rate
        /// sample.
        /// </summary>
        private static int frameSkip = 50;
    }
}
