/*
 * Exercises PaletteEditor's colour conversions, its binary save and load, and its page switching
 * through HandleMouseDown. Each editor gets a fresh Direct3D device from NewDevice, which
 * SelectionCaptureTests also uses. Click positions are built as 75 plus a row times 20, the same
 * 75 passed to the constructor and to HandleMouseDown. Because of this, a change to row height or
 * that offset moves every click.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace App.Tests
{
    public class PaletteTests
    {
        /// <summary>
        /// A hardware device on adapter 0 with software vertex processing, bound to a new Control
        /// and default PresentParameters, so these tests need a machine that can create one.
        /// </summary>
        internal static Device NewDevice()
        {
            return new Device(0, DeviceType.Hardware, new Control(), CreateFlags.SoftwareVertexProcessing, new PresentParameters());
        }

        private static PaletteEditor NewPalette()
        {
            return new PaletteEditor(NewDevice(), 0, 75, 35, 320, null);
        }

        /// <summary>
        /// -20 acts like hue 0 and saturation 150 like 100, both giving pure red; lightness 100 and
        /// -5 give white and black whatever the hue; saturation 0 at lightness 50 gives 127, the
        /// floor of 0.5 * 255 = 127.5.
        /// </summary>
        [Theory]
        [InlineData(0, 100, 50, 255, 0, 0)]
        [InlineData(120, 100, 50, 0, 255, 0)]
        [InlineData(240, 100, 50, 0, 0, 255)]
        [InlineData(400, 100, 50, 255, 0, 4)]
        [InlineData(-20, 150, 50, 255, 0, 0)]
        [InlineData(60, 100, 100, 255, 255, 255)]
        [InlineData(60, 100, -5, 0, 0, 0)]
        [InlineData(0, 0, 50, 127, 127, 127)]
        public void HslToArgbClampsItsInputsAndFloorsTheChannels(double hue, double saturation, double lightness, int red, int green, int blue)
        {
            // Expected values come from Color.FromArgb, so alpha 255 is part of the packed int
            // compared.
            Assert.Equal(Color.FromArgb(red, green, blue).ToArgb(), NewPalette().HsvToArgb(hue, saturation, lightness));
        }

        /// <summary>
        /// Red is largest in (255,0,127.5), giving hue 360 - 30 = 330; equal channels give
        /// saturation 0, hue 0 and lightness 128/255 = 50.196 percent; (300,-4,0) reads as pure
        /// red, so channels past 0..255 are clamped.
        /// </summary>
        [Theory]
        [InlineData(255, 0, 0, 0, 100, 50)]
        [InlineData(0, 0, 255, 240, 100, 50)]
        [InlineData(255, 0, 127.5, 330, 100, 50)]
        [InlineData(128, 128, 128, 0, 0, 50.196)]
        [InlineData(300, -4, 0, 0, 100, 50)]
        public void RgbToHslCoversEachMaximumAndGrey(double red, double green, double blue, double hue, double saturation, double lightness)
        {
            double h, s, l;
            NewPalette().RgbToHsv(red, green, blue, out h, out s, out l);
            // Hue comes back in degrees and saturation and lightness in percent, each compared to
            // two decimal places.
            Assert.Equal(hue, h, 2);
            Assert.Equal(saturation, s, 2);
            Assert.Equal(lightness, l, 2);
        }

        [Fact]
        public void SaveAndLoadKeepPagesColoursAndTheSelectedSwatch()
        {
            PaletteEditor palette = NewPalette();
            // A click whose last argument is true stores this custom colour into the clicked
            // swatch, as the reads of swatch 18 on page 0 and swatch 0 on page 1 show.
            palette.SetCustomColor(Color.Orange.ToArgb());
            // Swatches are numbered two to a row, at x 5 and x 25, so row 9 of the left column is
            // swatch 9 * 2 + 0 = 18.
            palette.HandleMouseDown(5, 75 + 9 * 20 + 5, MouseButtons.Left, 0, 75, true);
            // Row 16 of the right column steps to the next page.
            palette.HandleMouseDown(25, 75 + 16 * 20 + 5, MouseButtons.Left, 0, 75, false);
            palette.HandleMouseDown(5, 80, MouseButtons.Left, 0, 75, true);
            palette.SelectedSwatch = 7;
            MemoryStream stream = new MemoryStream();
            palette.Save(new BinaryWriter(stream));

            PaletteEditor loaded = NewPalette();
            stream.Position = 0;
            loaded.Load(new BinaryReader(stream));
            Assert.Equal(7, loaded.SelectedSwatch);
            Assert.Equal(Color.Orange.ToArgb(), loaded.GetColor(18).ToArgb());
            // Page 1 holds the colour stored there, and its unset swatch 1 reads back as Magenta.
            loaded.CurrentPalette = 1;
            Assert.Equal(Color.Orange.ToArgb(), loaded.GetColor(0).ToArgb());
            Assert.Equal(Color.Magenta.ToArgb(), loaded.GetColor(1).ToArgb());

            // Loading a one-page save into an editor showing page 1 resets CurrentPalette to 0, so
            // the index does not point past the pages read.
            MemoryStream onePage = new MemoryStream();
            NewPalette().Save(new BinaryWriter(onePage));
            onePage.Position = 0;
            loaded.Load(new BinaryReader(onePage));
            Assert.Equal(0, loaded.CurrentPalette);
        }

        [Fact]
        public void LeavingAnEmptyPageDeletesIt()
        {
            PaletteEditor palette = NewPalette();
            int next = 75 + 16 * 20 + 5;
            // Two clicks on the next-page cell from page 0 end on page 1, not page 2.
            palette.HandleMouseDown(25, next, MouseButtons.Left, 0, 75, false);
            palette.HandleMouseDown(25, next, MouseButtons.Left, 0, 75, false);
            Assert.Equal(1, palette.CurrentPalette);
            Assert.True(palette.IsEmptyColumn(2));
            // The left cell of the same row steps back and returns true; on page 0 it stays at 0
            // yet still returns true, so the result reports a hit rather than a page change.
            Assert.True(palette.HandleMouseDown(5, next, MouseButtons.Left, 0, 75, false));
            Assert.Equal(0, palette.CurrentPalette);
            Assert.True(palette.HandleMouseDown(5, next, MouseButtons.Left, 0, 75, false));
            Assert.Equal(0, palette.CurrentPalette);
            // x 40 lies right of both swatch columns, so the click hits nothing and returns false.
            Assert.False(palette.HandleMouseDown(40, 80, MouseButtons.Left, 0, 75, false));
        }
    }
}
