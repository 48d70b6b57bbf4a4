/*
 * Checks undo in the editor at two grains, a single pixel and a whole stroke, through Control+Z,
 * Control+U and the step and group menu handlers. It also checks that undo acts on a captured
 * selection's preview bitmap rather than on the frame.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class UndoTests
    {
        private static readonly int Red = Color.Red.ToArgb();

        [Fact]
        public void ControlZUndoesOnePixelAndControlUTheWholeStroke()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                // Two three-pixel strokes, on rows 1 and 5, give two groups to undo.
                editor.Drag(MouseButtons.Left, new Point(1, 1), new Point(2, 1), new Point(3, 1));
                editor.Drag(MouseButtons.Left, new Point(1, 5), new Point(2, 5), new Point(3, 5));
                editor.Key(Keys.ControlKey);
                editor.Key(Keys.Z);
                // Control+Z removes only the newest pixel (3,5) and leaves (2,5) painted.
                Assert.Equal(0, Editor.Pixel(3, 5));
                Assert.Equal(Red, Editor.Pixel(2, 5));
                // Control+U removes the rest of the second stroke, down to (1,5), while the first
                // stroke stays whole.
                editor.Key(Keys.U);
                editor.KeyUp(Keys.ControlKey);
                Assert.Equal(0, Editor.Pixel(1, 5));
                Assert.Equal(Red, Editor.Pixel(3, 1));
                editor.Click("UndoStepClick");
                // UndoStepClick removes one pixel of the first stroke, its end at (3,1), and
                // leaves its start.
                Assert.Equal(0, Editor.Pixel(3, 1));
                Assert.Equal(Red, Editor.Pixel(1, 1));
            }
        }

        [Fact]
        public void UndoWorksOnTheSelectionWhileOneIsCaptured()
        {
            using (Editor editor = new Editor())
            {
                editor.Click("SelectAllClick");
                editor.Palette.SelectedSwatch = 2;
                editor.Click("FillToolClick");
                editor.Mouse("MainForm_MouseClick", MouseButtons.Left, 20, 20);
                // With everything selected, the fill lands in the capture's preview bitmap instead
                // of the frame.
                Assert.Equal(Red, editor.Capture.preview.GetPixel(20, 20).ToArgb());
                editor.Click("UndoGroupClick");
                // UndoGroupClick clears the fill from the preview both at the clicked point and at
                // the corner (0,0).
                Assert.Equal(0, editor.Capture.preview.GetPixel(20, 20).ToArgb());
                Assert.Equal(0, editor.Capture.preview.GetPixel(0, 0).ToArgb());
            }
        }
    }
}
