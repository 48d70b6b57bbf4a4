/*
 * Tests SelectionCapture without the editor. The tests check how a corner pair becomes the
 * selection rectangle, how capturing clears the source and records undo deltas, and how commit
 * moves pixels back and clips them. They also check that rebuilding the capture or preview
 * disposes the bitmap it replaces. Capture builds each instance with a fresh LicenseSettings and a
 * new Direct3D device and passes magenta as the colour left behind in the source.
 */
using System.Drawing;
using Xunit;

namespace App.Tests
{
    public class SelectionCaptureTests
    {
        private static SelectionCapture Capture(Bitmap source, int x1, int y1, int x2, int y2, UndoHistory history)
        {
            // Called before LicenseSettings is created, as the settings tests do too.
            TestEnvironment.Touch();
            SelectionCapture capture = new SelectionCapture(new LicenseSettings());
            capture.CaptureBetween(x1, y1, x2, y2, source, Color.Magenta.ToArgb(), PaletteTests.NewDevice(), 1, 1, Color.Magenta, history, 1, 1, 0, 0, 16, 16, Color.White, false);
            return capture;
        }

        [Fact]
        public void CornersInOrderIncludeBothEndsAndReversedOnesDoNot()
        {
            Bitmap source = new Bitmap(16, 16);
            // Corners in order are inclusive: (3,2) to (5,5) is 5 - 3 + 1 = 3 wide and 5 - 2 + 1 =
            // 4 high.
            Assert.Equal(new Rectangle(3, 2, 3, 4), Capture(source, 3, 2, 5, 5, null).selection);
            // Reversed corners keep the same origin but drop the far end: 2 wide and 3 high.
            Assert.Equal(new Rectangle(3, 2, 2, 3), Capture(source, 5, 5, 3, 2, null).selection);
            // Reversed only in Y: equal X still counts one column, and Y from 4 to 3 gives top 3
            // and height 1.
            Assert.Equal(new Rectangle(4, 3, 1, 1), Capture(source, 4, 4, 4, 3, null).selection);
            SelectionCapture none = new SelectionCapture(new LicenseSettings());
            Assert.False(none.ContainsPoint(new Point(0, 0)));
        }

        [Fact]
        public void CaptureClearsTheAreaIntoTheHistoryAndCommitClipsAtTheEdges()
        {
            Bitmap source = new Bitmap(16, 16);
            source.SetPixel(2, 2, Color.Red);
            source.SetPixel(4, 2, Color.Blue);
            UndoHistory history = new UndoHistory(1000);
            // Captures (2,2) to (4,3), a 3 by 2 block holding both marked pixels, and the red
            // one's place in the source becomes magenta.
            SelectionCapture capture = Capture(source, 2, 2, 4, 3, history);
            Assert.Equal(Color.Magenta.ToArgb(), source.GetPixel(2, 2).ToArgb());
            System.Collections.Generic.LinkedList<UndoHistory.Delta> deltas;
            System.Collections.Generic.LinkedList<int> colours;
            Assert.True(capture.ContainsPoint(new Point(4, 3)));
            Assert.False(capture.ContainsPoint(new Point(5, 3)));

            // Dragging from (2,2) to (-2,2) shifts the block 4 left to x = -2; the commit clips it
            // to column 0, giving (0,2,1,2), and blue, two columns into the block, lands at (0,2).
            capture.MoveSelection(2, 2, -2, 2);
            capture.CommitTo(source, history);
            Assert.False(capture.IsCaptured());
            Assert.Equal(new Rectangle(0, 2, 1, 2), capture.selection);
            Assert.Equal(Color.Blue.ToArgb(), source.GetPixel(0, 2).ToArgb());
            // A second commit with nothing captured still adds to the history; the first group
            // taken holds one delta and the next six, whose colours include the red the capture
            // cleared.
            capture.CommitTo(source, history);
            history.TakeGroup(out deltas, out colours);
            Assert.Single(deltas);
            history.TakeGroup(out deltas, out colours);
            Assert.Equal(6, deltas.Count);
            Assert.Contains(Color.Red.ToArgb(), colours);
        }

        [Fact]
        public void RebuildsAndNewCapturesDisposeTheBitmapsTheyReplace()
        {
            Bitmap source = new Bitmap(16, 16);
            // Rotate and MirrorPreview rebuild the preview and CaptureRegion rebuilds the capture;
            // each must dispose what it replaced while the new preview stays usable.
            SelectionCapture capture = Capture(source, 2, 2, 5, 5, null);
            Bitmap captured = capture.capture;
            Bitmap preview = capture.preview;
            capture.Rotate(0.5, 1, 1, PaletteTests.NewDevice(), Color.Magenta, 1, 1, 0, 0, 16, 16, Color.White);
            Assert.True(Disposed(preview));
            preview = capture.preview;
            capture.MirrorPreview(1, 1, PaletteTests.NewDevice(), Color.Magenta, 1, 1, 0, 0, 16, 16, Color.White);
            Assert.True(Disposed(preview));
            capture.CaptureRegion(source, 0, 0, 3, 3, PaletteTests.NewDevice(), 1, 1, Color.Magenta, 1, 1, 0, 0, 16, 16, Color.White);
            Assert.True(Disposed(captured));
            Assert.False(Disposed(capture.preview));
        }

        /// <summary>
        /// Reading Width on a disposed GDI+ image throws ArgumentException; a live image never has
        /// negative width, so only the exception yields true.
        /// </summary>
        private static bool Disposed(Image image)
        {
            try
            {
                return image.Width < 0;
            }
            catch (System.ArgumentException)
            {
                return true;
            }
        }
    }
}
