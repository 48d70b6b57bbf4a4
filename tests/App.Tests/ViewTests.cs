/*
 * Checks the view controls through the editor's private fields, read by name with Get. Zoom is
 * driven by the menu, the plus and minus keys and Control+wheel. The grid and background are
 * toggled by keys and the menu. Scrolling of a maximized, zoomed-in window is driven by arrows,
 * the wheel, a scrollbar thumb drag and a middle-button drag.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class ViewTests
    {
        /// <summary>
        /// The on-screen size of one pixel is zoomX times scaleX, so a change in either factor
        /// shows up.
        /// </summary>
        private static double Cell(Editor editor)
        {
            return MainForm.zoomX * editor.Get<double>("scaleX");
        }

        [Fact]
        public void ZoomFromTheMenuKeysAndControlWheel()
        {
            using (Editor editor = new Editor())
            {
                double start = Cell(editor);
                editor.Click("ZoomInClick");
                Assert.True(Cell(editor) > start);
                editor.Click("ZoomOutClick");
                // Exact equality requires that zooming in then out returns to the very same
                // double.
                Assert.Equal(start, Cell(editor));
                editor.Key(Keys.Add);
                Assert.True(Cell(editor) > start);
                editor.Key(Keys.Subtract);
                Assert.Equal(start, Cell(editor));
                editor.Key(Keys.ControlKey);
                // With Control held, a notch of +120 zooms in and -120 zooms back to the start.
                editor.Mouse("MainForm_MouseWheel", MouseButtons.None, 10, 10, 120);
                Assert.True(Cell(editor) > start);
                editor.Mouse("MainForm_MouseWheel", MouseButtons.None, 10, 10, -120);
                editor.KeyUp(Keys.ControlKey);
                Assert.Equal(start, Cell(editor));
            }
        }

        [Fact]
        public void GridAndBackgroundToggle()
        {
            using (Editor editor = new Editor())
            {
                Assert.True(editor.Get<bool>("showGrid"));
                editor.Key(Keys.R);
                // The grid starts shown; R hides it and the menu item shows it again.
                Assert.False(editor.Get<bool>("showGrid"));
                editor.Click("ToggleGridClick");
                Assert.True(editor.Get<bool>("showGrid"));

                Assert.Equal(Color.White, Editor.Document.GetCurrentColor());
                editor.Key(Keys.T);
                // The background starts white; T turns it black and the menu item turns it white
                // again.
                Assert.Equal(Color.Black, Editor.Document.GetCurrentColor());
                editor.Click("ToggleBackgroundClick");
                Assert.Equal(Color.White, Editor.Document.GetCurrentColor());
            }
        }

        [Fact]
        public void MaximizedWindowRefitsAndScrollsByArrowsWheelScrollbarAndMiddleDrag()
        {
            using (Editor editor = new Editor())
            {
                editor.Form.WindowState = FormWindowState.Maximized;
                for (int i = 0; i < 12; i++)
                {
                    editor.Click("ZoomInClick");
                }
                // Maximizing and then twelve zoom-ins push scaleX above 1, so there is room to
                // scroll.
                Assert.True(editor.Get<double>("scaleX") > 1d);
                for (int i = 0; i < 64; i++)
                {
                    editor.Key(Keys.Left);
                    editor.Key(Keys.Up);
                }
                // Sixty-four presses each of Left and Up scroll to the origin, and neither offset
                // goes below 0.
                Assert.Equal(0, editor.Get<int>("scrollX"));
                Assert.Equal(0, editor.Get<int>("scrollY"));

                editor.Key(Keys.Right);
                editor.Key(Keys.Right);
                // Each arrow press moves the offset by one, and one wheel notch of -120 scrolls
                // down by one as well.
                Assert.Equal(2, editor.Get<int>("scrollX"));
                editor.Key(Keys.Left);
                Assert.Equal(1, editor.Get<int>("scrollX"));
                editor.Key(Keys.Down);
                Assert.Equal(1, editor.Get<int>("scrollY"));
                editor.Mouse("MainForm_MouseWheel", MouseButtons.None, 10, 10, -120);
                Assert.Equal(2, editor.Get<int>("scrollY"));
                editor.Key(Keys.Up);
                Assert.Equal(1, editor.Get<int>("scrollY"));

                // The term 64 * zoomX * 1 / 64 reduces to zoomX, one step for the current scrollX
                // of 1, and the extra 2 lands inside the thumb.
                int thumbX = 60 + (int)(64 * MainForm.zoomX * 1 / 64) + 2;
                int barY = 75 + editor.Get<int>("stripHeight") + 6 + 6;
                editor.MouseAt("MainForm_MouseDown", MouseButtons.Left, thumbX, barY);
                editor.MouseAt("MainForm_MouseMove", MouseButtons.Left, thumbX + (int)(MainForm.zoomX * 5), barY);
                editor.MouseAt("MainForm_MouseUp", MouseButtons.Left, thumbX + (int)(MainForm.zoomX * 5), barY);
                int dragged = editor.Get<int>("scrollX");
                // Dragging the thumb five zoomX widths to the right moves scrollX by at least 5.
                Assert.True(dragged >= 5);

                editor.Mouse("MainForm_MouseDown", MouseButtons.Middle, 20, 10);
                editor.Mouse("MainForm_MouseMove", MouseButtons.Middle, 18, 9);
                // The middle drag from (20,10) to (18,9) lowers scrollX by 4 and takes scrollY
                // from 1 to 0.
                Assert.Equal(dragged - 4, editor.Get<int>("scrollX"));
                Assert.Equal(0, editor.Get<int>("scrollY"));
            }
        }
    }
}
