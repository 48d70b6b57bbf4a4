/*
 * Drives the pen through the Editor harness: each test picks a palette swatch, sends mouse events
 * to the form's handlers on canvas cells and reads the current frame's pixels back. The asserts
 * show four things. A stroke is only committed on mouse-up and is undone as one group. Points are
 * joined only when the setting is on. The three brush sizes spread as shown, and the right button
 * leaves cells transparent. Painted counts the non-transparent pixels in a box for the brush-size
 * checks.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class DrawTests
    {
        /// <summary>
        /// ARGB integer of opaque red, the colour swatch 2 paints in these tests; an untouched cell
        /// reads as 0.
        /// </summary>
        private static readonly int Red = Color.Red.ToArgb();

        [Fact]
        public void StrokeLandsOnMouseUpAsOneUndoGroup()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                editor.Mouse("MainForm_MouseDown", MouseButtons.Left, 2, 2);
                editor.Mouse("MainForm_MouseMove", MouseButtons.Left, 2, 2);
                editor.Mouse("MainForm_MouseMove", MouseButtons.Left, 3, 2);
                editor.Mouse("MainForm_MouseMove", MouseButtons.Left, 4, 3);
                // Still 0 although the pointer has passed over (3,2): nothing lands on the frame
                // before mouse-up.
                Assert.Equal(0, Editor.Pixel(3, 2));
                editor.Mouse("MainForm_MouseUp", MouseButtons.Left, 4, 3);
                Assert.Equal(Red, Editor.Pixel(2, 2));
                Assert.Equal(Red, Editor.Pixel(3, 2));
                Assert.Equal(Red, Editor.Pixel(4, 3));
                // (3,3) stays clear, so only the visited cells (2,2), (3,2) and (4,3) are filled.
                Assert.Equal(0, Editor.Pixel(3, 3));
                Assert.True(editor.Get<bool>("modified"));

                // One undo step removes the whole stroke, not just its last point.
                editor.Click("UndoGroupClick");
                Assert.Equal(0, Editor.Pixel(2, 2));
                Assert.Equal(0, Editor.Pixel(4, 3));
            }
        }

        [Fact]
        public void StrokePointsAreJoinedWhenTheSettingIsOn()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                editor.Drag(MouseButtons.Left, new Point(2, 10), new Point(8, 10));
                // With joining off, only the two ends of a drag are painted, so the gap at (5,10)
                // stays empty.
                Assert.Equal(0, Editor.Pixel(5, 10));

                editor.Form.imageSettings.SetLineJoining(true);
                editor.Drag(MouseButtons.Left, new Point(2, 20), new Point(8, 20));
                for (int x = 2; x <= 8; x++)
                {
                    Assert.Equal(Red, Editor.Pixel(x, 20));
                }
            }
        }

        [Fact]
        public void BrushSizesCoverOneFourAndNinePixels()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                // A one-cell Drag is down, one move and up on the same cell; the brush starts at
                // size one.
                editor.Drag(MouseButtons.Left, new Point(5, 5));
                editor.Click("BrushSizeTwoClick");
                editor.Drag(MouseButtons.Left, new Point(15, 5));
                editor.Click("BrushSizeThreeClick");
                editor.Drag(MouseButtons.Left, new Point(25, 5));
                editor.Click("BrushSizeOneClick");
                editor.Drag(MouseButtons.Left, new Point(35, 5));
                // Each 5x5 box surrounds its drag cell, e.g. (3,3,5,5) covers x and y 3 to 7
                // around (5,5).
                Assert.Equal(1, Painted(new Rectangle(3, 3, 5, 5)));
                Assert.Equal(4, Painted(new Rectangle(13, 3, 5, 5)));
                // The size-two block of 4 includes (16,6), one right and one down of the drag cell
                // (15,5).
                Assert.Equal(Red, Editor.Pixel(16, 6));
                Assert.Equal(9, Painted(new Rectangle(23, 3, 5, 5)));
                // The size-three block of 9 includes (24,4), one left and one up of the drag cell
                // (25,5).
                Assert.Equal(Red, Editor.Pixel(24, 4));
                Assert.Equal(1, Painted(new Rectangle(33, 3, 5, 5)));
            }
        }

        [Fact]
        public void RightButtonErasesWithTheKeyColour()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                editor.Drag(MouseButtons.Left, new Point(5, 5), new Point(6, 5));
                editor.Drag(MouseButtons.Right, new Point(5, 5));
                // The erased cell has alpha 0 while its right neighbour keeps its red.
                Assert.Equal(0, Editor.Frame.GetPixel(5, 5).A);
                Assert.Equal(Red, Editor.Pixel(6, 5));
            }
        }

        /// <summary>
        /// Right and Bottom are exclusive, so Rectangle(3,3,5,5) checks 25 pixels; a pixel counts
        /// if its alpha is anything but 0.
        /// </summary>
        internal static int Painted(Rectangle area)
        {
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
            {
                for (int y = area.Top; y < area.Bottom; y++)
                {
                    if (Editor.Frame.GetPixel(x, y).A != 0)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
    }
}
