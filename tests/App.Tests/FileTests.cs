/*
 * Round-trips documents through the form's open, save and export handlers, with each file in a
 * fresh folder under the test home. Open and Export hand the path to Dialogs before the click that
 * shows the file dialog, so those two calls must stay in that order. The tests check that the
 * form's own format keeps frames, frame time, pixels and swatch, and that bad or oversized files
 * leave the document alone. They also check that PNG, BMP and GIF load at their own size and frame
 * count, and that exports lay frames out as scaled sheets or an animated GIF.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace App.Tests
{
    public class FileTests
    {
        private static readonly int Red = Color.Red.ToArgb();
        private static readonly int Blue = Color.Blue.ToArgb();

        private static string NewPath(string name)
        {
            // A new folder per call, named by a GUID in "N" form (32 hex digits, no hyphens), so
            // tests can reuse file names without clashing.
            string folder = Path.Combine(TestEnvironment.Home, System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        private static void Open(Editor editor, string path)
        {
            Dialogs.ChooseFile(path);
            // ChooseFile comes first because the click is what shows the file dialog.
            editor.Click("OpenClick");
        }

        private static string Export(Editor editor, string name)
        {
            string path = NewPath(name);
            Dialogs.ChooseFile(path);
            editor.Click("ExportClick");
            return path;
        }

        [Fact]
        public void SaveAsThenOpenBringsBackFramesFrameTimeAndPalette()
        {
            using (Editor editor = new Editor())
            {
                string path = NewPath("sprite");
                // N adds a second frame, so the saved document has two.
                editor.Key(Keys.N);
                Editor.Frame.SetPixel(1, 2, Color.Red);
                Editor.Document.BitmapRows[0].Last.Value.SetPixel(3, 4, Color.Blue);
                editor.Overlay.SetFrameTime(240);
                editor.Palette.SelectedSwatch = 5;
                // Pointing Save As at the home folder itself does not save: fileName ends up as a
                // string-table entry, not a path.
                Dialogs.ChooseFile(TestEnvironment.Home);
                Dialogs.Press("Ok");
                editor.Click("SaveAsClick");
                Assert.Equal(Localization.StringTable.DecodedString41(), editor.Get<string>("fileName"));
                Dialogs.ChooseFile(path);
                editor.Click("SaveAsClick");
                // The second Save As writes the file and clears modified.
                Assert.True(File.Exists(path));
                Assert.False(editor.Get<bool>("modified"));

                // New32Click and the changed frame time and swatch make sure the values checked
                // next come from the file, not from the form.
                editor.Click("New32Click");
                editor.Overlay.SetFrameTime(500);
                editor.Palette.SelectedSwatch = 0;
                Open(editor, path);
                // Width 64 rather than 32 shows the canvas size is read back from the file.
                Assert.Equal(64, Editor.Frame.Width);
                Assert.Equal(2, Editor.Document.BitmapRows[0].Count);
                Assert.Equal(2, Editor.Document.FrameData[0].Count);
                Assert.Equal(Red, Editor.Pixel(1, 2));
                Assert.Equal(Blue, Editor.Document.BitmapRows[0].Last.Value.GetPixel(3, 4).ToArgb());
                Assert.Equal(240, editor.Overlay.GetFrameTime());
                Assert.Equal(5, editor.Palette.SelectedSwatch);
                Assert.Equal(path, editor.Get<string>("fileName"));

                Editor.Frame.SetPixel(1, 2, Color.Blue);
                // Save writes to the stored fileName with no file dialog; reopening shows the
                // overwrite took.
                editor.Click("SaveClick");
                editor.Click("New32Click");
                Open(editor, path);
                Assert.Equal(Blue, Editor.Pixel(1, 2));
            }
        }

        [Fact]
        public void OpenRefusesAFileWithoutTheMagicNumber()
        {
            using (Editor editor = new Editor())
            {
                string path = NewPath("other");
                // Eight bytes without the expected leading number.
                File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                Editor.Frame.SetPixel(1, 1, Color.Red);
                Dialogs.Press("Ok");
                int shown = Dialogs.Shown;
                Open(editor, path);
                // Two dialogs are counted for this refused open.
                Assert.Equal(shown + 2, Dialogs.Shown);
                Assert.Equal(Red, Editor.Pixel(1, 1));
                // The document and the overlay are kept as before.
                Assert.True(editor.Overlay.Visible);
                // FileShare.None only opens if no other handle to the file is left, so this throws
                // if the refused open kept the file open.
                File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

                // A canvas above 512x512 asks first; No leaves the document as it was.
                using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
                {
                    // The expected leading number, then two 600 values and a zero byte.
                    writer.Write(202374880);
                    writer.Write(600);
                    writer.Write(600);
                    writer.Write((byte)0);
                }
                // With modified false, boxes must come out at exactly one: the size question.
                editor.Set("modified", false);
                int boxes = 0;
                using (Timer answer = new Timer())
                {
                    answer.Interval = 50;
                    // Ticks run inside the modal loop of whatever box Open shows; each press of No
                    // on a visible modal form counts once, and return stops after one per tick.
                    answer.Tick += delegate
                    {
                        foreach (Form form in Application.OpenForms)
                        {
                            if (form.Visible && form.Modal && Dialogs.PressOn(form, "No"))
                            {
                                boxes++;
                                return;
                            }
                        }
                    };
                    answer.Start();
                    Open(editor, path);
                }
                // Answering No leaves the 64-wide frame and its red pixel untouched.
                Assert.Equal(1, boxes);
                Assert.Equal(64, Editor.Frame.Width);
                Assert.Equal(Red, Editor.Pixel(1, 1));
            }
        }

        [Fact]
        public void OpenPngAndBmpMakeOneFrameOfTheirSize()
        {
            using (Editor editor = new Editor())
            {
                string png = NewPath("picture.png");
                string bmp = NewPath("picture.bmp");
                // The same 16x8 bitmap is saved twice with a different colour at (3,5), so each
                // assert tells which file was loaded.
                using (Bitmap image = new Bitmap(16, 8))
                {
                    image.SetPixel(3, 5, Color.Red);
                    image.Save(png, ImageFormat.Png);
                    image.SetPixel(3, 5, Color.Blue);
                    image.Save(bmp, ImageFormat.Bmp);
                }
                Open(editor, png);
                Assert.Equal(new Size(16, 8), Editor.Frame.Size);
                Assert.Equal(Red, Editor.Pixel(3, 5));
                Open(editor, bmp);
                Assert.Equal(new Size(16, 8), Editor.Frame.Size);
                Assert.Equal(Blue, Editor.Pixel(3, 5));
                // Opening replaces the document rather than adding to it: one frame after two
                // opens.
                Assert.Single(Editor.Document.BitmapRows[0]);
            }
        }

        [Fact]
        public void OpenAnimatedGifMakesOneFramePerGifFrame()
        {
            using (Editor editor = new Editor())
            {
                string path = NewPath("moving.gif");
                using (var gif = new SixLabors.ImageSharp.Image<Rgba32>(20, 10))
                {
                    // Rgba32 built from three channels is opaque.
                    gif[2, 3] = new Rgba32(255, 0, 0);
                    using (var second = new SixLabors.ImageSharp.Image<Rgba32>(20, 10))
                    {
                        second[2, 3] = new Rgba32(0, 0, 255);
                        // AddFrame appends a clone of the given frame, so the gif no longer
                        // depends on second once it is disposed.
                        gif.Frames.AddFrame(second.Frames.RootFrame);
                    }
                    SixLabors.ImageSharp.ImageExtensions.Save(gif, path, new GifEncoder());
                }
                Open(editor, path);
                Assert.Equal(new Size(20, 10), Editor.Frame.Size);
                Assert.Equal(2, Editor.Document.BitmapRows[0].Count);
                // One bitmap and one frame-data entry per GIF frame.
                Assert.Equal(2, Editor.Document.FrameData[0].Count);
                Assert.Equal(Red, Editor.Pixel(2, 3));
                Assert.Equal(Blue, Editor.Document.BitmapRows[0].Last.Value.GetPixel(2, 3).ToArgb());
            }
        }

        [Fact]
        public void ExportPngAndBmpSheetsScaledByThePixelSize()
        {
            using (Editor editor = new Editor())
            {
                // Two 32x32 frames: New32Click plus N.
                editor.Click("New32Click");
                editor.Key(Keys.N);
                Editor.Frame.SetPixel(1, 1, Color.Red);
                Editor.Document.BitmapRows[0].Last.Value.SetPixel(0, 0, Color.Blue);
                editor.Form.imageSettings.SetPixelSize(2);
                using (Bitmap sheet = new Bitmap(Export(editor, "sheet.png")))
                {
                    // Pixel size 2 doubles each cell, so two 32-wide frames side by side give 128
                    // by 64. Red (1,1) becomes the block x and y 2 to 3, so (3,3) is red and (4,4)
                    // is clear. The second frame's blue (0,0) lands at x 64 to 65, y 0 to 1.
                    Assert.Equal(new Size(128, 64), sheet.Size);
                    Assert.Equal(Red, sheet.GetPixel(3, 3).ToArgb());
                    Assert.Equal(0, sheet.GetPixel(4, 4).A);
                    Assert.Equal(Blue, sheet.GetPixel(65, 1).ToArgb());
                }
                editor.Form.imageSettings.SetPixelSize(1);
                string bmp = Export(editor, "sheet.bmp");
                // "BM" is the BMP file signature, so the .bmp name chose the format.
                Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(bmp), 0, 2));
                using (Bitmap sheet = new Bitmap(bmp))
                {
                    Assert.Equal(new Size(64, 32), sheet.Size);
                    Assert.Equal(Red, sheet.GetPixel(1, 1).ToArgb());
                    // At pixel size 1 the second frame starts at x 32.
                    Assert.Equal(Blue, sheet.GetPixel(32, 0).ToArgb());
                }

                // Frames past 2048 pixels wrap to the next row.
                editor.Form.TryResizeCanvas(1024, 4);
                editor.Key(Keys.N);
                editor.Key(Keys.N);
                Editor.Document.BitmapRows[0].Last.Value.SetPixel(0, 0, Color.Blue);
                using (Bitmap sheet = new Bitmap(Export(editor, "rows.png")))
                {
                    // Only two 1024-wide frames fit in a 2048 row, so the sheet is 2048 wide and
                    // two rows of 4 tall; the blue mark shows the last frame starts the second
                    // row.
                    Assert.Equal(new Size(2048, 8), sheet.Size);
                    Assert.Equal(Blue, sheet.GetPixel(0, 4).ToArgb());
                }
            }
        }

        [Fact]
        public void ExportAnimatedGifKeepsDelayRepeatAndTransparency()
        {
            using (Editor editor = new Editor())
            {
                editor.Click("New32Click");
                editor.Key(Keys.N);
                Editor.Frame.SetPixel(1, 1, Color.Red);
                editor.Form.imageSettings.SetFrameDelay(120);
                editor.Form.imageSettings.SetRepeat(0);
                string path = Export(editor, "moving.gif");
                using (var gif = SixLabors.ImageSharp.Image.Load<Rgba32>(path))
                {
                    Assert.Equal(2, gif.Frames.Count);
                    Assert.Equal(32, gif.Width);
                    Assert.Equal(32, gif.Height);
                    GifFrameMetadata frame = SixLabors.ImageSharp.MetadataExtensions.GetGifMetadata(gif.Frames[0].Metadata);
                    // The 120 set above is stored as 12, the GIF unit of hundredths of a second.
                    Assert.Equal(12, frame.FrameDelay);
                    Assert.Equal(GifDisposalMethod.RestoreToBackground, frame.DisposalMethod);
                    // A GIF repeat count of 0 means loop forever.
                    Assert.Equal(0, SixLabors.ImageSharp.MetadataExtensions.GetGifMetadata(gif.Metadata).RepeatCount);
                    Assert.Equal(new Rgba32(255, 0, 0), gif.Frames[0][1, 1]);
                    // Cells left untouched export as fully transparent.
                    Assert.Equal(0, gif.Frames[0][5, 5].A);
                }
            }
        }
    }
}
