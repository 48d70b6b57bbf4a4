/*
 * Wraps one MainForm for a test. The constructor sets the form's static canvas size and zoom,
 * builds the form and starts a watchdog, and Dispose tears it all down. Private fields and
 * handlers are reached by reflection through Call, Get and Set. The mouse helpers turn canvas
 * cells into client points with Screen, so events hit the cells the form maps. Document, Frame and
 * Pixel are static and read MainForm.document directly, not through Form.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace App.Tests
{
    /// <summary>
    /// A MainForm built as at the start, with its private handlers reached by reflection and the
    /// pointer placed on canvas cells the way the form maps them.
    /// </summary>
    internal sealed class Editor : IDisposable
    {
        /// <summary>
        /// Instance members only, public or not; static fields such as canvasWidth are set directly
        /// instead.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public readonly MainForm Form;

        /// <summary>
        /// A Windows Forms timer, whose Tick runs on the UI thread and so still fires while a modal
        /// box runs its message loop.
        /// </summary>
        private readonly Timer watchdog = new Timer();

        /// <summary>
        /// Set by the watchdog and checked in Dispose.
        /// </summary>
        private bool failed;

        public Editor()
        {
            TestEnvironment.Touch();
            // Static, so they are set before new MainForm, and again by every Editor whatever an
            // earlier one left.
            MainForm.canvasWidth = MainForm.canvasHeight = 64;
            MainForm.zoomX = MainForm.zoomY = 3d;
            Form = new MainForm();
            // An unexpected error ends in the recovery save and its message box; the watchdog
            // closes that box, so the test fails instead of waiting for a user.
            watchdog.Interval = 100;
            watchdog.Tick += delegate
            {
                // A fileName ending in that string-table entry marks that the recovery save has
                // happened.
                if (Get<string>("fileName").EndsWith(Localization.StringTable.DecodedString43()))
                {
                    failed = true;
                    foreach (System.Windows.Forms.Form form in Application.OpenForms)
                    {
                        // Only the first modal form that accepts the Ok press is handled per tick;
                        // a later tick picks up any other.
                        if (form.Modal && Dialogs.PressOn(form, "Ok"))
                        {
                            return;
                        }
                    }
                }
            };
            watchdog.Start();
        }

        public static SpriteStrip Document
        {
            get { return MainForm.document; }
        }

        public static Bitmap Frame
        {
            // The current frame is the head of row 0; stepping frames reorders that list, so this
            // returns another bitmap afterwards.
            get { return MainForm.document.BitmapRows[0].First.Value; }
        }

        public static int Pixel(int x, int y)
        {
            // An untouched cell of a new canvas reads as 0.
            return Frame.GetPixel(x, y).ToArgb();
        }

        public object Call(string method, params object[] args)
        {
            try
            {
                return typeof(MainForm).GetMethod(method, Members).Invoke(Form, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the handler's own exception with its stack trace, so Assert.Throws and
                // the test output see the real error rather than the reflection wrapper; the throw
                // after it is never reached.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void Click(string handler)
        {
            // Handlers are called with a null sender and empty event args.
            Call(handler, null, EventArgs.Empty);
        }

        public T Get<T>(string field)
        {
            return (T)typeof(MainForm).GetField(field, Members).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            typeof(MainForm).GetField(field, Members).SetValue(Form, value);
        }

        public void Key(Keys key)
        {
            Call("MainForm_KeyDown", Form, new KeyEventArgs(key));
        }

        public void KeyUp(Keys key)
        {
            Call("MainForm_KeyUp", Form, new KeyEventArgs(key));
        }

        /// <summary>
        /// The client point in the middle of canvas cell (x, y).
        /// </summary>
        public Point Screen(int x, int y)
        {
            // Size of one canvas cell in client pixels: the form's scale times the zoom of 3.
            double cellX = MainForm.zoomX * Get<double>("scaleX");
            double cellY = MainForm.zoomY * Get<double>("scaleY");
            // The +0.5 aims at the cell's middle before truncation; e.g. with scale 1, no scroll
            // and a strip height of 64, cell (2,2) maps to (60 + 7, 100 + 64 + 7) = (67, 171).
            return new Point(60 + (int)((x - Get<int>("scrollX") + 0.5) * cellX),
                             100 + Get<int>("stripHeight") + (int)((y - Get<int>("scrollY") + 0.5) * cellY));
        }

        public void Mouse(string handler, MouseButtons button, int x, int y, int delta = 0)
        {
            Point point = Screen(x, y);
            // The click count is always 1.
            Call(handler, Form, new MouseEventArgs(button, 1, point.X, point.Y, delta));
        }

        public void MouseAt(string handler, MouseButtons button, int screenX, int screenY, int delta = 0)
        {
            // Raw client coordinates, for places outside the cell grid such as the frame strip.
            Call(handler, Form, new MouseEventArgs(button, 1, screenX, screenY, delta));
        }

        /// <summary>
        /// Presses at the first cell, moves through the others and releases at the last.
        /// </summary>
        public void Drag(MouseButtons button, params Point[] cells)
        {
            // Needs at least one cell; the first cell also gets a move, so a one-cell drag is
            // down, move and up on the same cell.
            Mouse("MainForm_MouseDown", button, cells[0].X, cells[0].Y);
            foreach (Point cell in cells)
            {
                Mouse("MainForm_MouseMove", button, cell.X, cell.Y);
            }
            Point last = cells[cells.Length - 1];
            Mouse("MainForm_MouseUp", button, last.X, last.Y);
        }

        public PaletteEditor Palette
        {
            // Each property reads its field anew, so it follows any replacement the form makes.
            get { return Get<PaletteEditor>("palette"); }
        }

        public SelectionCapture Capture
        {
            get { return Get<SelectionCapture>("capture"); }
        }

        public OverlayForm Overlay
        {
            get { return Get<OverlayForm>("overlay"); }
        }

        /// <summary>
        /// For the test of the recovery save itself.
        /// </summary>
        public void ExpectRecoverySave()
        {
            // Stops the watchdog so the recovery box stays up for that test and failed stays
            // false.
            watchdog.Stop();
        }

        public void Dispose()
        {
            // Disposed first so no tick runs during teardown.
            watchdog.Dispose();
            if (failed)
            {
                // A flagged failure is thrown from Dispose, so it fails the test at the end of its
                // using block.
                throw new InvalidOperationException("the editor hit an unexpected error and made its recovery save");
            }
            // modified is cleared before the forms go away, so disposal sees no unsaved changes.
            Set("modified", false);
            // The overlay is a separate form held in a field and is disposed on its own.
            Overlay.Dispose();
            Form.Dispose();
        }
    }
}
