/*
 * Drives the select tool end to end through the Editor test host. The tests drag out a selection
 * and move it, commit it by Escape, by menu or by starting a new selection, and mirror, rotate,
 * invert, delete and copy it. Pixels are set straight on Editor.Frame. They are checked in the
 * capture's preview while a selection is live and through Editor.Pixel or Frame after it lands.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class SelectionTests
    {
        private static readonly int Red = Color.Red.ToArgb();
        private static readonly int Blue = Color.Blue.ToArgb();

        private static void Select(Editor editor, int x1, int y1, int x2, int y2)
        {
            editor.Click("SelectToolClick");
            editor.Drag(MouseButtons.Left, new Point(x1, y1), new Point(x2, y2));
        }

        [Fact]
        public void DraggedSelectionMovesAndEscapeCommitsIt()
        {
            using (Editor editor = new Editor())
            {
                Editor.Frame.SetPixel(12, 12, Color.Red);
                Select(editor, 10, 10, 19, 14);
                Assert.True(editor.Capture.IsCaptured());
                // Both corners are inside: 19 - 10 + 1 = 10 wide and 14 - 10 + 1 = 5 high; red at
                // (12,12) sits at (2,2) in the preview.
                Assert.Equal(new Rectangle(10, 10, 10, 5), editor.Capture.selection);
                Assert.Equal(Red, editor.Capture.preview.GetPixel(2, 2).ToArgb());

                // Without picking the tool again, a drag starting inside the selection moves it by
                // the offset (5,1), to origin (15,11).
                editor.Drag(MouseButtons.Left, new Point(12, 12), new Point(17, 13));
                Assert.Equal(new Rectangle(15, 11, 10, 5), editor.Capture.selection);
                editor.Key(Keys.Escape);
                Assert.False(editor.Capture.IsCaptured());
                // Escape commits: red lands at (12 + 5, 12 + 1) = (17,13), and its old place is
                // left with alpha 0, not magenta.
                Assert.Equal(Red, Editor.Pixel(17, 13));
                Assert.Equal(0, Editor.Frame.GetPixel(12, 12).A);
            }
        }

        [Fact]
        public void CommitFromTheMenuAndANewSelectionBothLandTheOldOne()
        {
            using (Editor editor = new Editor())
            {
                Editor.Frame.SetPixel(2, 2, Color.Red);
                Select(editor, 0, 0, 3, 3);
                // Moves the 4 by 4 block right by 4, taking red from (2,2) to (6,2).
                editor.Drag(MouseButtons.Left, new Point(1, 1), new Point(5, 1));
                // Starting a new selection lands the moved one first, so its pixel is already at
                // (6,2).
                Select(editor, 40, 40, 45, 45);
                Assert.Equal(Red, Editor.Pixel(6, 2));
                Assert.Equal(new Rectangle(40, 40, 6, 6), editor.Capture.selection);
                // The menu commit lands the second selection without disturbing the first block's
                // pixel.
                editor.Click("CommitSelectionClick");
                Assert.False(editor.Capture.IsCaptured());
                Assert.Equal(Red, Editor.Pixel(6, 2));
            }
        }

        [Fact]
        public void MirrorFlipAndQuarterTurnChangeThePreview()
        {
            using (Editor editor = new Editor())
            {
                Editor.Frame.SetPixel(0, 0, Color.Red);
                Select(editor, 0, 0, 4, 4);
                // M mirrors across: (0,0) in the 5 by 5 preview goes to (4,0); with Control held
                // it flips vertically, to (4,4).
                editor.Key(Keys.M);
                Assert.Equal(Red, editor.Capture.preview.GetPixel(4, 0).ToArgb());
                editor.Key(Keys.ControlKey);
                editor.Key(Keys.M);
                editor.KeyUp(Keys.ControlKey);
                Assert.Equal(Red, editor.Capture.preview.GetPixel(4, 4).ToArgb());

                // A quarter turn moves red off (0,0) and keeps exactly one copy; Shift with Right
                // turns it again, and afterwards the private rotation field reads pi.
                editor.Click("RotateQuarterClick");
                Assert.Equal(0, editor.Capture.preview.GetPixel(0, 0).A);
                Assert.Equal(1, Count(editor.Capture.preview, Red));
                editor.Key(Keys.ShiftKey);
                editor.Key(Keys.Right);
                editor.KeyUp(Keys.ShiftKey);
                Assert.Equal(1, Count(editor.Capture.preview, Red));
                Assert.Equal(System.Math.PI, editor.Get<double>("rotation"), 6);
            }
        }

        [Fact]
        public void InvertedSelectionLandsUnderTheImage()
        {
            using (Editor editor = new Editor())
            {
                Editor.Frame.SetPixel(1, 1, Color.Red);
                Select(editor, 0, 0, 2, 2);
                Editor.Frame.SetPixel(11, 11, Color.Blue);
                // The red pixel moves from (1,1) onto the blue one at (11,11); B inverts the
                // selection, so on Escape it lands beneath the image and blue stays on top.
                editor.Drag(MouseButtons.Left, new Point(1, 1), new Point(11, 11));
                editor.Key(Keys.B);
                Assert.True(editor.Capture.IsInverted());
                editor.Key(Keys.Escape);
                Assert.Equal(Blue, Editor.Pixel(11, 11));

                Editor.Frame.SetPixel(31, 31, Color.Blue);
                Editor.Frame.SetPixel(21, 21, Color.Red);
                Select(editor, 20, 20, 22, 22);
                editor.Drag(MouseButtons.Left, new Point(21, 21), new Point(31, 31));
                // Two invert clicks cancel, so this time red lands on top of blue at (31,31).
                editor.Click("InvertSelectionClick");
                editor.Click("InvertSelectionClick");
                editor.Key(Keys.Escape);
                Assert.Equal(Red, Editor.Pixel(31, 31));
            }
        }

        [Fact]
        public void DeleteDropsTheSelectionAndItsPixels()
        {
            using (Editor editor = new Editor())
            {
                Editor.Frame.SetPixel(5, 5, Color.Red);
                Select(editor, 4, 4, 6, 6);
                // Delete drops the captured block without landing it, so the later commit has
                // nothing to return and (5,5) stays transparent.
                editor.Key(Keys.Delete);
                Assert.False(editor.Capture.IsCaptured());
                editor.Click("CommitSelectionClick");
                Assert.Equal(0, Editor.Frame.GetPixel(5, 5).A);

                // Select all covers the whole 64 by 64 frame.
                editor.Click("SelectAllClick");
                Assert.Equal(new Rectangle(0, 0, 64, 64), editor.Capture.selection);
                editor.Click("DeleteSelectionClick");
                Assert.False(editor.Capture.IsCaptured());
            }
        }

        /// <summary>
        /// Mono's Windows Forms clipboard reports an image but hands none back, so the copy half
        /// of copy and paste can be seen here, and a paste that finds no image changes nothing.
        /// </summary>
        [Fact]
        public void CopyPutsTheFrameOrTheSelectionOnTheClipboard()
        {
            using (Editor editor = new Editor())
            {
                // Copy with no selection puts the frame on the clipboard; after clearing it,
                // Control+C with a selection copies again.
                Clipboard.Clear();
                editor.Click("CopyClick");
                Assert.True(Clipboard.ContainsImage());
                Clipboard.Clear();
                Select(editor, 10, 10, 12, 12);
                editor.Key(Keys.ControlKey);
                editor.Key(Keys.C);
                editor.KeyUp(Keys.ControlKey);
                Assert.True(Clipboard.ContainsImage());

                editor.Key(Keys.ControlKey);
                editor.Key(Keys.V);
                editor.Key(Keys.Escape);
                editor.Key(Keys.V);
                editor.KeyUp(Keys.ControlKey);
                // The frame started empty, so alpha 0 at (11,11) means no pasted image reached it.
                Assert.Equal(0, Editor.Frame.GetPixel(11, 11).A);
            }
        }

        /// <summary>
        /// Counts pixels whose packed ARGB equals the given value, using GetPixel over every column
        /// and row.
        /// </summary>
        private static int Count(Bitmap bitmap, int argb)
        {
            int count = 0;
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    if (bitmap.GetPixel(x, y).ToArgb() == argb)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
    }
}
