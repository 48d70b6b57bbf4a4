/*
 * Calls the ImageOps helpers directly on small bitmaps, raw buffers and an UndoHistory, with no
 * form involved. The asserts pin down the alpha blending arithmetic and block pixelation. They
 * also show which fills go into one undo group and which leave a single entry. Further checks
 * cover outline and rectangle drawing within a row stride, scaled texture edges, and how lock and
 * read failures surface. Whole is the 8x8 bounds passed to the fills.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class ImageOpsTests
    {
        private static readonly Rectangle Whole = new Rectangle(0, 0, 8, 8);

        [Fact]
        public void AlphaBlendingMixesByTheNewColoursAlpha()
        {
            // An opaque new colour replaces the old one, and a fully transparent one leaves it.
            Assert.Equal(Color.Red.ToArgb(), ImageOps.AlphaBlendPixels(Color.Blue.ToArgb(), Color.Red.ToArgb()));
            Assert.Equal(Color.Blue.ToArgb(), ImageOps.AlphaBlendPixels(Color.Blue.ToArgb(), Color.FromArgb(0, 255, 0, 0).ToArgb()));
            // At alpha 128 over opaque blue: R = 255 * 128 / 255 = 128, B = 255 * 127 / 255 = 127,
            // and the result stays opaque.
            Color half = Color.FromArgb(ImageOps.AlphaBlendPixels(Color.Blue.ToArgb(), Color.FromArgb(128, 255, 0, 0).ToArgb()));
            Assert.Equal(255, half.A);
            Assert.Equal(128, half.R);
            Assert.Equal(127, half.B);
            // Over a fully transparent pixel the new colour comes through unchanged, alpha
            // included.
            Color overClear = Color.FromArgb(ImageOps.AlphaBlendPixels(0, Color.FromArgb(128, 255, 0, 0).ToArgb()));
            Assert.Equal(Color.FromArgb(128, 255, 0, 0), overClear);
        }

        [Fact]
        public void PixelateIntoMakesOneBlockPerPixel()
        {
            Bitmap original = new Bitmap(2, 2);
            original.SetPixel(1, 0, Color.Red);
            Bitmap large = new Bitmap(6, 6);
            // With factor 3, source pixel (1,0) becomes the block x 3 to 5, y 0 to 2, so (3,0) and
            // (5,2) are red and the cells just outside stay 0.
            ImageOps.PixelateInto(original, large, 3);
            Assert.Equal(Color.Red.ToArgb(), large.GetPixel(3, 0).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), large.GetPixel(5, 2).ToArgb());
            Assert.Equal(0, large.GetPixel(2, 2).ToArgb());
            Assert.Equal(0, large.GetPixel(3, 3).ToArgb());
        }

        [Fact]
        public void FloodFillGroupsAllButAOnePixelFill()
        {
            Bitmap image = new Bitmap(8, 8);
            UndoHistory history = new UndoHistory(1000);
            // The whole blank 8x8 image matches colour 0 and turns 5, with 64 deltas in one group.
            ImageOps.ScanlineFloodFill(history, image, 2, 2, 0, 5, 1, 1, 1, 1, 0, 0, null, Whole);
            Assert.Equal(5, image.GetPixel(7, 7).ToArgb());
            System.Collections.Generic.LinkedList<UndoHistory.Delta> deltas;
            System.Collections.Generic.LinkedList<int> colours;
            history.TakeGroup(out deltas, out colours);
            Assert.Equal(64, deltas.Count);

            // The two red pixels seal (0,0) off, so the next fill changes one pixel only.
            image.SetPixel(0, 1, Color.Red);
            image.SetPixel(1, 0, Color.Red);
            ImageOps.ScanlineFloodFill(history, image, 0, 0, 5, 9, 1, 1, 1, 1, 0, 0, null, Whole);
            Assert.Equal(9, image.GetPixel(0, 0).ToArgb());
            history.TakeGroup(out deltas, out colours);
            // A one-pixel fill leaves no group; its single entry is popped instead, with the old
            // colour 5.
            Assert.Empty(deltas);
            int x, y, z;
            Assert.True(history.Pop(out x, out y, out z));
            Assert.Equal(5, z);

            // The three calls use the same old and new colour, an old colour that does not match,
            // and a start at x 9 outside the image; none changes (3,3) or throws.
            ImageOps.ScanlineFloodFill(history, image, 3, 3, 5, 5, 1, 1, 1, 1, 0, 0, null, Whole);
            ImageOps.ScanlineFloodFill(history, image, 3, 3, 7, 1, 1, 1, 1, 1, 0, 0, null, Whole);
            ImageOps.ScanlineFloodFill(history, image, 9, 3, 5, 1, 1, 1, 1, 1, 0, 0, null, Whole);
            Assert.Equal(5, image.GetPixel(3, 3).ToArgb());
        }

        [Fact]
        public void OutlineFillLeavesOnlyTheRunEndsAsItsUndoGroup()
        {
            Bitmap image = new Bitmap(8, 8);
            for (int i = 0; i < 8; i++)
            {
                image.SetPixel(1, i, Color.Red);
                image.SetPixel(6, i, Color.Red);
            }
            UndoHistory history = new UndoHistory(1000);
            // The walls at columns 1 and 6 bound runs from x 2 to 5 on each of the 8 rows. Only
            // the two ends of each run are painted, giving 8 * 2 = 16 deltas, and neither the
            // inside (3,4) nor the outside (0,4) changes.
            ImageOps.FloodFillByMode(ImageOps.FillConnectivity.FourWay, history, image, 3, 3, 0, 5, 1, 1, 1, 1, 0, 0, null, Whole);
            Assert.Equal(5, image.GetPixel(2, 4).ToArgb());
            Assert.Equal(5, image.GetPixel(5, 4).ToArgb());
            Assert.Equal(0, image.GetPixel(3, 4).ToArgb());
            Assert.Equal(0, image.GetPixel(0, 4).ToArgb());
            System.Collections.Generic.LinkedList<UndoHistory.Delta> deltas;
            System.Collections.Generic.LinkedList<int> colours;
            history.TakeGroup(out deltas, out colours);
            Assert.Equal(16, deltas.Count);
        }

        [Fact]
        public void PaintRegionRecordsEachOldPixelInOneGroup()
        {
            Bitmap image = new Bitmap(8, 8);
            image.SetPixel(3, 3, Color.Red);
            UndoHistory history = new UndoHistory(1000);
            System.Drawing.Imaging.BitmapData data = ImageOps.LockBitsSafe(image, System.Drawing.Imaging.ImageLockMode.ReadWrite);
            // The 3x2 rectangle at (2,2) covers x 2 to 4 and y 2 to 3, six pixels; the empty
            // rectangle after it adds nothing.
            ImageOps.PaintRegion(new Rectangle(2, 2, 3, 2), data, 8, 8, 7, history);
            ImageOps.PaintRegion(new Rectangle(0, 0, 0, 0), data, 8, 8, 7, history);
            ImageOps.UnlockBitmap(image, data);
            Assert.Equal(7, image.GetPixel(4, 3).ToArgb());
            System.Collections.Generic.LinkedList<UndoHistory.Delta> deltas;
            System.Collections.Generic.LinkedList<int> colours;
            history.TakeGroup(out deltas, out colours);
            Assert.Equal(6, deltas.Count);
            // The first delta is the rectangle's far corner (4,3), and the old red of (3,3) is
            // among the recorded colours.
            Assert.Equal(new Point(4, 3), new Point(deltas.First.Value.X, deltas.First.Value.Y));
            Assert.Contains(Color.Red.ToArgb(), colours);
        }

        [Fact]
        public unsafe void OutlineKeepsToTheBoxInsideALongerRow()
        {
            int[] pixels = new int[8 * 5];
            fixed (int* start = pixels)
            {
                // The buffer is 8 ints per row and 5 rows; the 4x4 rectangle draws only its
                // border, inside the first 4 columns.
                ImageOps.FillRectangleRaw((System.IntPtr)start, 8, 5, new Rectangle(0, 0, 4, 4), 1);
            }
            string rows = "";
            for (int i = 0; i < pixels.Length; i++)
            {
                rows += (i % 8 == 0 ? "|" : "") + pixels[i];
            }
            Assert.Equal("|11110000|10010000|10010000|11110000|00000000", rows);

            fixed (int* start = pixels)
            {
                // A 3x2 rectangle is all border, so both its rows become 2, while column 3 keeps
                // the 1 from before.
                ImageOps.FillRectangleRaw((System.IntPtr)start, 8, 5, new Rectangle(0, 0, 3, 2), 2);
            }
            // Take(12) is row 0 and the first four cells of row 1.
            Assert.Equal(new[] { 2, 2, 2, 1, 0, 0, 0, 0, 2, 2, 2, 1 }, pixels.Take(12).ToArray());
        }

        [Fact]
        public void ScaledTextureDrawsTheLastColumnThatRunsPastItsEdge()
        {
            Bitmap image = new Bitmap(3, 1);
            image.SetPixel(2, 0, Color.Red);
            System.Drawing.Imaging.BitmapData data = ImageOps.LockBitsSafe(image, System.Drawing.Imaging.ImageLockMode.ReadOnly);
            // With a factor of 1.5 the last of 3 columns spans 3.0 to 4.5; the read at x 3 with
            // width 4 must find it red.
            Microsoft.DirectX.Direct3D.Texture texture = ImageOps.RenderScaledTexture(PaletteTests.NewDevice(), data, 3, 1, 1.5, 1.0, 1.0, 1.0, 0, 0);
            ImageOps.UnlockBitmap(image, data);
            System.IntPtr pixels = ImageOps.LockTextureData(texture, System.Drawing.Imaging.ImageLockMode.ReadOnly);
            Assert.Equal(Color.Red.ToArgb(), ImageOps.ReadPixelAt(3, 0, 4, 1, pixels));
        }

        [Fact]
        public void LockAndReadFailuresGiveTheRealErrorAndLeaveNoLock()
        {
            Bitmap image = new Bitmap(2, 2);
            System.Drawing.Imaging.BitmapData data = ImageOps.LockBitsSafe(image, System.Drawing.Imaging.ImageLockMode.ReadOnly);
            // A second lock on a locked bitmap surfaces as InvalidOperationException.
            Assert.Throws<System.InvalidOperationException>(() => ImageOps.LockBitsSafe(image, System.Drawing.Imaging.ImageLockMode.ReadOnly));
            ImageOps.UnlockBitmap(image, data);

            System.IO.BinaryReader shortFile = new System.IO.BinaryReader(new System.IO.MemoryStream(new byte[6]));
            // Six bytes are too few for the 2x2 image, so the short read comes out as
            // EndOfStreamException.
            Assert.Throws<System.IO.EndOfStreamException>(() => ImageOps.ReadBitmapPixels(shortFile, image));
            // SetPixel throws on a bitmap that is still locked, so getting past it shows the
            // failed read let go of its lock.
            image.SetPixel(1, 1, Color.Red);
            ImageOps.ReplaceColor(image, Color.Red.ToArgb(), Color.Blue.ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(1, 1).ToArgb());
            Assert.Equal(0, image.GetPixel(1, 0).ToArgb());
        }
    }
}
