/*
 * Drives the editor's arc, rectangle and ellipse tools through simulated clicks, drags, wheel
 * notches and key presses, then reads the frame's pixels back to check the shapes left behind.
 * Each test first draws a plain shape with one drag and checks points on its outline. It then
 * starts a second shape, changes it with the wheel or arrow keys between mouse-down and mouse-up,
 * and checks that the committed shape no longer matches the plain one. Swatch 2 is chosen before
 * drawing and compared against Red, and unpainted pixels read as 0.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class ShapeTests
    {
        /// <summary>
        /// Kept as an ARGB int so it compares directly with the ints that Editor.Pixel returns.
        /// </summary>
        private static readonly int Red = Color.Red.ToArgb();

        [Fact]
        public void WheelBendsTheArcBeforeItLands()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                editor.Click("ArcToolClick");
                editor.Drag(MouseButtons.Left, new Point(5, 10), new Point(25, 10));
                // The straight drag from x 5 to x 25 on row 10 paints 25 - 5 + 1 = 21 pixels in
                // that row, counting both ends.
                Assert.Equal(21, DrawTests.Painted(new Rectangle(0, 10, 64, 1)));

                editor.Mouse("MainForm_MouseDown", MouseButtons.Left, 5, 40);
                editor.Mouse("MainForm_MouseMove", MouseButtons.Left, 25, 40);
                // Twenty notches of 120 are sent while the left button is still down, so they act
                // on the arc in progress before mouse-up commits it.
                for (int i = 0; i < 20; i++)
                {
                    editor.Mouse("MainForm_MouseWheel", MouseButtons.None, 25, 40, 120);
                }
                editor.Mouse("MainForm_MouseUp", MouseButtons.Left, 25, 40);
                int onRow = DrawTests.Painted(new Rectangle(0, 40, 64, 1));
                int all = DrawTests.Painted(new Rectangle(0, 30, 64, 20));
                // The band from y 30 to 49 contains row 40, so counting more painted pixels in the
                // band than in the row alone shows that the bend moved pixels off that row.
                Assert.True(all > onRow, "the arc leaves its row");
            }
        }

        [Fact]
        public void RectangleOutlineTurnsWithTheArrowKeys()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                editor.Click("RectangleToolClick");
                editor.Drag(MouseButtons.Left, new Point(10, 10), new Point(20, 16));
                // The drag from (10,10) to (20,16) paints both corners and the top-edge midpoint
                // (15,10), while the inner point (15,13) stays empty, so only an outline is drawn.
                Assert.Equal(Red, Editor.Pixel(10, 10));
                Assert.Equal(Red, Editor.Pixel(20, 16));
                Assert.Equal(Red, Editor.Pixel(15, 10));
                Assert.Equal(0, Editor.Pixel(15, 13));

                editor.Mouse("MainForm_MouseDown", MouseButtons.Left, 30, 30);
                editor.Mouse("MainForm_MouseMove", MouseButtons.Left, 50, 40);
                // Thirty Right presses between mouse-down and mouse-up turn the rectangle that is
                // still being drawn.
                for (int i = 0; i < 30; i++)
                {
                    editor.Key(Keys.Right);
                }
                editor.Mouse("MainForm_MouseUp", MouseButtons.Left, 50, 40);
                // Once turned, the drag's end corner (50,40) is empty, yet the 30-by-30 box from
                // (26,20) still holds painted pixels.
                Assert.Equal(0, Editor.Pixel(50, 40));
                Assert.True(DrawTests.Painted(new Rectangle(26, 20, 30, 30)) > 0);
            }
        }

        [Fact]
        public void ShiftWheelTurnsTheEllipse()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                editor.Click("EllipseToolClick");
                editor.Drag(MouseButtons.Left, new Point(20, 20), new Point(30, 25));
                // The drag from (20,20) to (30,25) makes the start point the centre, with radii 10
                // and 5. Points (30,20), (10,20) and (20,25) lie on the outline, the centre stays
                // empty, and (20,30) lies 10 below the centre, beyond the 5-pixel vertical radius.
                Assert.Equal(0, Editor.Pixel(20, 20));
                Assert.Equal(Red, Editor.Pixel(30, 20));
                Assert.Equal(Red, Editor.Pixel(20, 25));
                Assert.Equal(Red, Editor.Pixel(10, 20));
                Assert.Equal(0, Editor.Pixel(20, 30));

                editor.Mouse("MainForm_MouseDown", MouseButtons.Left, 40, 40);
                editor.Mouse("MainForm_MouseMove", MouseButtons.Left, 50, 44);
                // Shift is pressed before the wheel notches so they turn the ellipse, and it is
                // released only after mouse-up commits it.
                editor.Key(Keys.ShiftKey);
                for (int i = 0; i < 8; i++)
                {
                    editor.Mouse("MainForm_MouseWheel", MouseButtons.None, 50, 40, 120);
                }
                editor.Mouse("MainForm_MouseUp", MouseButtons.Left, 50, 44);
                editor.KeyUp(Keys.ShiftKey);
                // After eight notches, the unturned outline points (50,40) and (40,44) are empty,
                // while the 25-pixel box from (28,28) around the centre (40,40) still holds paint.
                Assert.Equal(0, Editor.Pixel(50, 40));
                Assert.Equal(0, Editor.Pixel(40, 44));
                Assert.True(DrawTests.Painted(new Rectangle(28, 28, 25, 25)) > 0);
            }
        }
    }
}
