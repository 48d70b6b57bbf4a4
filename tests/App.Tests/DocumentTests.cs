using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace App.Tests
{
    public class DocumentTests
    {
        private static SpriteStrip NewStrip(out LicenseSettings settings)
        {
            TestEnvironment.Touch();
            settings = new LicenseSettings();
            return new SpriteStrip(PaletteTests.NewDevice(), "", settings, 16, 16, 0f, 0f);
        }

        private static void AssertAligned(SpriteStrip strip)
        {
            Assert.Equal(strip.BitmapRows[0].Count, strip.TextureRows[0].Count);
            Assert.Equal(strip.BitmapRows[0].Count, strip.FrameData[0].Count);
            Assert.Equal(strip.BitmapRows[0].Count, strip.AltTextureRows[0].Count);
        }

        [Fact]
        public void BlankSheetIsCutIntoFramesThatRotateTogether()
        {
            LicenseSettings settings;
            SpriteStrip strip = NewStrip(out settings);
            Assert.Equal(4, strip.BitmapRows[0].Count);
            AssertAligned(strip);
            Bitmap[] frames = strip.BitmapRows[0].ToArray();
            UndoHistory[] histories = strip.FrameData[0].ToArray();
            strip.RotateForward();
            Assert.Same(frames[1], strip.BitmapRows[0].First.Value);
            Assert.Same(histories[1], strip.FrameData[0].First.Value);
            strip.RotateBackward();
            strip.RotateBackward();
            Assert.Same(frames[3], strip.BitmapRows[0].First.Value);
            Assert.Same(histories[3], strip.FrameData[0].First.Value);
        }

        [Fact]
        public void AddGoesAfterTheFirstAndRemoveNeverEmptiesTheRow()
        {
            LicenseSettings settings;
            SpriteStrip strip = NewStrip(out settings);
            Bitmap first = strip.BitmapRows[0].First.Value;
            strip.AddFrame(settings);
            Assert.Equal(5, strip.BitmapRows[0].Count);
            Assert.Same(first, strip.BitmapRows[0].First.Value);
            AssertAligned(strip);

            strip.RemoveCurrentFrame(1, 1, 1, 1, 0, 0);
            Assert.DoesNotContain(first, strip.BitmapRows[0]);
            Assert.Same(strip.StartFrame.Value, strip.BitmapRows[0].First.Value);
            AssertAligned(strip);
            for (int i = 0; i < 5; i++)
            {
                strip.RemoveCurrentFrame(1, 1, 1, 1, 0, 0);
            }
            Assert.Single(strip.BitmapRows[0]);
            AssertAligned(strip);
        }

        [Fact]
        public void SeekingAcceptsTheLabelBandAndRefusesPastTheRow()
        {
            LicenseSettings settings;
            SpriteStrip strip = NewStrip(out settings);
            Bitmap[] frames = strip.BitmapRows[0].ToArray();
            Assert.True(strip.TrySeekFrame(35 + 25 + 2 * 16 + 3, 80, 35, 75, 1, 1, 25, 1, 1, 0, 0));
            Assert.Same(frames[2], strip.BitmapRows[0].First.Value);
            Assert.False(strip.TrySeekFrame(35 + 25 - 10, 80, 35, 75, 1, 1, 25, 1, 1, 0, 0));
            Assert.True(strip.TrySeekFrame(35 + 25 + 16 + 3, 75 - 10, 35, 75, 1, 1, 25, 1, 1, 0, 0));
            Assert.Same(frames[3], strip.BitmapRows[0].First.Value);
            Assert.False(strip.TrySeekFrame(35 + 25 + 4 * 16, 80, 35, 75, 1, 1, 25, 1, 1, 0, 0));
            Assert.False(strip.TrySeekFrame(35 + 25, 75 + 16, 35, 75, 1, 1, 25, 1, 1, 0, 0));
        }

        [Fact]
        public void SaveAndLoadKeepEveryFramesPixels()
        {
            LicenseSettings settings;
            SpriteStrip strip = NewStrip(out settings);
            strip.BitmapRows[0].Last.Value.SetPixel(15, 15, Color.Red);
            MemoryStream stream = new MemoryStream();
            strip.Save(new BinaryWriter(stream));
            Assert.Equal(4 + 4 + 4 * 16 * 16 * 4, stream.Length);

            SpriteStrip loaded = NewStrip(out settings);
            loaded.AddFrame(settings);
            stream.Position = 0;
            loaded.Load(new BinaryReader(stream), settings, 16, 16);
            Assert.Equal(4, loaded.BitmapRows[0].Count);
            AssertAligned(loaded);
            Assert.Equal(Color.Red.ToArgb(), loaded.BitmapRows[0].Last.Value.GetPixel(15, 15).ToArgb());
        }
    }
}
