/*
 * Drives the Editor test host through the reference image commands: loading one from a PNG,
 * turning resampling off, clearing it, and choosing an animation frame from a menu. Results are
 * read by reflection from the editor's reference object, whose bitmap, texture and resample fields
 * are inspected directly.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class ReferenceTests
    {
        /// <summary>
        /// Fields are looked up by name string, so renaming either one breaks these tests at run
        /// time, not at compile time.
        /// </summary>
        private static Bitmap ReferenceBitmap(Editor editor)
        {
            return Fields.Get<Bitmap>(editor.Get<object>("reference"), "bitmap");
        }

        [Fact]
        public void LoadFromAFileResampleAndClear()
        {
            using (Editor editor = new Editor())
            {
                // The red pixel at (1,2) is the marker checked after loading.
                string path = Path.Combine(TestEnvironment.Home, "reference.png");
                using (Bitmap image = new Bitmap(64, 64))
                {
                    image.SetPixel(1, 2, Color.Red);
                    image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                }
                // The file dialog is given its answer before the click that opens it.
                Dialogs.ChooseFile(path);
                editor.Click("LoadReferenceClick");
                Assert.Equal(Color.Red.ToArgb(), ReferenceBitmap(editor).GetPixel(1, 2).ToArgb());
                Assert.NotNull(Fields.Get<object>(editor.Get<object>("reference"), "texture"));
                // After a load the status label shows the string table's entry 91.
                Assert.Equal(Localization.StringTable.DecodedString91(), editor.Get<ToolStripStatusLabel>("referenceLabel").Text);

                // After one resample click both the field and the menu item's check are false.
                editor.Click("ResampleReferenceClick");
                Assert.False(Fields.Get<bool>(editor.Get<object>("reference"), "resample"));
                Assert.False(editor.Get<ToolStripMenuItem>("resampleReferenceMenuItem").Checked);

                // Clearing leaves both the bitmap and the texture null.
                editor.Click("ClearReferenceClick");
                Assert.Null(ReferenceBitmap(editor));
                Assert.Null(Fields.Get<object>(editor.Get<object>("reference"), "texture"));
            }
        }

        [Fact]
        public void FrameNOfTheMenuBecomesTheReference()
        {
            using (Editor editor = new Editor())
            {
                // Two N presses leave three frames, matching the three menu items; frame 1,
                // reached by First.Next, gets the blue marker.
                editor.Key(Keys.N);
                editor.Key(Keys.N);
                Editor.Document.BitmapRows[0].First.Next.Value.SetPixel(4, 4, Color.Blue);
                ToolStripMenuItem menu = editor.Get<ToolStripMenuItem>("referenceFrameMenu");
                // The handler fills the menu with one item per frame when it opens, so it is
                // called by hand before DropDownItems is read.
                editor.Call("ReferenceFramesOpened", menu, System.EventArgs.Empty);
                Assert.Equal(3, menu.DropDownItems.Count);
                menu.DropDownItems[1].PerformClick();
                Assert.Equal(Color.Blue.ToArgb(), ReferenceBitmap(editor).GetPixel(4, 4).ToArgb());
                menu.DropDownItems[0].PerformClick();
                // Item 0 is the untouched first frame, whose pixel (4,4) packs to 0, transparent
                // black.
                Assert.Equal(0, ReferenceBitmap(editor).GetPixel(4, 4).ToArgb());
            }
        }
    }
}
