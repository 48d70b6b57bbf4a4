/*
 * Exercises the fill tools by clicking inside a black square outline or on coloured cells and
 * reading pixels back: flood fill, outline fill, replace colour, smudge and colour pick. Each tool
 * is chosen by its click handler and stays in use for later clicks until another is chosen. Most
 * tests end with one undo to show that a whole operation goes back as one group.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class FillTests
    {
        private static readonly int Red = Color.Red.ToArgb();
        private static readonly int Black = Color.Black.ToArgb();
        private static readonly int Blue = Color.Blue.ToArgb();

        /// <summary>
        /// A black square outline from (10, 10) to (30, 30).
        /// </summary>
        private static void Walls()
        {
            // Inclusive bounds: each side is 21 cells, leaving the interior 11 to 29 in both
            // directions.
            for (int i = 10; i <= 30; i++)
            {
                Editor.Frame.SetPixel(i, 10, Color.Black);
                Editor.Frame.SetPixel(i, 30, Color.Black);
                Editor.Frame.SetPixel(10, i, Color.Black);
                Editor.Frame.SetPixel(30, i, Color.Black);
            }
        }

        [Fact]
        public void FloodFillStopsAtTheWallsAndUndoesAsOneGroup()
        {
            using (Editor editor = new Editor())
            {
                Walls();
                editor.Palette.SelectedSwatch = 2;
                editor.Click("FillToolClick");
                // Fills act on the click event rather than on down and up.
                editor.Mouse("MainForm_MouseClick", MouseButtons.Left, 20, 20);
                Assert.Equal(Red, Editor.Pixel(11, 11));
                Assert.Equal(Red, Editor.Pixel(29, 29));
                // The wall and the outside cell (5,5) are unchanged, so the fill stayed inside.
                Assert.Equal(Black, Editor.Pixel(10, 20));
                Assert.Equal(0, Editor.Pixel(5, 5));

                editor.Click("UndoGroupClick");
                Assert.Equal(0, Editor.Pixel(11, 11));
                Assert.Equal(0, Editor.Pixel(20, 20));
            }
        }

        [Fact]
        public void OutlineFillPaintsTheRunEndsFourWayAndEightWayWithTheRightButton()
        {
            using (Editor editor = new Editor())
            {
                Walls();
                editor.Palette.SelectedSwatch = 2;
                editor.Click("OutlineFillToolClick");
                editor.Mouse("MainForm_MouseClick", MouseButtons.Left, 20, 20);
                // Only the ends of the horizontal run are painted, next to the side walls; the
                // middle and the cell under the top wall stay clear.
                Assert.Equal(Red, Editor.Pixel(11, 20));
                Assert.Equal(Red, Editor.Pixel(29, 20));
                Assert.Equal(0, Editor.Pixel(20, 20));
                Assert.Equal(0, Editor.Pixel(20, 11));

                // New64Click gives a blank canvas but keeps the tool and swatch, so the walls are
                // drawn again.
                editor.Click("New64Click");
                Walls();
                editor.Mouse("MainForm_MouseClick", MouseButtons.Right, 20, 20);
                // With the right button it is the other way round: the cells next to the top and
                // bottom walls are painted and the one next to the left wall is not.
                Assert.Equal(Red, Editor.Pixel(20, 11));
                Assert.Equal(Red, Editor.Pixel(20, 29));
                Assert.Equal(0, Editor.Pixel(20, 20));
                Assert.Equal(0, Editor.Pixel(11, 20));
            }
        }

        [Fact]
        public void ReplaceColourChangesItEverywhere()
        {
            using (Editor editor = new Editor())
            {
                Editor.Frame.SetPixel(1, 1, Color.Blue);
                Editor.Frame.SetPixel(40, 50, Color.Blue);
                Editor.Frame.SetPixel(2, 2, Color.Black);
                editor.Palette.SelectedSwatch = 2;
                editor.Click("ReplaceColorToolClick");
                // One click changes every blue pixel on the frame, wherever it is, and nothing
                // else.
                editor.Mouse("MainForm_MouseClick", MouseButtons.Left, 1, 1);
                Assert.Equal(Red, Editor.Pixel(1, 1));
                Assert.Equal(Red, Editor.Pixel(40, 50));
                Assert.Equal(Black, Editor.Pixel(2, 2));

                editor.Click("UndoGroupClick");
                Assert.Equal(Blue, Editor.Pixel(1, 1));
                Assert.Equal(Blue, Editor.Pixel(40, 50));
            }
        }

        [Fact]
        public void SmudgeDarkensWithTheLeftButtonAndLightensWithTheRight()
        {
            using (Editor editor = new Editor())
            {
                Editor.Frame.SetPixel(5, 5, Color.FromArgb(128, 128, 128));
                Editor.Frame.SetPixel(9, 9, Color.FromArgb(128, 128, 128));
                editor.Click("SmudgeToolClick");
                // Each Drag is its own stroke and undo group.
                editor.Drag(MouseButtons.Left, new Point(5, 5));
                editor.Drag(MouseButtons.Right, new Point(9, 9));
                Assert.True(Editor.Frame.GetPixel(5, 5).R < 128);
                Assert.True(Editor.Frame.GetPixel(9, 9).R > 128);
                // The smudge touches only the cell under the pointer, not its neighbour.
                Assert.Equal(0, Editor.Pixel(6, 6));

                // Undo reverts only the latest stroke, the lightening at (9,9).
                editor.Click("UndoGroupClick");
                Assert.Equal(128, Editor.Frame.GetPixel(9, 9).R);
                Assert.True(Editor.Frame.GetPixel(5, 5).R < 128);
            }
        }

        [Fact]
        public void PickColourTakesTheColourUnderThePointer()
        {
            using (Editor editor = new Editor())
            {
                Editor.Frame.SetPixel(7, 8, Color.FromArgb(200, 10, 20, 30));
                editor.Click("ColorPickToolClick");
                editor.Mouse("MainForm_MouseDown", MouseButtons.Left, 7, 8);
                // A picked colour matches no swatch, so the selection becomes -1 and the colour,
                // alpha 200 included, is held apart.
                Assert.Equal(-1, editor.Palette.SelectedSwatch);
                Assert.Equal(Color.FromArgb(200, 10, 20, 30).ToArgb(), editor.Palette.GetSelectedColor().ToArgb());
            }
        }
    }
}
